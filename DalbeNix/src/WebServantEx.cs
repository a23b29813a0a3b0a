/*
 * Adds a session-bound contract with the IWebClient callback and direct template matching, plus a
 * servant that turns scanner and display events into client notifications. Each servant starts two
 * notification threads, which are given ProcessScanNotification and ProcessNewEventsNotification
 * as their handlers. OnNewDevice subscribes the threads' Notify methods to a device's Scanned and
 * NewEvents events the first time this servant hands that device out. ProcessScanNotification
 * picks which Notification to raise, and whether to restart verification scanning, from whether
 * the scan is still running and from its mode. Disposing stops the threads before the base
 * shutdown.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

using IxriTec.Core;

namespace DalbeNix
{
    /// <summary>
    /// A session gives each client a persistent channel: callbacks return over it, and GetDevice
    /// keys client-device links by it.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWebClient), SessionMode = SessionMode.Required)]
    public interface IWebServiceEx : IWebService, NotificationService.IService<Notification>
    {
        [OperationContract]
        bool Verify(RemoteDevice _device, string userId, string template);

        [OperationContract]
        string Identify(RemoteDevice _device, string template);
    }

	public class WebServantEx : WebServant, IWebServiceEx
    {
        protected ScanningNotificationThread scanNotifThreadEx;
        protected NewEventsNotificationThread newEventsNotifThread;


        /// <summary>
        /// The threads are created before any device is handed out, since OnNewDevice subscribes
        /// their Notify methods to each new device.
        /// </summary>
        public WebServantEx() : base()
        {
            tracer.TraceInformation("WebServantEx.ctor: Calling...");
            scanNotifThreadEx = new ScanningNotificationThread(tracer, new ScanningNotificationThread.EventHandler(ProcessScanNotification));
            scanNotifThreadEx.Start();

            newEventsNotifThread = new NewEventsNotificationThread(tracer, new NewEventsNotificationThread.EventHandler(ProcessNewEventsNotification));
            newEventsNotifThread.Start();

            this.CheckRTDevices();
        }

        ~WebServantEx()
        {
            this.Dispose();
        }

        /// <summary>
        /// A device implementing both interfaces gets both subscriptions; one implementing neither
        /// raises no notifications through this servant.
        /// </summary>
        protected override void OnNewDevice(IDevice device)
        {
            if (device is IScannerDevice)
                (device as IScannerDevice).Scanned += new ScanEventHandler(scanNotifThreadEx.Notify);

            if (device is IDisplayDevice)
                (device as IDisplayDevice).NewEvents += new NewEventsEventHandler(newEventsNotifThread.Notify);
        }

        /// <summary>
        /// The still-running branch reports a verify result or enrolment progress without reading a
        /// template. The stopped branch reads the finished scan's result and template. Example: a
        /// stopped verification with Success and template T calls Identify(T) on a matching device,
        /// sends the returned ID as Identification, then restarts verification.
        /// </summary>
        protected virtual void ProcessScanNotification(IScannerDevice scanner, string userId)
        {
            tracer.TraceInformation("ProcessScanNotification: Resolving using scanner (isRunning={0})...", scanner.IsRunning());

            if (scanner.IsRunning())
            {
                switch (scanner.GetMode())
                {
                    case ScanMode.Verification:
                        tracer.TraceInformation("ProcessScanNotification: Invalid scanning. Notifying...");
                        // A null user ID tells clients that the verify attempt matched no one. A scan
                        // running again with a successful result was identified on another machine
                        // (a proxy terminal): its last user is the one identified there.
                        this.Notify(Notification.Identification, scanner.GetLastResult() == ScanResult.Success ? scanner.GetLastUser() : null);

                        tracer.TraceInformation("ProcessScanNotification: ... and restarting verification scanning...");
                        scanner.StartScan(ScanMode.Verification);

                        break;

                    case ScanMode.Enrollment:
                        tracer.TraceInformation("ProcessScanNotification: Enrolling progress. Notifying...");
                        this.Notify(Notification.EnrollProgress, null);
                        break;

                    // In Identify mode, in either branch, the event's user ID is passed on as
                    // UserSucces and scanning is not restarted.
                    case ScanMode.Identify:
                        tracer.TraceInformation("ProcessScanNotification: Enrolling progress. Notifying...");
                        this.Notify(Notification.UserSucces, userId);
                        break;
                }
            }
            else
            {
                switch (scanner.GetMode())
                {
                    case ScanMode.Verification:
                        if (scanner.GetLastResult() == ScanResult.Success)
                        {
                            tracer.TraceInformation("ProcessScanNotification: Recovering last template...");
                            string tmpl = scanner.GetLastTemplate();

                            if (tmpl != null)
                            {
                                tracer.TraceInformation("ProcessScanNotification: Identifying template...");

                                // Matching runs on the device itself, and whatever ID it returns
                                // is sent unchanged.
                                if (scanner is IMatcherUsingDevice)
                                {
                                    string newUserId = (scanner as IMatcherUsingDevice).Identify(tmpl);
                                    tracer.TraceInformation("ProcessScanNotification: userID={0}, notifying client...", newUserId);
                                    this.Notify(Notification.Identification, newUserId);
                                }
                                else
                                    tracer.TraceInformation("ProcessScanNotification: Device does not implement IMatcherUsingDevice.");
                            }
                        }

                        // A failed or template-less scan, or a non-matching device, restarts
                        // scanning as well.
                        tracer.TraceInformation("ProcessScanNotification: Restarting verification scanning...");
                        scanner.StartScan(ScanMode.Verification);
                        break;

                    case ScanMode.Enrollment:
                        // A failed enrolment has no template to hand on.
                        if (scanner.GetLastResult() == ScanResult.Success)
                        {
                            tracer.TraceInformation("ProcessScanNotification: Enrolling success. Notifying...");
                            this.Notify(Notification.EnrollSuccess, scanner.GetLastTemplate());
                        }

                        tracer.TraceInformation("ProcessScanNotification: Restarting verification scanning...");
                        // Waits two seconds before switching from enrolment back to verification,
                        // blocking the calling thread for that time.
                        System.Threading.Thread.Sleep(2000);
                        scanner.StartScan(ScanMode.Verification);

                        break;

                    case ScanMode.Identify:
                        tracer.TraceInformation("ProcessScanNotification: Enrolling progress. Notifying...");
                        this.Notify(Notification.UserSucces, userId);
                        break;
                }
            }
            
            tracer.TraceInformation("ProcessScanNotification: Notification processed.");
        }

        /// <summary>
        /// The display argument is not used: every attached client gets NewEvents with no payload
        /// and can read the events through GetEvents.
        /// </summary>
        protected virtual void ProcessNewEventsNotification(IDisplayDevice display)
        {
            tracer.TraceInformation("ProcessNewEventsNotification: Notifying....");

            this.Notify(Notification.NewEvents, null);

            tracer.TraceInformation("ProcessNewEventsNotification: Notification processed.");
        }

        /// <summary>
        /// The scan threads and the new events thread are stopped here.
        /// </summary>
        protected override void Disposing()
        {
            // Reached through the class name, so this stops WebServant's static scan thread, which
            // is shared by all servants rather than owned by this instance.
            WebServant.scanNotifThread.Stop();

            scanNotifThreadEx.Stop();

            newEventsNotifThread.Stop();

            base.Disposing();
        }

        #region IServiceEx Members

        /// <summary>
        /// The device is found or opened with _device.ID as its connection string. Lookup or
        /// matching errors are logged and returned as false, the same value as a non-match.
        /// </summary>
        public bool Verify(RemoteDevice _device, string userId, string template)
        {
            try
            {
                tracer.TraceInformation("Verify(device={0}, userId={1}, template={2}...): Calling...", _device.ID, userId, template.Substring(0, 10));
                return (this.GetValidDevice<IMatcherUsingDevice>(_device.ID)).Verify(userId, template);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Verify: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Any failure in lookup or matching is logged and returned as null.
        /// </summary>
        public string Identify(RemoteDevice _device, string template)
        {
            try
            {
                tracer.TraceInformation("Identify(device={0}, template={1}...): Calling...", _device.ID, template.Substring(0, 10));
                return (this.GetValidDevice<IMatcherUsingDevice>(_device.ID)).Identify(template);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Identify: {0}", e.ToString());
                return null;
            }
        }

        #endregion
    }
}
