/*
 * Terminal base class that carries out the IVTImpl surface by forwarding scanner, store, matcher,
 * display and logger calls to a set of device objects. Subclasses assign the scanner, store and
 * matcher devices, and ConfigureBase then builds the logger and display devices and subscribes to
 * their events. Device events are re-raised with this object as sender. On a scan, the captured
 * template is matched against stored users first, so listeners get the resolved user id. Dispose
 * releases the devices and clears their fields.
 */
using System;
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public abstract class VTImplBase: IVTImpl
    {
        /// <summary>
        /// Terminal record read by ID, BgImage and Driver; the BgImage setter writes into it
        /// directly.
        /// </summary>
        protected VTInfo info;
        /// <summary>
        /// Connection handed to the logger built in ConfigureBase.
        /// </summary>
        protected SQLiteConnection conn;

        /// <summary>
        /// Set at the end of Dispose so repeated calls, including the finalizer's, return early.
        /// </summary>
        bool disposed;

        //Devices
        protected IScannerDevice scanDevice;
        /// <summary>
        /// With scanDevice, these are the targets of the forwarding members, which call them
        /// without null checks; only matcherOnDevice is checked, in StartIdentify and StopIdentify.
        /// </summary>
        protected IStoreDevice storeDevice;
        protected IMatcherUsingDevice matcherUsingDevice;
        protected IMatcherOnDevice matcherOnDevice;
        protected IDisplayDevice displayDevice;
        protected ILoggerDevice loggerDevice;
        protected INotifierDevice notifierDevice;

        #region Constructors
        protected VTImplBase() { }

        /// <summary>
        /// After an explicit Dispose, GC.SuppressFinalize keeps this from running; otherwise it
        /// disposes the devices here.
        /// </summary>
        ~VTImplBase()
        {
            Dispose();
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Fixed public entry from IVTImpl; subclasses change behaviour by overriding
        /// ConfigureBase.
        /// </summary>
        public bool Configure(SQLiteConnection newConn, VTInfo newInfo)
        {
            return ConfigureBase(newConn, newInfo);
        }

        /// <summary>
        /// The logger is built from the conn and info fields, the display from the arguments.
        /// scanDevice must already be set, or the subscriptions throw NullReferenceException. A
        /// second call subscribes to scanDevice again, so each scan would then raise Scanned twice.
        /// </summary>
        protected virtual bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo)
        {
            loggerDevice = new VT_LoggerDevice(conn, info);
            displayDevice = new VT_DisplayDevice(newConn, newInfo);

            // Routes display-side event changes out through this object's NewEvents.
            displayDevice.NewEvents += NotifyNewEvents;
            scanDevice.SelectionEvents += NotifySelectionEvents;
            scanDevice.Scanned += NotifyScanned;

            return true;
        }
        #endregion

        #region Info Data
        public int ID { get { return info.id; } }
        public byte[] BgImage { get { return info.bgImage; } set { info.bgImage = value; } }
        public string Driver { get { return info.driver; } }

        #endregion
        #region Objects Controll
        public bool IsDisposed { get { return disposed; } }
		
		
        /// <summary>
        /// Disposes obj if it implements IDisposable, then resets the caller's field to default;
        /// the ref parameter is what lets it clear the field itself, so later forwarding calls see
        /// null.
        /// </summary>
        protected void DisposeObject<T>(ref T obj) 
        {
            if (obj != null) 
            { 
			    if (obj is IDisposable) (obj as IDisposable).Dispose();
                obj = default(T); 
            }
        }

        /// <summary>
        /// Releases scanDevice, storeDevice, matcherUsingDevice, displayDevice and loggerDevice in
        /// that order; matcherOnDevice and notifierDevice are left as they are. Overrides release
        /// their own devices first and then call this.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed) return;

            DisposeObject(ref scanDevice);
            DisposeObject(ref storeDevice);
            DisposeObject(ref matcherUsingDevice);
            DisposeObject(ref displayDevice);
            DisposeObject(ref loggerDevice);

            // Set only after every release returns, so an exception from a device's Dispose leaves
            // the flag false.
            disposed = true;
            GC.SuppressFinalize(this);
        }
        #endregion
        #region IScanner
        /// <summary>
        /// The IScanner members pass straight through to scanDevice.
        /// </summary>
        public virtual bool IsRunning() { return scanDevice.IsRunning(); }

        public virtual ScanMode GetMode() { return scanDevice.GetMode(); }

        public virtual void StartScan(ScanMode mode) { scanDevice.StartScan(mode); }

        public virtual void CancelScan() { scanDevice.CancelScan(); }

        public virtual ScanResult GetLastResult() { return scanDevice.GetLastResult(); }

        public virtual string GetLastTemplate() { return scanDevice.GetLastTemplate(); }

        public virtual string GetLastUser() { return scanDevice.GetLastUser(); }

        public virtual bool SetLastUser(string _userId) { return scanDevice.SetLastUser(_userId); }

        public event ScanEventHandler Scanned;
        /// <summary>
        /// Handler for scanDevice.Scanned, doing work only when Scanned has listeners. It matches
        /// the last template against stored users; a match replaces the device-reported id,
        /// otherwise that id is kept. The result is written back with SetLastUser so GetLastUser
        /// agrees with the event. Example: the device reports 7, Identify returns 12, so
        /// GetLastUser returns 12 and listeners receive 12.
        /// </summary>
        protected virtual void NotifyScanned(IScannerDevice scanner, string _userId)
        {
            if (Scanned != null)
            {
                string id = Identify(GetLastTemplate());
                if (id != null) _userId = id;
                SetLastUser(_userId);
                Scanned(this, _userId);
            }
        }

        public event SelectionEventsEventHandler SelectionEvents;
        /// <summary>
        /// Re-raises scanner selection events with this object as sender.
        /// </summary>
        protected virtual void NotifySelectionEvents(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success)
        {
            if (SelectionEvents != null) SelectionEvents(this, idUser, workCode, time, success);
        }
        #endregion
      
        #region IDevice Members
		
		#region IStore
        /// <summary>
        /// The IStore members pass straight through to storeDevice.
        /// </summary>
        public virtual User GetUser(string _id) { return storeDevice.GetUser(_id); }

        public virtual User[] GetUsers() { return storeDevice.GetUsers(); }

        public virtual void CreateUser(User _user, Fingerprints[] _fingers) { storeDevice.CreateUser(_user, _fingers); }

        public virtual void CreateUsers(User[] _user, Fingerprints[][] _fingers) { storeDevice.CreateUsers(_user, _fingers);	}

        public virtual bool DeleteUser(string _id) { return storeDevice.DeleteUser(_id); }

        public virtual bool DeleteAllUsers() { return storeDevice.DeleteAllUsers(); }

        public virtual Schedule[] GetSchedules() { return storeDevice.GetSchedules(); }

        public virtual void CreateSchedule(Schedule _schedule) { storeDevice.CreateSchedule(_schedule); }

        public virtual void DeleteSchedule(long _id) { storeDevice.DeleteSchedule(_id); }

        public virtual void DeleteAllSchedules() { storeDevice.DeleteAllSchedules(); }

        public virtual void SetUserSchedule(string _idUser, long _idSchedule) { storeDevice.SetUserSchedule(_idUser, _idSchedule); }

        public virtual long GetUserSchedule(string _idUser) { return storeDevice.GetUserSchedule(_idUser); }

        /// <summary>
        /// Calls the same storeDevice.DeleteSchedule as DeleteSchedule.
        /// </summary>
        public virtual void DeleteSchedules(long _id) { storeDevice.DeleteSchedule(_id); }

        public virtual Fingerprints[] GetUserFingerprints(string _idUser) { return storeDevice.GetUserFingerprints(_idUser); }

        public virtual int GetUsersCapacity() {return storeDevice.GetUsersCapacity();}

        public virtual int GetTemplatesCapacity(){ return storeDevice.GetTemplatesCapacity(); }

        public virtual int GetUsersCount(){ return storeDevice.GetUsersCount();	}

        public virtual int GetTemplatesCount(){ return storeDevice.GetTemplatesCount(); }
        #endregion
        #region IMatcherOnStore
        /// <summary>
        /// Identify is also what NotifyScanned uses to resolve the scanned user's id.
        /// </summary>
        public virtual bool Verify(string userId, string template) { return matcherUsingDevice.Verify(userId, template); }

        public virtual string Identify(string template) { return matcherUsingDevice.Identify(template); }
        #endregion
        #region IDisplay
        public virtual void SetBackground(byte[] _image) { displayDevice.SetBackground(_image); }

        public virtual void SetUserInfo(string _id, string _dept, string _message, int _duration, byte[] _image) { displayDevice.SetUserInfo(_id, _dept, _message, _duration, _image); }

        public virtual bool GetUserInfo(string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image) { return displayDevice.GetUserInfo(_id, ref _dept, ref _message, ref _duration, ref _image); }

        public virtual void SetEvent(int _key, Event _event) { displayDevice.SetEvent(_key, _event); }

        public virtual void SetEvents(EventRecord[] events) { displayDevice.SetEvents(events); }

        public virtual Event GetEvent(int _key) { return displayDevice.GetEvent(_key); }

        public virtual EventRecord[] GetEvents() { return displayDevice.GetEvents(); }

        public virtual bool DeleteEvent(int _key) { return displayDevice.DeleteEvent(_key); }

        public virtual bool DeleteAllEvents() { return displayDevice.DeleteAllEvents(); }

        public event NewEventsEventHandler NewEvents;
        /// <summary>
        /// Handler for displayDevice.NewEvents; the display argument is dropped and this object is
        /// passed as sender.
        /// </summary>
        protected virtual void NotifyNewEvents(IDisplayDevice display)
        {
            if (NewEvents != null) NewEvents(this);
        }
        #endregion
        #region ILogger
        /// <summary>
        /// With VT_LoggerDevice, reads return the host clock and assignments are discarded.
        /// </summary>
        public virtual DateTime Time { get { return loggerDevice.Time; } set { loggerDevice.Time = value; } }

        public virtual LogItem[] GetLog() { return loggerDevice.GetLog(); }

        public virtual void ClearLog() { loggerDevice.ClearLog(); }

        /// <summary>
        /// Stores the item, then reports it as a selection event with the item's Access flag as
        /// success, stamped with DateTime.Now at the moment of recording. If the logger throws, no
        /// event is raised.
        /// </summary>
        public virtual void RecordLog(LogItem item) 
        {
            loggerDevice.RecordLog(item);
            this.NotifySelectionEvents(this, item.IDUser, item.WorkCode, DateTime.Now, item.Access);
        }
        #endregion

        #region VTFunctions

        /// <summary>
        /// Both identify calls do nothing when no on-device matcher was assigned.
        /// </summary>
        public void StartIdentify()
        {
            if(matcherOnDevice!=null)
                matcherOnDevice.StartIdentify();
        }

        public void StopIdentify()
        {
            if (matcherOnDevice != null)
                matcherOnDevice.StopIdentify();
        }
        #endregion

        /// <summary>
        /// Casts scanDevice to IAvailableDevice; a scanner not implementing it throws
        /// InvalidCastException.
        /// </summary>
        public bool IsAlive()
        {
            return ((IAvailableDevice)scanDevice).IsAlive();
        }

        #endregion
    }
}
