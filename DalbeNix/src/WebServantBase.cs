/*
 * Keeps one driver object per connection-string key in static maps shared by every servant
 * instance, and records which WCF client channels use which device. A device is disposed and
 * forgotten once its last client detaches. GetDevice is the entry point: it keys the string
 * through ConnectionStringHandler, reuses or creates the device through the DeviceFactory, checks
 * that it implements the requested interface, links it to the calling channel and lets a subclass
 * hook it once through OnNewDevice. Notify turns a Notification value into the matching IWebClient
 * callback, except ClientRecordChange, which drives ProcessClientDetach. Map reads and updates
 * after construction take the devicesAccess lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

using IxriTec.Core;

namespace DalbeNix
{
    /// <summary>
    /// Five values end in an IWebClient call, two of them sharing NotifyIdentification.
    /// ClientRecordChange triggers no callback and only drives detach cleanup in Notify.
    /// </summary>
    public enum Notification
    {
        ClientRecordChange,
        Identification,
        EnrollProgress,
        EnrollSuccess,
        NewEvents,
        UserSucces
    };

    /// <summary>
    /// Every callback is one-way, so the service sends it without waiting for a reply message from
    /// the client.
    /// </summary>
    [ServiceContract]
    public interface IWebClient
    {
        [OperationContract(IsOneWay = true)]
        void NotifyIdentification(string userID);

        [OperationContract(IsOneWay = true)]
        void NotifyEnrollingSuccess(string template);

        [OperationContract(IsOneWay = true)]
        void NotifyEnrollingProgress();

        [OperationContract(IsOneWay=true)]
        void NotifyNewEvents();
    }

    public abstract class WebServantBase : NotificationService.ServantBase<Notification, IWebClient>, IDisposable
    {
        //+++++++++++++++++++
        // Members
        //+++++++++++++++++++

        protected static Dictionary<string, IDevice> devices;
        /// <summary>
        /// deviceIds is the reverse of devices, mapping a device to its connection-string key. Both
        /// are added and removed together, so either lookup direction stays valid.
        /// </summary>
        protected static Dictionary<IDevice, string> deviceIds;

        /// <summary>
        /// These two maps form a many-to-many link between devices and WCF channels. Their lists
        /// hold no duplicates because GetDevice checks Contains before adding.
        /// </summary>
        protected static Dictionary<IDevice, List<IContextChannel>> clientsByDevice;
        protected static Dictionary<IContextChannel, List<IDevice>> devicesByClient;

        // Guards the four maps above, which the sessions and notification threads share.
        protected static readonly object devicesAccess = new object();

        // The devices this servant has hooked its handlers to; the servants share the cache above.
        HashSet<IDevice> hookedDevices = new HashSet<IDevice>();

        protected static TraceSource tracer = new TraceSource("TelveMex");
        /// <summary>
        /// Created once for the process from the Drivers setting; GetDevice asks it for a driver
        /// only on a cache miss.
        /// </summary>
        protected static DeviceFactory factory = new DeviceFactory(TelveMex.Properties.Settings.Default.Drivers);

        //+++++++++++++++++++
        // Constructors
        //+++++++++++++++++++

        public WebServantBase()
        {
            // The servants of a host share the cache: the first one creates it, so a later one
            // does not drop the devices (and their realtime registrations) opened before it.
            if (devices != null)
                return;
            devices = new Dictionary<string, IDevice>();
            deviceIds = new Dictionary<IDevice, string>();

            clientsByDevice = new Dictionary<IDevice, List<IContextChannel>>();
            devicesByClient = new Dictionary<IContextChannel, List<IDevice>>();
        }

        /// <summary>
        /// Runs Dispose when a servant is collected without an explicit Dispose, so Disposing still
        /// happens.
        /// </summary>
        ~WebServantBase()
        {
            this.Dispose();
        }

        /// <summary>
        /// Example: two calls whose strings key to the same text get the same device object. The
        /// second call finds it in devices, skips the factory, and only adds the calling channel if
        /// that channel is new. The interface check runs before a new device is cached, so a device
        /// lacking T is never stored.
        /// </summary>
        protected T GetDevice<T>(string _connection_string)
        {            
            lock (devicesAccess)
            {
                // The cache is keyed by the handler's ToString form rather than the raw argument,
                // so two inputs with the same form share one device.
                ConnectionStringHandler connStrHandler = new ConnectionStringHandler(_connection_string);
                string connStr = connStrHandler.ToString();

                IDevice device = null;
                bool isNewDevice = false;

                if (!devices.TryGetValue(connStr, out device))
                {
                    device = factory.GetDevice(connStrHandler);
                    if (device == null)
                    {
                        tracer.TraceEvent(TraceEventType.Error, 0, "GetDevice<{0}>: Call to \"DeviceFactory.GetDevice\" failed.", typeof(T).Name);
                        throw new Exception(string.Format("GetDevice<{0}>: Call to \"DeviceFactory.GetDevice\" failed.", typeof(T).Name));
                    }

                    isNewDevice = true;
                }

                if (!(device is T))
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "GetDevice<{0}>: Device does not implement interface.", typeof(T).Name);
                    throw new Exception(string.Format("GetDevice<{0}>: Device does not implement interface.", typeof(T).Name));
                }

                if (isNewDevice)
                {
                    devices.Add(connStr, device);
                    deviceIds.Add(device, connStr);
                }

                List<IContextChannel> clients = null;
                if (!clientsByDevice.TryGetValue(device, out clients))
                {
                    clients = new List<IContextChannel>();
                    clientsByDevice.Add(device, clients);
                }

                // Outside a WCF call there is no channel, so the device is cached with an empty
                // client list and no client link.
                if (OperationContext.Current != null)
                {
                    IContextChannel channel = OperationContext.Current.Channel;
                    if (!clients.Contains(channel))
                        clients.Add(channel);

                    List<IDevice> thisDevices = null;
                    if (!devicesByClient.TryGetValue(channel, out thisDevices))
                    {
                        thisDevices = new List<IDevice>();
                        devicesByClient.Add(channel, thisDevices);
                    }

                    if (!thisDevices.Contains(device))
                        thisDevices.Add(device);
                }

                // OnNewDevice runs only after the maps are filled, once per device instance and servant,
                // so each servant hooks the device whichever servant created it, never twice.
                if (hookedDevices.Add(device))
                    OnNewDevice(device);

                return (T)device;
            }
        }

        protected T GetValidDevice<T>(string _connectionString)
        {
            T device = this.GetDevice<T>(_connectionString);

            if (device == null)
                throw new Exception(string.Format("GetValidDevice: Call to \"GetDevice<{0}>\" failed.", typeof(T).Name));

            return device;
        }


        /// <summary>
        /// A device missing from deviceIds is left alone. Otherwise it is dropped from both cache
        /// maps. If it also has a client list, it is unlinked from each channel, disconnected if it
        /// is an INetDevice, and disposed if it is IDisposable.
        /// </summary>
        protected void RemoveDevice(IDevice device)
        {
            lock (devicesAccess)
            {
                string deviceId;
                if (!deviceIds.TryGetValue(device, out deviceId))
                {
                    tracer.TraceInformation("RemoveDevice: Removing device from dictionary");
                    return;
                }

                devices.Remove(deviceId);
                deviceIds.Remove(device);

                List<IContextChannel> contexts;
                if (!clientsByDevice.TryGetValue(device, out contexts))
                    return;

                foreach (IContextChannel context in contexts)
                    devicesByClient[context].Remove(device);

                clientsByDevice.Remove(device);

                if (device is INetDevice)
                    (device as INetDevice).Disconnect();
                if (device is IDisposable)
                    (device as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Args must match the notification: a ClientChangeInfo for ClientRecordChange and a
        /// string, or null, for Identification, EnrollSuccess and UserSucces, which reaches the
        /// client as an identification.
        /// </summary>
        protected override void Notify(IWebClient callback, Notification notif, object args)
        {
            switch (notif)
            {
                case Notification.ClientRecordChange:
                    ClientChangeInfo changeInfo = args as ClientChangeInfo;

                    // Only detaches are acted on; other change types reach here with no effect.
                    if (changeInfo.ChangeType == NotificationService.ClientChangeType.Detach)
                        ProcessClientDetach(changeInfo.ClientInfo, changeInfo.Notifications);

                    break;

                case Notification.Identification:
                    callback.NotifyIdentification((string)args);
                    break;

                case Notification.EnrollProgress:
                    callback.NotifyEnrollingProgress();
                    break;

                case Notification.EnrollSuccess:
                    callback.NotifyEnrollingSuccess((string)args);
                    break;

                case Notification.NewEvents:
                    callback.NotifyNewEvents();
                    break;

                case Notification.UserSucces:
                    callback.NotifyIdentification((string)args);
                    break;
            }
        }

        protected override Notification NotificationForClientChange
        {
            get
            {
                return Notification.ClientRecordChange;
            }
        }

        //+++++++++++++++++++++++++++++++++++
        // Override methods.
        //+++++++++++++++++++++++++++++++++++

        protected virtual void OnNewDevice(IDevice device)
        {
            // Nothing to do on base...
        }

        /// <summary>
        /// Example: channels A and B both use device D. When A detaches, D's list drops to B alone
        /// and D stays. When B detaches too, the list empties, D is disposed and both cache entries
        /// go, so the next GetDevice for its string builds a fresh driver.
        /// </summary>
        protected virtual void ProcessClientDetach(NotificationService.ServantBase<Notification, IWebClient>.ClientInfo clientInfo, Notification[] notifs)
        {
            lock (devicesAccess)
            {
                List<IDevice> devicesThisClient = null;
                if (!devicesByClient.TryGetValue(clientInfo.Channel, out devicesThisClient))
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "ProcessClientDetach: Client({0}) without a device.", clientInfo.ToString());
                    return;
                }

                devicesByClient.Remove(clientInfo.Channel);

                foreach (IDevice device in devicesThisClient)
                {
                    List<IContextChannel> clients = clientsByDevice[device];
                    // Remove returns false when the channel was not listed, so a device is
                    // released only when this detach actually removed its last client.
                    if (clients != null && clients.Remove(clientInfo.Channel) && clients.Count == 0)
                    {
                        clientsByDevice.Remove(device);

                        if (device is IDisposable)
                            (device as IDisposable).Dispose();

                        string connStr = deviceIds[device];
                        devices.Remove(connStr);
                        deviceIds.Remove(device);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses override this to stop their own threads and call it last.
        /// </summary>
        protected virtual void Disposing()
        {
            if (tracer != null)
                tracer.Close();
        }

        #region IDisposable Members

        bool disposed = false;

        /// <summary>
        /// The flag makes a second Dispose return at once, and SuppressFinalize keeps the
        /// finalizers from running after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;


            this.Disposing();


            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
