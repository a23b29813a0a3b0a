/*
 * Forwards every operation of the IWebServiceEx contract to a remote service over a WCF duplex
 * channel. Outgoing calls travel through base.Channel, and the service can call back into the
 * object held by the InstanceContext that every constructor takes. Each method is a one-line
 * pass-through: arguments go out unchanged, and the reply comes back unchanged or a fault arrives
 * as an exception. Nothing is cached, validated or retried here. Most operations name their target
 * terminal with a DalbeNix.RemoteDevice value, and GetRemoteDevice builds one from a connection
 * string. The channel is created on first access of Channel and opens implicitly on the first call
 * unless Open was called before.
 */
namespace IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WebServiceExClient : System.ServiceModel.DuplexClientBase<IWebServiceEx>, IWebServiceEx {
        
        /// <summary>
        /// Takes binding and address from the client configuration entry for this contract. The
        /// object wrapped by callbackInstance receives every message the service sends back, so it
        /// has to implement the callback contract or the channel cannot be built.
        /// </summary>
        public WebServiceExClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        /// <summary>
        /// Selects a named endpoint element from the client configuration; a name that matches no
        /// element makes the base constructor throw.
        /// </summary>
        public WebServiceExClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        /// <summary>
        /// Keeps the binding and behaviours of the named configuration but replaces its address
        /// with remoteAddress, which must parse as an absolute URI.
        /// </summary>
        public WebServiceExClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Same as the overload above, with the address given as an EndpointAddress, so headers or
        /// identity set on it also apply.
        /// </summary>
        public WebServiceExClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Needs no configuration file because binding and address come from code. The binding has
        /// to support duplex messaging, such as net.tcp, or opening the channel fails.
        /// </summary>
        public WebServiceExClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        /// <summary>
        /// The integer scan state is returned exactly as the service sends it; no code here gives
        /// the values a meaning.
        /// </summary>
        public int GetScanState(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetScanState(_device);
        }
        
        public void CancelScan(DalbeNix.RemoteDevice _device) {
            base.Channel.CancelScan(_device);
        }
        
        public string ReadLastScanTemplate(DalbeNix.RemoteDevice _device) {
            return base.Channel.ReadLastScanTemplate(_device);
        }
        
        public string ReadLastScanUserId(DalbeNix.RemoteDevice _device) {
            return base.Channel.ReadLastScanUserId(_device);
        }
        
        public bool IsScanning(DalbeNix.RemoteDevice _device) {
            return base.Channel.IsScanning(_device);
        }
        
        public IxriTec.Core.ScanMode GetScanMode(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetScanMode(_device);
        }
        
        public IxriTec.Core.ScanResult GetLastScanResult(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetLastScanResult(_device);
        }
        
        /// <summary>
        /// _delay is forwarded untouched, so its unit and allowed range are whatever the service
        /// applies.
        /// </summary>
        public void OpenRelay(DalbeNix.RemoteDevice _device, int _delay) {
            base.Channel.OpenRelay(_device, _delay);
        }
        
        public void StartIdentify(DalbeNix.RemoteDevice _device) {
            base.Channel.StartIdentify(_device);
        }
        
        public void StopIdentify(DalbeNix.RemoteDevice _device) {
            base.Channel.StopIdentify(_device);
        }
        
        /// <summary>
        /// Only an address string is sent here; ConnectEx below also sends a port, carried as a
        /// long.
        /// </summary>
        public void Connect(DalbeNix.RemoteDevice _device, string _ip) {
            base.Channel.Connect(_device, _ip);
        }
        
        public void ConnectEx(DalbeNix.RemoteDevice _device, string _ip, long _port) {
            base.Channel.ConnectEx(_device, _ip, _port);
        }
        
        public void Disconnect(DalbeNix.RemoteDevice _device) {
            base.Channel.Disconnect(_device);
        }
        
        public void SwitchOff(DalbeNix.RemoteDevice _device) {
            base.Channel.SwitchOff(_device);
        }
        
        public void Restart(DalbeNix.RemoteDevice _device) {
            base.Channel.Restart(_device);
        }
        
        public void Escape(DalbeNix.RemoteDevice _device) {
            base.Channel.Escape(_device);
        }
        
        public string GetFirmwareVersion(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetFirmwareVersion(_device);
        }
        
        public void SetIP(DalbeNix.RemoteDevice _device, string _ip) {
            base.Channel.SetIP(_device, _ip);
        }
        
        public void SetBackground(DalbeNix.RemoteDevice _device, byte[] _image) {
            base.Channel.SetBackground(_device, _image);
        }
        
        public void SetUserInfo(DalbeNix.RemoteDevice _device, string _id, string _dept, string _message, int _duration, byte[] _image) {
            base.Channel.SetUserInfo(_device, _id, _dept, _message, _duration, _image);
        }
        
