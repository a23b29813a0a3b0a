/*
 * Wraps one pluggable terminal driver behind a single device interface and keeps the chosen
 * driver's settings in a local SQLite database. The constructor gathers the candidate driver types
 * and opens or creates the database. It then reads the stored settings and tries the stored driver
 * first, then each other candidate, and saves whichever one configures. Once loaded, the driver's
 * scan, new-event and selection-event notifications are re-raised with this object as sender, and
 * the remaining device members forward straight to it. SetModel swaps the driver at run time,
 * storing the new settings before the old driver is released; the connection, settings and driver
 * fields are shared by all these paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using System.Security.AccessControl;
using System.Security.Principal;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO {
[DriverName("vtlite")]
public class VirtualTerminal : IVT, ILoggerDevice
{
    /// <summary>
    /// Type filter handed to DeviceFactory: a type is a candidate when it can be assigned to
    /// IVTImpl, so implementing classes and their subclasses both qualify; whether it can actually
    /// be built is only found out later in CreateAndConfigure.
    /// </summary>
    static bool MatchVTImpl(Type type)
    {
        return typeof(IVTImpl).IsAssignableFrom(type);
    }

    /// <summary>
    /// Every failure is logged and then rethrown as a plain Exception with a short message, so
    /// callers see only that message and the cause is in the trace. Once the connection has been
    /// opened, every failure path closes it before throwing.
    /// </summary>
    public VirtualTerminal()
    {
        tracer.TraceInformation("VirtualTerminal.ctor: Calling...");
        DeviceFactory deviceFactory = new DeviceFactory(
            Properties.Settings.Default.VTDrivers
            , new DeviceFactory.TypeMatch(MatchVTImpl)
            );
        // An empty candidate set fails here, before any folder, file or database work is done.
        if (deviceFactory.deviceTypeDic.Count == 0)
        {
            tracer.TraceEvent(TraceEventType.Critical, 0, "VirtualTerminal.ctor: No detected any VTImpl configured.");
            throw new Exception("No detected any VTImpl configured.");
        }
        tracer.TraceInformation("VirtualTerminal.ctor: Getting DB file path (RelativeSearchPath={0}, BaseDirectory={1})..."
            , AppDomain.CurrentDomain.RelativeSearchPath, AppDomain.CurrentDomain.BaseDirectory);
        // The folder sits under the machine-wide application data folder, so every user of the
        // machine shares the same vt.db.
        String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "calraRix\\Data");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            // The Write grant for Builtin Users is added to the parent of "Data" (the "calraRix"
            // folder), not to "Data" itself. It happens only when the folder is first created
            // here.
            // Windows permission step: skipped where the platform has no access control lists.
            try
            {
                DirectorySecurity directorySecurity = Directory.GetAccessControl(Path.GetDirectoryName(path));
                directorySecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Write, AccessControlType.Allow));
                Directory.SetAccessControl(Path.GetDirectoryName(path), directorySecurity);
            }
            catch (PlatformNotSupportedException) { }
        }
        // Existence is checked before the connection opens, because opening a SQLite connection on
        // a missing file creates it, after which File.Exists would report true and the schema
        // would never be built.
        path = Path.Combine(path, "vt.db");

        // Read DB info and open connection
        Boolean dbNew = !File.Exists(path);
        tracer.TraceInformation("VirtualTerminal.ctor: DB file path = {0}, new? ={1}.", path, dbNew);
        SQLiteConnection newConn = null;
        try
        {
            // Connection
            tracer.TraceInformation("VirtualTerminal.ctor: Opening DB connection...");
            newConn = new SQLiteConnection(
                string.Format("Data Source={0};", path));
            newConn.Open();
            // A connection that returns from Open without reaching the Open state is treated the
            // same as one that threw, and falls into the catch below.
            if (newConn.State != System.Data.ConnectionState.Open)
                throw new Exception("Can not open connection");
            // Create the schema if the DB is new
            if (dbNew)
            {
                tracer.TraceInformation("VirtualTerminal.ctor: Creating DB...");
                SQLiteCommand command = newConn.CreateCommand();
                // The schema script comes from the vt2 resource and runs only for a file that did
                // not exist before this call; a result of -1 is treated as failure.
                command.CommandText = Properties.Resources.vt2;
                if (command.ExecuteNonQuery() == -1)
                    throw new Exception("Error while executing creation database schema script");
                try
                {
                    // Builtin Users get Write on the new database file itself. Platforms without
                    // access control lists throw PlatformNotSupportedException, which is swallowed
                    // so the database is still used.
                    FileSecurity fileSecurity = File.GetAccessControl(path);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Write, AccessControlType.Allow));
                    File.SetAccessControl(path, fileSecurity);
                }
                catch (PlatformNotSupportedException) { }
            }
        }
        catch (Exception err)
        {
            tracer.TraceEvent(TraceEventType.Critical, 0, "VirtualTerminal.ctor: Error while configuring DB connection: {0}", err.ToString());
            if (newConn != null)
                newConn.Close();
            // Only a file created by this call is deleted, so a failed open of an existing
            // database never removes stored settings.
            if (dbNew)
                File.Delete(path);
            throw new Exception("Error while configuring DB connection");
        }
        VTInfoCtrl ctrl = new VTInfoCtrl(newConn);
        VTInfo info;
        try
        {
            tracer.TraceInformation("VirtualTerminal.ctor: Recovering VT info...");
            // Only the settings row with key 0 is read. A null result means nothing is stored yet,
            // which sends control straight to the fallback loop below.
            info = ctrl.Get(0);
            if (info != null)
                tracer.TraceInformation("VirtualTerminal.ctor: VT info recovered. Driver={0}.", info.driver);
        }
        catch (Exception err)
        {
            tracer.TraceEvent(TraceEventType.Critical, 0, "VirtualTerminal.ctor: Error while recovering VT info: " + err.ToString());
            newConn.Close();
            throw new Exception("Error while recovering VT info");
        }
        try
        {
            if (info != null)
            {
                // It has information
                Type vtImplType;
                // A stored driver name that is not among the current candidates is passed over
                // without error; impl stays null and the fallback loop runs.
                if (deviceFactory.deviceTypeDic.TryGetValue(info.driver, out vtImplType))
                {
                    impl = CreateAndConfigure(vtImplType, newConn, info);
                    if (impl == null)
                        tracer.TraceInformation("VirtualTerminal.ctor: Current configuration (driver={0}) failed.", info.driver);
                }
            }
            if (info == null || impl == null)
            {
                // No info or info is wrong, trying with others
                VTInfo newInfo = new VTInfo();
                // The first candidate, in dictionary order, that both instantiates and configures
                // wins and is saved, so it is tried first on the next start. For example, with
                // stored driver A failing and candidates A, B and C, A is skipped, B is tried with
                // ip "localhost", and if B configures, the row is saved with driver B. The same
                // newInfo object is reused for each attempt, with only driver and ip overwritten.
                foreach (var vtimpl in deviceFactory.deviceTypeDic)
                {
                    if (info != null && info.driver == vtimpl.Key)
                        continue;

                    tracer.TraceInformation("VirtualTerminal.ctor: Trying with driver {0}...", vtimpl.Key);
                    // Load by default
                    newInfo.driver = vtimpl.Key;
                    newInfo.ip = "localhost";
                    impl = CreateAndConfigure(vtimpl.Value, newConn, newInfo);
                    if (impl != null)
                    {
                        tracer.TraceInformation("VirtualTerminal.ctor: Successful VTImpl creation and configuration. Saving setting in DB...");
                        ctrl.CreateOrUpdate(newInfo);
                        info = newInfo;
                        break;
                    }
                }
                // This throw is caught by the handler below and rewrapped with the generic loading
                // message.
                if (impl == null)
                    throw new Exception("Cannot load any VTImpl");
            }
        }
        catch (Exception err)
        {
            tracer.TraceEvent(TraceEventType.Critical, 0, "VirtualTerminal.ctor: Error while loading VTImpl: {0}", err.ToString());
            newConn.Close();
            throw new Exception("Error while loading VTImpl");
        }

        // Handlers are attached only once a driver has loaded; they re-raise the driver's events
        // with this object as sender.
        impl.Scanned += NotifyScanned;
        impl.NewEvents += NotifyNewEvents;
        impl.SelectionEvents += NotifySelectionEvents;

        // The fields are assigned last, so if any earlier step throws, the object holds none of
        // them.
        conn = newConn;
        this.info = info;
        tracer.TraceInformation("VirtualTerminal.ctor: Finish");
    }

    /// <summary>
    /// Returns null instead of throwing in three cases: the created object is not an IVTImpl,
    /// Configure returns false, or construction or configuration throws (for example a type without
    /// a parameterless constructor). Callers treat null as "try the next one".
    /// </summary>
    private IVTImpl CreateAndConfigure(Type type, SQLiteConnection conn, VTInfo info)
    {
        try
        {
            var impl = Activator.CreateInstance(type) as IVTImpl;
            if (impl == null)
            {
                tracer.TraceInformation("Type {0} does not implement interface IVTImpl", type.Name);
                return null;
            }
            if (!impl.Configure(conn, info))
            {
                tracer.TraceInformation("Fail configuring {0}", type.Name);
                return null;
            }
            return impl;
        }
        catch (Exception err)
        {
            tracer.TraceEvent(TraceEventType.Error, 0, "Error loading {0}: {1}", type.Name, err.ToString());
            return null;
        }
    }

    /// <summary>
    /// Returns true without doing anything when the model is already the current driver. The model
    /// is looked up among types found from the Drivers setting, while the constructor uses the
    /// VTDrivers setting.
    /// </summary>
    public bool SetModel(string model)
    {
        if (info.driver == model)
        {
            tracer.TraceInformation("Call to method SetModel not change anything because the model requested is the current one");
            return true;
        }
        IVTImpl newImpl = null;
        try
        {
            DeviceFactory deviceFactory = new DeviceFactory(
                Properties.Settings.Default.Drivers
                , new DeviceFactory.TypeMatch(MatchVTImpl)
                );
            Type vtImplType;
            if (!deviceFactory.deviceTypeDic.TryGetValue(model, out vtImplType))
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Could not find a VTImpl for driver {0}.", model);
                return false;
            }

            // Load new implementation
            VTInfo newInfo = new VTInfo(info);
            newInfo.driver = model;
            // The new driver is configured on the same shared connection while the old one is
            // still live.
            newImpl = CreateAndConfigure(vtImplType, conn, newInfo);
            if (newImpl == null)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Cannot load new implementation");
                return false;
            }

            // Store
            if (!new VTInfoCtrl(conn).UpdateNotBackground(newInfo))
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Cannot update database. Disposing new implementation...");
                newImpl.Dispose();
                return false;
            }

            // Dispose
            try
            {
                // A failure while disposing the old implementation is only logged. The switch
                // still completes, because the new settings are already stored. Its scan is
                // cancelled first, so its reader calls back no more.
                impl.CancelScan();
                impl.Dispose();
            }
            catch (Exception er)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Error disposing old implementation: {0}", er.ToString());
            }

            // Subscribers keep their handlers on this object; after this they receive events from
            // the new driver.
            newImpl.Scanned += NotifyScanned;
            newImpl.NewEvents += NotifyNewEvents;
            newImpl.SelectionEvents += NotifySelectionEvents;

            impl = newImpl;
            info = newInfo;
            return true;
        }
        catch (Exception e)
        {
            // Any unexpected exception, including one from the factory or from
            // CreateAndConfigure's caller side, is reported only as false.
            tracer.TraceEvent(TraceEventType.Error, 0, "Error while setting model: {0}", e.ToString()); 
            return false;
        }
    }

    /// <summary>
    /// True when the settings hold a non-empty ip. A driver chosen by the constructor's fallback
    /// loop is stored with "localhost", so it counts as a network type.
    /// </summary>
    public bool IsNetType()
    {
        return info != null && info.ip != null && info.ip.Length > 0;
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
        // The disposed flag makes repeated calls, including the one from the finalizer, do
        // nothing. The driver is released before the connection it was configured with is closed.
        if (disposed)
            return;
        if (impl != null)
            impl.Dispose();
        if (conn != null)
            conn.Close();
        disposed = true;
    }

    /// <summary>
    /// The finalizer routes into the same Dispose, so an object already disposed does nothing here.
    /// </summary>
    ~VirtualTerminal()
    {
        Dispose();
    }

    #region IScannerDevice

    /// <summary>
    /// These members reach whichever driver is current, including one swapped in by SetModel; the
    /// constructor guarantees impl is non-null once it returns.
    /// </summary>
    public virtual bool IsRunning()
    {
        return impl.IsRunning();
    }

    public virtual ScanMode GetMode()
    {
        return impl.GetMode();
    }

    public virtual void StartScan(ScanMode mode)
    {
        impl.StartScan(mode);
    }

    public virtual void CancelScan()
    {
        impl.CancelScan();
    }

    public virtual ScanResult GetLastResult()
    {
        return impl.GetLastResult();
    }

    public virtual string GetLastTemplate()
    {
        return impl.GetLastTemplate();
    }

    public virtual string GetLastUser()
    {
        return impl.GetLastUser();
    }

    public virtual bool SetLastUser(string _userId)
    {
        return impl.SetLastUser(_userId);
    }

    public event ScanEventHandler Scanned;

    /// <summary>
    /// The scanner argument from the driver is dropped and this object is passed instead, so
    /// subscribers never see the driver; with no subscribers nothing happens.
    /// </summary>
    protected virtual void NotifyScanned(IScannerDevice scanner, string userId)
    {
        if (Scanned != null)
            Scanned(this, userId);
    }

    public event SelectionEventsEventHandler SelectionEvents;

    /// <summary>
    /// Passes user id, work code, time and success through unchanged, again replacing the driver
    /// with this object as sender.
    /// </summary>
    protected virtual void NotifySelectionEvents(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success)
    {
        if (SelectionEvents != null)
            SelectionEvents(this, idUser, workCode, time, success);
    }

    #endregion

    #region IStoreDevice

    /// <summary>
    /// User, schedule, fingerprint and capacity members forward unchanged; their rules on missing
    /// ids or full storage are those of the current driver.
    /// </summary>
    public virtual User GetUser(string _id)
    {
        return impl.GetUser(_id);
    }

    public virtual User[] GetUsers()
    {
        return impl.GetUsers();
    }

    public virtual void CreateUser(User _user, Fingerprints[] _fingers)
    {
        impl.CreateUser(_user, _fingers);
    }

    public virtual void CreateUsers(User[] _user, Fingerprints[][] _fingers)
    {
        impl.CreateUsers(_user, _fingers);
    }

    public virtual bool DeleteUser(string _id)
    {
        return impl.DeleteUser(_id);
    }

    public virtual bool DeleteAllUsers()
    {
        return impl.DeleteAllUsers();
    }

    public virtual Schedule[] GetSchedules()
    {
        return impl.GetSchedules();
    }

    public virtual void CreateSchedule(Schedule _schedule)
    {
        impl.CreateSchedule(_schedule);
    }

    public virtual void DeleteSchedule(long _id)
    {
        impl.DeleteSchedule(_id);
    }

    public virtual void DeleteAllSchedules()
    {
        impl.DeleteAllSchedules();
    }

    public virtual void SetUserSchedule(string _idUser, long _idSchedule)
    {
        impl.SetUserSchedule(_idUser, _idSchedule);
    }

    public virtual long GetUserSchedule(string _idUser)
    {
        return impl.GetUserSchedule(_idUser);
    }

    public virtual Fingerprints[] GetUserFingerprints(string _idUser)
    {
        return impl.GetUserFingerprints(_idUser);
    }

    public virtual int GetUsersCapacity()
    {
        return impl.GetUsersCapacity();
    }

    public virtual int GetTemplatesCapacity()
    {
        return impl.GetTemplatesCapacity();
    }

    public virtual int GetUsersCount()
    {
        return impl.GetUsersCount();
    }

    public virtual int GetTemplatesCount()
    {
        return impl.GetTemplatesCount();
    }

    #endregion

    #region IMatcherUsingDevice

    /// <summary>
    /// Matching is done entirely by the driver; this class adds no checks on userId or template.
    /// </summary>
    public virtual bool Verify(string userId, string template)
    {
        return impl.Verify(userId, template);
    }

    public virtual string Identify(string template)
    {
        return impl.Identify(template);
    }

    #endregion

    #region IDisplayDevice

    /// <summary>
    /// The image bytes are handed to the driver as given.
    /// </summary>
    public virtual void SetBackground(byte[] _image)
    {
        impl.SetBackground(_image);
    }

    public virtual void SetUserInfo(string _id, string _dept, string _message, int _duration, byte[] _image)
    {
        impl.SetUserInfo(_id, _dept, _message, _duration, _image);
    }

    public virtual bool GetUserInfo(string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image)
    {
        // The ref arguments go straight through, so values written by the driver reach the caller.
        return impl.GetUserInfo(_id, ref _dept, ref _message, ref _duration, ref _image);
    }

    public virtual void SetEvent(int _key, Event _event)
    {
        impl.SetEvent(_key, _event);
    }

    public virtual void SetEvents(EventRecord[] events)
    {
        impl.SetEvents(events);
    }

    public virtual Event GetEvent(int _key)
    {
        return impl.GetEvent(_key);
    }

    public virtual EventRecord[] GetEvents()
    {
        return impl.GetEvents();
    }

    public virtual bool DeleteEvent(int _key)
    {
        return impl.DeleteEvent(_key);
    }

    public virtual bool DeleteAllEvents()
    {
        return impl.DeleteAllEvents();
    }

    public event NewEventsEventHandler NewEvents;

    /// <summary>
    /// Re-raised with this object as sender; the display argument from the driver is dropped.
    /// </summary>
    protected virtual void NotifyNewEvents(IDisplayDevice display)
    {
        if (NewEvents != null)
            NewEvents(this);
    }

    #endregion

    #region ILoggerDevice

    public virtual DateTime Time
    {
        // Both reading and setting the time go to the driver's clock; nothing is cached here.
        get { return impl.Time; }
        set { impl.Time = value; }
    }

    public virtual LogItem[] GetLog()
    {
        return impl.GetLog();
    }

    public virtual void ClearLog()
    {
        impl.ClearLog();
    }

    public virtual void RecordLog(LogItem item)
    {
        impl.RecordLog(item);
    }

    #endregion

    #region IMatcherOnDevice

    /// <summary>
    /// Unlike most forwarding members these are not virtual, so subclasses cannot override them.
    /// </summary>
    public void StartIdentify()
    {
        impl.StartIdentify();
    }

    public void StopIdentify()
    {
        impl.StopIdentify();
    }

    #endregion

    #region IAvailableDevice

    public bool IsAlive()
    {
        // Reports whatever the driver reports.
        return impl.IsAlive();
    }

    #endregion

    #region Private attributes

    /// <summary>
    /// All messages from this class go through this trace source; its listeners and level come from
    /// the application's tracing configuration.
    /// </summary>
    TraceSource tracer = new TraceSource("IxriTecAldario_FENMETRO_VTCore");

    /// <summary>
    /// Opened by the constructor and shared with every driver it configures, including ones loaded
    /// later by SetModel; closed by Dispose.
    /// </summary>
    SQLiteConnection conn;
    /// <summary>
    /// Settings matching the current driver; replaced only after a driver switch has been stored.
    /// </summary>
    VTInfo info;
    IVTImpl impl;
    /// <summary>
    /// Set by Dispose so the driver and connection are released only once.
    /// </summary>
    bool disposed = false;

    #endregion
}


} //end of root namespace
