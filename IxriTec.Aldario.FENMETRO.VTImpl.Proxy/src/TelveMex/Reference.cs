namespace IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TelveMex.IWebServiceEx", CallbackContract=typeof(IWebServiceExCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IWebServiceEx
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetScanState", ReplyAction="http://tempuri.org/IWebService/GetScanStateResponse")]
        int GetScanState(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CancelScan", ReplyAction="http://tempuri.org/IWebService/CancelScanResponse")]
        void CancelScan(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ReadLastScanTemplate", ReplyAction="http://tempuri.org/IWebService/ReadLastScanTemplateResponse")]
        string ReadLastScanTemplate(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ReadLastScanUserId", ReplyAction="http://tempuri.org/IWebService/ReadLastScanUserIdResponse")]
        string ReadLastScanUserId(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/IsScanning", ReplyAction="http://tempuri.org/IWebService/IsScanningResponse")]
        bool IsScanning(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetScanMode", ReplyAction="http://tempuri.org/IWebService/GetScanModeResponse")]
        IxriTec.Core.ScanMode GetScanMode(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetLastScanResult", ReplyAction="http://tempuri.org/IWebService/GetLastScanResultResponse")]
        IxriTec.Core.ScanResult GetLastScanResult(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/OpenRelay", ReplyAction="http://tempuri.org/IWebService/OpenRelayResponse")]
        void OpenRelay(DalbeNix.RemoteDevice _device, int _delay);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/StartIdentify", ReplyAction="http://tempuri.org/IWebService/StartIdentifyResponse")]
        void StartIdentify(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/StopIdentify", ReplyAction="http://tempuri.org/IWebService/StopIdentifyResponse")]
        void StopIdentify(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Connect", ReplyAction="http://tempuri.org/IWebService/ConnectResponse")]
        void Connect(DalbeNix.RemoteDevice _device, string _ip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ConnectEx", ReplyAction="http://tempuri.org/IWebService/ConnectExResponse")]
        void ConnectEx(DalbeNix.RemoteDevice _device, string _ip, long _port);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Disconnect", ReplyAction="http://tempuri.org/IWebService/DisconnectResponse")]
        void Disconnect(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SwitchOff", ReplyAction="http://tempuri.org/IWebService/SwitchOffResponse")]
        void SwitchOff(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Restart", ReplyAction="http://tempuri.org/IWebService/RestartResponse")]
        void Restart(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Escape", ReplyAction="http://tempuri.org/IWebService/EscapeResponse")]
        void Escape(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetFirmwareVersion", ReplyAction="http://tempuri.org/IWebService/GetFirmwareVersionResponse")]
        string GetFirmwareVersion(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetIP", ReplyAction="http://tempuri.org/IWebService/SetIPResponse")]
        void SetIP(DalbeNix.RemoteDevice _device, string _ip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetBackground", ReplyAction="http://tempuri.org/IWebService/SetBackgroundResponse")]
        void SetBackground(DalbeNix.RemoteDevice _device, byte[] _image);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetUserInfo", ReplyAction="http://tempuri.org/IWebService/SetUserInfoResponse")]
        void SetUserInfo(DalbeNix.RemoteDevice _device, string _id, string _dept, string _message, int _duration, byte[] _image);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUserInfo", ReplyAction="http://tempuri.org/IWebService/GetUserInfoResponse")]
        bool GetUserInfo(DalbeNix.RemoteDevice _device, string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetEvent", ReplyAction="http://tempuri.org/IWebService/SetEventResponse")]
        void SetEvent(DalbeNix.RemoteDevice _device, int _key, IxriTec.Core.Event _event);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetEvents", ReplyAction="http://tempuri.org/IWebService/SetEventsResponse")]
        void SetEvents(DalbeNix.RemoteDevice _device, IxriTec.Core.EventRecord[] _events);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetEvent", ReplyAction="http://tempuri.org/IWebService/GetEventResponse")]
        IxriTec.Core.Event GetEvent(DalbeNix.RemoteDevice _device, int _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetEvents", ReplyAction="http://tempuri.org/IWebService/GetEventsResponse")]
        IxriTec.Core.EventRecord[] GetEvents(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteEvent", ReplyAction="http://tempuri.org/IWebService/DeleteEventResponse")]
        bool DeleteEvent(DalbeNix.RemoteDevice _device, int _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteAllEvents", ReplyAction="http://tempuri.org/IWebService/DeleteAllEventsResponse")]
        bool DeleteAllEvents(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetCardId", ReplyAction="http://tempuri.org/IWebService/GetCardIdResponse")]
        string GetCardId(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CardScan", ReplyAction="http://tempuri.org/IWebService/CardScanResponse")]
        void CardScan(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetCardScanState", ReplyAction="http://tempuri.org/IWebService/GetCardScanStateResponse")]
        int GetCardScanState(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CancelCardScan", ReplyAction="http://tempuri.org/IWebService/CancelCardScanResponse")]
        void CancelCardScan(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ReadLastCardScanNumber", ReplyAction="http://tempuri.org/IWebService/ReadLastCardScanNumberResponse")]
        uint ReadLastCardScanNumber(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetRemoteDevice", ReplyAction="http://tempuri.org/IWebService/GetRemoteDeviceResponse")]
        DalbeNix.RemoteDevice GetRemoteDevice(string _connectionString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetImplementedInterfaces", ReplyAction="http://tempuri.org/IWebService/GetImplementedInterfacesResponse")]
        string[] GetImplementedInterfaces(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetSupremaDeviceIPs", ReplyAction="http://tempuri.org/IWebService/GetSupremaDeviceIPsResponse")]
        string[] GetSupremaDeviceIPs();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/IsAlive", ReplyAction="http://tempuri.org/IWebService/IsAliveResponse")]
        int IsAlive(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/StartRealtimeNotification", ReplyAction="http://tempuri.org/IWebService/StartRealtimeNotificationResponse")]
        bool StartRealtimeNotification(DalbeNix.RemoteDevice _device, string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/StopRealtimeNotification", ReplyAction="http://tempuri.org/IWebService/StopRealtimeNotificationResponse")]
        bool StopRealtimeNotification(DalbeNix.RemoteDevice _device, string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetRealTimeDevices", ReplyAction="http://tempuri.org/IWebService/GetRealTimeDevicesResponse")]
        string[] GetRealTimeDevices(string _url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetTime", ReplyAction="http://tempuri.org/IWebService/GetTimeResponse")]
        System.DateTime GetTime(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetTime", ReplyAction="http://tempuri.org/IWebService/SetTimeResponse")]
        void SetTime(DalbeNix.RemoteDevice _device, System.DateTime _time);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetLog", ReplyAction="http://tempuri.org/IWebService/GetLogResponse")]
        IxriTec.Core.LogItem[] GetLog(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/RecordLog", ReplyAction="http://tempuri.org/IWebService/RecordLogResponse")]
        void RecordLog(DalbeNix.RemoteDevice _device, IxriTec.Core.LogItem item);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ClearLog", ReplyAction="http://tempuri.org/IWebService/ClearLogResponse")]
        void ClearLog(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUser", ReplyAction="http://tempuri.org/IWebService/GetUserResponse")]
        IxriTec.Core.User GetUser(DalbeNix.RemoteDevice _device, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Login", ReplyAction="http://tempuri.org/IWebService/LoginResponse")]
        IxriTec.Core.User Login(DalbeNix.RemoteDevice _device, string userID, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUsers", ReplyAction="http://tempuri.org/IWebService/GetUsersResponse")]
        IxriTec.Core.User[] GetUsers(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUserFingerprints", ReplyAction="http://tempuri.org/IWebService/GetUserFingerprintsResponse")]
        IxriTec.Core.Fingerprints[] GetUserFingerprints(DalbeNix.RemoteDevice _device, string _id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CreateUser", ReplyAction="http://tempuri.org/IWebService/CreateUserResponse")]
        void CreateUser(DalbeNix.RemoteDevice _device, IxriTec.Core.User _user, IxriTec.Core.Fingerprints[] _fingers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CreateUsers", ReplyAction="http://tempuri.org/IWebService/CreateUsersResponse")]
        void CreateUsers(DalbeNix.RemoteDevice _device, IxriTec.Core.User[] _user, IxriTec.Core.Fingerprints[][] _fingers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteUser", ReplyAction="http://tempuri.org/IWebService/DeleteUserResponse")]
        void DeleteUser(DalbeNix.RemoteDevice _device, string _id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteAllUsers", ReplyAction="http://tempuri.org/IWebService/DeleteAllUsersResponse")]
        void DeleteAllUsers(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetSchedules", ReplyAction="http://tempuri.org/IWebService/GetSchedulesResponse")]
        IxriTec.Core.Schedule[] GetSchedules(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/CreateSchedule", ReplyAction="http://tempuri.org/IWebService/CreateScheduleResponse")]
        void CreateSchedule(DalbeNix.RemoteDevice _device, IxriTec.Core.Schedule _schedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteSchedule", ReplyAction="http://tempuri.org/IWebService/DeleteScheduleResponse")]
        void DeleteSchedule(DalbeNix.RemoteDevice _device, long _id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/DeleteAllSchedules", ReplyAction="http://tempuri.org/IWebService/DeleteAllSchedulesResponse")]
        void DeleteAllSchedules(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/SetUserSchedule", ReplyAction="http://tempuri.org/IWebService/SetUserScheduleResponse")]
        void SetUserSchedule(DalbeNix.RemoteDevice _device, string _idUser, long _idSchedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUserSchedule", ReplyAction="http://tempuri.org/IWebService/GetUserScheduleResponse")]
        long GetUserSchedule(DalbeNix.RemoteDevice _device, string _idUser);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUsersCount", ReplyAction="http://tempuri.org/IWebService/GetUsersCountResponse")]
        int GetUsersCount(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetUsersCapacity", ReplyAction="http://tempuri.org/IWebService/GetUsersCapacityResponse")]
        int GetUsersCapacity(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetTemplatesCount", ReplyAction="http://tempuri.org/IWebService/GetTemplatesCountResponse")]
        int GetTemplatesCount(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/GetTemplatesCapacity", ReplyAction="http://tempuri.org/IWebService/GetTemplatesCapacityResponse")]
        int GetTemplatesCapacity(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/Scan", ReplyAction="http://tempuri.org/IWebService/ScanResponse")]
        void Scan(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ScanForEnrollment", ReplyAction="http://tempuri.org/IWebService/ScanForEnrollmentResponse")]
        void ScanForEnrollment(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebService/ScanForIdentify", ReplyAction="http://tempuri.org/IWebService/ScanForIdentifyResponse")]
        void ScanForIdentify(DalbeNix.RemoteDevice _device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceOf_Notification/AttachFor", ReplyAction="http://tempuri.org/IServiceOf_Notification/AttachForResponse")]
        bool AttachFor(DalbeNix.Notification[] notifs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceOf_Notification/DettachFor", ReplyAction="http://tempuri.org/IServiceOf_Notification/DettachForResponse")]
        void DettachFor(DalbeNix.Notification[] notifs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceOf_Notification/DettachForAll", ReplyAction="http://tempuri.org/IServiceOf_Notification/DettachForAllResponse")]
        void DettachForAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceOf_Notification/DisableNotificationsForOthers", ReplyAction="http://tempuri.org/IServiceOf_Notification/DisableNotificationsForOthersResponse")]
        bool DisableNotificationsForOthers();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceOf_Notification/EnableNotificationsForOthers", ReplyAction="http://tempuri.org/IServiceOf_Notification/EnableNotificationsForOthersResponse")]
        void EnableNotificationsForOthers();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebServiceEx/Verify", ReplyAction="http://tempuri.org/IWebServiceEx/VerifyResponse")]
        bool Verify(DalbeNix.RemoteDevice _device, string userId, string template);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWebServiceEx/Identify", ReplyAction="http://tempuri.org/IWebServiceEx/IdentifyResponse")]
        string Identify(DalbeNix.RemoteDevice _device, string template);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWebServiceExCallback
    {
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWebServiceEx/NotifyIdentification")]
        void NotifyIdentification(string userID);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWebServiceEx/NotifyEnrollingSuccess")]
        void NotifyEnrollingSuccess(string template);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWebServiceEx/NotifyEnrollingProgress")]
        void NotifyEnrollingProgress();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IWebServiceEx/NotifyNewEvents")]
        void NotifyNewEvents();
    }
}