        /// <summary>
        /// WCF sends the four ref arguments to the service and overwrites them with the values it
        /// returns, so their contents before the call also go over the wire. The bool is the
        /// service's own reply.
        /// </summary>
        public bool GetUserInfo(DalbeNix.RemoteDevice _device, string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image) {
            return base.Channel.GetUserInfo(_device, _id, ref _dept, ref _message, ref _duration, ref _image);
        }
        
        public void SetEvent(DalbeNix.RemoteDevice _device, int _key, IxriTec.Core.Event _event) {
            base.Channel.SetEvent(_device, _key, _event);
        }
        
        /// <summary>
        /// The whole array is sent in one message, so a large batch is limited by the binding's
        /// message size quotas, unlike the per-record loop in VTImplProxy.SetEvents.
        /// </summary>
        public void SetEvents(DalbeNix.RemoteDevice _device, IxriTec.Core.EventRecord[] _events) {
            base.Channel.SetEvents(_device, _events);
        }
        
        public IxriTec.Core.Event GetEvent(DalbeNix.RemoteDevice _device, int _key) {
            return base.Channel.GetEvent(_device, _key);
        }
        
        /// <summary>
        /// The full event table comes back in a single reply, so its size is bounded by the
        /// binding's maximum received message size.
        /// </summary>
        public IxriTec.Core.EventRecord[] GetEvents(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetEvents(_device);
        }
        
        public bool DeleteEvent(DalbeNix.RemoteDevice _device, int _key) {
            return base.Channel.DeleteEvent(_device, _key);
        }
        
        public bool DeleteAllEvents(DalbeNix.RemoteDevice _device) {
            return base.Channel.DeleteAllEvents(_device);
        }
        
        public string GetCardId(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetCardId(_device);
        }
        
        public void CardScan(DalbeNix.RemoteDevice _device) {
            base.Channel.CardScan(_device);
        }
        
        public int GetCardScanState(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetCardScanState(_device);
        }
        
        public void CancelCardScan(DalbeNix.RemoteDevice _device) {
            base.Channel.CancelCardScan(_device);
        }
        
        /// <summary>
        /// The card number arrives as an unsigned 32-bit value, so it can never be negative on this
        /// side.
        /// </summary>
        public uint ReadLastCardScanNumber(DalbeNix.RemoteDevice _device) {
            return base.Channel.ReadLastCardScanNumber(_device);
        }
        
        /// <summary>
        /// Turns a connection string into the device value that the other operations take as
        /// _device.
        /// </summary>
        public DalbeNix.RemoteDevice GetRemoteDevice(string _connectionString) {
            return base.Channel.GetRemoteDevice(_connectionString);
        }
        
        public string[] GetImplementedInterfaces(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetImplementedInterfaces(_device);
        }
        
        /// <summary>
        /// Takes no arguments and returns the service's list of address strings as sent.
        /// </summary>
        public string[] GetSupremaDeviceIPs() {
            return base.Channel.GetSupremaDeviceIPs();
        }
        
        /// <summary>
        /// The service answers with an int, not a bool. VTImplProxy.IsAlive turns it into a bool,
        /// where 0 is false and any other value is true.
        /// </summary>
        public int IsAlive(DalbeNix.RemoteDevice _device) {
            return base.Channel.IsAlive(_device);
        }
        
        /// <summary>
        /// StartRealtimeNotification and StopRealtimeNotification both send the device and a url
        /// string and return the service's bool unchanged.
        /// </summary>
        public bool StartRealtimeNotification(DalbeNix.RemoteDevice _device, string url) {
            return base.Channel.StartRealtimeNotification(_device, url);
        }
        
        public bool StopRealtimeNotification(DalbeNix.RemoteDevice _device, string url) {
            return base.Channel.StopRealtimeNotification(_device, url);
        }
        
        public string[] GetRealTimeDevices(string _url) {
            return base.Channel.GetRealTimeDevices(_url);
        }
        
        /// <summary>
        /// GetTime and SetTime pass the DateTime through the serializer without any time-zone
        /// adjustment in this class.
        /// </summary>
        public System.DateTime GetTime(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetTime(_device);
        }
        
        public void SetTime(DalbeNix.RemoteDevice _device, System.DateTime _time) {
            base.Channel.SetTime(_device, _time);
        }
        
        public IxriTec.Core.LogItem[] GetLog(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetLog(_device);
        }
        
        public void RecordLog(DalbeNix.RemoteDevice _device, IxriTec.Core.LogItem item) {
            base.Channel.RecordLog(_device, item);
        }
        
        public void ClearLog(DalbeNix.RemoteDevice _device) {
            base.Channel.ClearLog(_device);
        }
        
        /// <summary>
        /// GetUser and Login return whatever User the service sends back, which may be null if the
        /// service replies with none.
        /// </summary>
        public IxriTec.Core.User GetUser(DalbeNix.RemoteDevice _device, string userID) {
            return base.Channel.GetUser(_device, userID);
        }
        
