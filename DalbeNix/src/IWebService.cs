/*
 * Declares the WCF operations a client uses to drive fingerprint and card terminals, grouped by
 * the device capability they mirror: clock, log, user and schedule database, scanning, relay,
 * network administration and display events. Apart from the three operations that take only a
 * string or nothing, each operation names its target through a RemoteDevice. In the servants
 * shown, that RemoteDevice's ID is the connection string handed to GetValidDevice, which looks up
 * or opens the cached driver. Push notifications are not part of this contract; IWebServiceEx
 * extends it with a session and the IWebClient callback.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

using IxriTec;
using IxriTec.Core;

namespace DalbeNix
{
    /// <summary>
    /// This contract sets no CallbackContract or SessionMode; IWebServiceEx inherits every
    /// operation here and adds both.
    /// </summary>
    [ServiceContract]
    public interface IWebService
    {
        #region Device Commonn

        [OperationContract]
        RemoteDevice GetRemoteDevice(string _connectionString);

        [OperationContract]
        string[] GetImplementedInterfaces(RemoteDevice _device);

        [OperationContract]
        string[] GetSupremaDeviceIPs();

        [OperationContract]
        int IsAlive(RemoteDevice _device);

        [OperationContract]
        bool StartRealtimeNotification(RemoteDevice _device, string url);

        [OperationContract]
        bool StopRealtimeNotification(RemoteDevice _device, string url);

        [OperationContract]
        List<string> GetRealTimeDevices(string _url);

        #endregion

        #region ITimeMachine Members

        // Return the datetime of the device
        [OperationContract]
        DateTime GetTime(RemoteDevice _device);

        // Set the datetime of the device
        [OperationContract]
        void SetTime(RemoteDevice _device, DateTime _time);

        #endregion

        #region ILogMachine Members

        // Return the log
        [OperationContract]
        LogItem[] GetLog(RemoteDevice _device);

        [OperationContract]
        void RecordLog(RemoteDevice _device, LogItem item);

        // Clear the log
        [OperationContract]
        void ClearLog(RemoteDevice _device);

        #endregion

        #region IUserDatabase Members

        [OperationContract]
        User GetUser(RemoteDevice _device, string userID);

        /// <summary>
        /// The password is compared on the service: the user comes back without it when it
        /// matches, and a default user (null ID) otherwise.
        /// </summary>
        [OperationContract]
        User Login(RemoteDevice _device, string userID, string password);

        [OperationContract]
        User[] GetUsers(RemoteDevice _device);

        [OperationContract]
        Fingerprints[] GetUserFingerprints(RemoteDevice _device, string _id);

        /// <summary>
        /// When the XmlSerializer formats the message, IsNullable = false means a null entry in the
        /// fingerprint array is written without an xsi:nil element.
        /// </summary>
        [OperationContract]
        void CreateUser(RemoteDevice _device, User _user, [XmlArrayItemAttribute(IsNullable = false)]Fingerprints[] _fingers);

        /// <summary>
        /// The jagged fingerprint array is described level by level. The first XmlArrayItem names
        /// each inner array ArrayOfFingerprints. The one with NestingLevel = 1 applies to the
        /// Fingerprints entries inside those inner arrays, which are written without nil markers.
        /// </summary>
        [OperationContract]
        void CreateUsers(RemoteDevice _device, [XmlArrayItemAttribute(IsNullable = false)]User[] _user,
                [XmlArrayItemAttribute("ArrayOfFingerprints"), XmlArrayItemAttribute(IsNullable = false, NestingLevel = 1)]Fingerprints[][] _fingers);

        [OperationContract]
        void DeleteUser(RemoteDevice _device, string _id);

        [OperationContract]
        void DeleteAllUsers(RemoteDevice _device);

        [OperationContract]
        Schedule[] GetSchedules(RemoteDevice _device);

        [OperationContract]
        void CreateSchedule(RemoteDevice _device, Schedule _schedule);

        [OperationContract]
        void DeleteSchedule(RemoteDevice _device, long _id);

        [OperationContract]
        void DeleteAllSchedules(RemoteDevice _device);

        /// <summary>
        /// Schedules are keyed by a long ID while users are keyed by a string. This operation links
        /// the two, and GetUserSchedule returns the long key.
        /// </summary>
        [OperationContract]
        void SetUserSchedule(RemoteDevice _device, string _idUser, long _idSchedule);

        [OperationContract]
        long GetUserSchedule(RemoteDevice _device, string _idUser);

        [OperationContract]
        int GetUsersCount(RemoteDevice _device);

        [OperationContract]
        int GetUsersCapacity(RemoteDevice _device);

        [OperationContract]
        int GetTemplatesCount(RemoteDevice _device);

        [OperationContract]
        int GetTemplatesCapacity(RemoteDevice _device);

        #endregion

        #region IScannerDevice Members

        [OperationContract]
        void Scan(RemoteDevice _device);

        [OperationContract]
        void ScanForEnrollment(RemoteDevice _device);

        [OperationContract]
        void ScanForIdentify(RemoteDevice _device);

        [OperationContract]
        int GetScanState(RemoteDevice _device);

        [OperationContract]
        void CancelScan(RemoteDevice _device);

        [OperationContract]
        string ReadLastScanTemplate(RemoteDevice _device);

        [OperationContract]
        string ReadLastScanUserId(RemoteDevice _device);

        [OperationContract]
        bool IsScanning(RemoteDevice _device);

        /// <summary>
        /// These return the same ScanMode and ScanResult values that the servants switch on when a
        /// scanner raises Scanned.
        /// </summary>
        [OperationContract]
        ScanMode GetScanMode(RemoteDevice _device);

        [OperationContract]
        ScanResult GetLastScanResult(RemoteDevice _device);

        #endregion

        #region ITerminalCommands Members

        [OperationContract]
        void OpenRelay(RemoteDevice _device, int _delay);

        #endregion

        #region IIdentify Members

        [OperationContract]
        void StartIdentify(RemoteDevice _device);

        [OperationContract]
        void StopIdentify(RemoteDevice _device);

        #endregion

        #region INetDevice Members

        [OperationContract]
        void Connect(RemoteDevice _device, string _ip);

        /// <summary>
        /// WCF needs a distinct operation name for each overload in a contract, so this overload is
        /// published as ConnectEx while the C# method keeps the name Connect.
        /// </summary>
        [OperationContract(Name="ConnectEx")]
        void Connect(RemoteDevice _device, string _ip, long _port);

        [OperationContract]
        void Disconnect(RemoteDevice _device);

        #endregion

        #region INetAdmin Members

        [OperationContract]
        void SwitchOff(RemoteDevice _device);

        [OperationContract]
        void Restart(RemoteDevice _device);
 
        [OperationContract]
        void Escape(RemoteDevice _device);

        [OperationContract]
        string GetFirmwareVersion(RemoteDevice _device);

        [OperationContract]
        void SetIP(RemoteDevice _device, string _ip);

        /// <summary>
        /// With the base64Binary data type, the image bytes travel as one base64-encoded XML
        /// element rather than as an array of byte elements.
        /// </summary>
        [OperationContract]
        void SetBackground(RemoteDevice _device, [XmlElement(DataType = "base64Binary")]byte[] _image);

        [OperationContract]
        void SetUserInfo(RemoteDevice _device, string _id, string _dept, string _message, int _duration, [XmlElement(DataType = "base64Binary")]byte[] _image);

        /// <summary>
        /// WCF carries ref parameters both ways: the caller's values go in the request, and the
        /// service's values come back in the reply next to the bool result.
        /// </summary>
        [OperationContract]
        bool GetUserInfo(RemoteDevice _device, string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image);

        #endregion

        #region IDisplayDevice Members

        [OperationContract]
        void SetEvent(RemoteDevice _device, int _key, Event _event);

        [OperationContract]
        void SetEvents(RemoteDevice _device, EventRecord[] _events);

        [OperationContract]
        Event GetEvent(RemoteDevice _device, int _key);

        [OperationContract]
        EventRecord[] GetEvents(RemoteDevice _device);

        [OperationContract]
        bool DeleteEvent(RemoteDevice _device, int _key);

        [OperationContract]
        bool DeleteAllEvents(RemoteDevice _device);

        #endregion

        #region ICardScanner Members

        [OperationContract]
        string GetCardId(RemoteDevice _device);

        [OperationContract]
        void CardScan(RemoteDevice _device);

        [OperationContract]
        int GetCardScanState(RemoteDevice _device);

        [OperationContract]
        void CancelCardScan(RemoteDevice _device);

        [OperationContract]
        string ReadLastCardScanNumber(RemoteDevice _device);

        #endregion

    }
}