        public IxriTec.Core.User Login(DalbeNix.RemoteDevice _device, string userID, string password) {
            return base.Channel.Login(_device, userID, password);
        }
        
        public IxriTec.Core.User[] GetUsers(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetUsers(_device);
        }
        
        public IxriTec.Core.Fingerprints[] GetUserFingerprints(DalbeNix.RemoteDevice _device, string _id) {
            return base.Channel.GetUserFingerprints(_device, _id);
        }
        
        public void CreateUser(DalbeNix.RemoteDevice _device, IxriTec.Core.User _user, IxriTec.Core.Fingerprints[] _fingers) {
            base.Channel.CreateUser(_device, _user, _fingers);
        }
        
        /// <summary>
        /// _fingers is a jagged array holding one inner fingerprint array per entry of _user.
        /// Nothing here checks that the two outer arrays have the same length.
        /// </summary>
        public void CreateUsers(DalbeNix.RemoteDevice _device, IxriTec.Core.User[] _user, IxriTec.Core.Fingerprints[][] _fingers) {
            base.Channel.CreateUsers(_device, _user, _fingers);
        }
        
        public void DeleteUser(DalbeNix.RemoteDevice _device, string _id) {
            base.Channel.DeleteUser(_device, _id);
        }
        
        public void DeleteAllUsers(DalbeNix.RemoteDevice _device) {
            base.Channel.DeleteAllUsers(_device);
        }
        
        public IxriTec.Core.Schedule[] GetSchedules(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetSchedules(_device);
        }
        
        public void CreateSchedule(DalbeNix.RemoteDevice _device, IxriTec.Core.Schedule _schedule) {
            base.Channel.CreateSchedule(_device, _schedule);
        }
        
        public void DeleteSchedule(DalbeNix.RemoteDevice _device, long _id) {
            base.Channel.DeleteSchedule(_device, _id);
        }
        
        public void DeleteAllSchedules(DalbeNix.RemoteDevice _device) {
            base.Channel.DeleteAllSchedules(_device);
        }
        
        public void SetUserSchedule(DalbeNix.RemoteDevice _device, string _idUser, long _idSchedule) {
            base.Channel.SetUserSchedule(_device, _idUser, _idSchedule);
        }
        
        public long GetUserSchedule(DalbeNix.RemoteDevice _device, string _idUser) {
            return base.Channel.GetUserSchedule(_device, _idUser);
        }
        
        public int GetUsersCount(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetUsersCount(_device);
        }
        
        public int GetUsersCapacity(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetUsersCapacity(_device);
        }
        
        public int GetTemplatesCount(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetTemplatesCount(_device);
        }
        
        public int GetTemplatesCapacity(DalbeNix.RemoteDevice _device) {
            return base.Channel.GetTemplatesCapacity(_device);
        }
        
        /// <summary>
        /// Three scan entry points. VTImplProxy.StartScan calls Scan for ScanMode.Verification and
        /// ScanForEnrollment for every other mode.
        /// </summary>
        public void Scan(DalbeNix.RemoteDevice _device) {
            base.Channel.Scan(_device);
        }
        
        public void ScanForEnrollment(DalbeNix.RemoteDevice _device) {
            base.Channel.ScanForEnrollment(_device);
        }
        
        public void ScanForIdentify(DalbeNix.RemoteDevice _device) {
            base.Channel.ScanForIdentify(_device);
        }
        
        /// <summary>
        /// The notification calls take no device argument. The array is sent as given, and the bool
        /// is the service's reply.
        /// </summary>
        public bool AttachFor(DalbeNix.Notification[] notifs) {
            return base.Channel.AttachFor(notifs);
        }
        
        public void DettachFor(DalbeNix.Notification[] notifs) {
            base.Channel.DettachFor(notifs);
        }
        
        public void DettachForAll() {
            base.Channel.DettachForAll();
        }
        
        /// <summary>
        /// Returns the service's bool reply; EnableNotificationsForOthers below sends no data and
        /// returns nothing.
        /// </summary>
        public bool DisableNotificationsForOthers() {
            return base.Channel.DisableNotificationsForOthers();
        }
        
        public void EnableNotificationsForOthers() {
            base.Channel.EnableNotificationsForOthers();
        }
        
        /// <summary>
        /// Both matching calls send a template string to the service together with the device.
        /// Verify gets back a bool, and Identify gets back the service's string reply.
        /// </summary>
        public bool Verify(DalbeNix.RemoteDevice _device, string userId, string template) {
            return base.Channel.Verify(_device, userId, template);
        }
        
        public string Identify(DalbeNix.RemoteDevice _device, string template) {
            return base.Channel.Identify(_device, template);
        }
    }
}
