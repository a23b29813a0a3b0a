/*
 * Exposes a minimal session contract for one scanner opened through the fixed connection string
 * "driver=vtlite". Init attaches the session for Identification and starts verification scanning,
 * End detaches and cancels the scan, and SetModel switches the model of a virtual terminal. The
 * ProcessScanNotification override handles verification only: it ignores other modes and restarts
 * a scan that is still running. After a finished scan, it identifies a successful template,
 * notifies the resulting ID and scans again. lastError keeps the message of the latest failed call
 * for GetLastError, and Disposing cancels the scan before the base shutdown.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;

using IxriTec.Core;


namespace DalbeNix
{
    /// <summary>
    /// Carries no device parameters: each session works on the single scanner that Init opens.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWebClient), SessionMode = SessionMode.Required)]
    public interface IWebServiceMicro
    {
        [OperationContract]
        bool Init();

        [OperationContract]
        bool End();

        [OperationContract]
        bool IsInited();

        [OperationContract]
        string GetLastError();

        [OperationContract]
        bool SetModel(string model);
    }


    public class WebServantMicro : WebServantEx, IWebServiceMicro
    {
        /// <summary>
        /// Set by the first successful Init and kept after End, so a later Init reuses it without a
        /// new lookup. isInited alone tracks whether scanning was started.
        /// </summary>
        IScannerDevice device = null;
        bool isInited = false;

        /// <summary>
        /// Starts empty and changes only on failure; a later successful call does not clear it.
        /// </summary>
        string lastError;



        public WebServantMicro()
            : base()
        {
            tracer.TraceInformation("WebServantMicro.ctor: Calling...");
            lastError = string.Empty;
        }


        ~WebServantMicro()
        {
            this.Dispose();
        }


        /// <summary>
        /// Unlike the inherited version, this raises no Enrollment or Identify notifications, and a
        /// failed or template-less scan gives no notification at all. Example: a stopped
        /// verification with Success and a template on a matching device yields an Identification
        /// with the ID from Identify; with Failure, the scanner is only restarted.
        /// </summary>
        protected override void ProcessScanNotification(IScannerDevice scanner, string userId)
        {
            tracer.TraceInformation("WebServantMicro.ProcessScanNotification: Scanner isRunning={0}, mode={1}...", scanner.IsRunning(), scanner.GetMode());

            if (scanner.GetMode() != ScanMode.Verification)
            {
                tracer.TraceInformation("WebServantMicro.ProcessScanNotification: Useless scanning mode. Ignoring notification...");
                return;
            }
            
            // A still-running scanner is restarted in verification mode without any notification.
            if (scanner.IsRunning())
            {
                tracer.TraceInformation("WebServantMicro.ProcessScanNotification: Invalid scanning. Restarting verification scanning...");
                scanner.StartScan(ScanMode.Verification);
                return;
            }


            bool deviceCanIdent = scanner is IMatcherUsingDevice;
            bool successScan = (scanner.GetLastResult() == ScanResult.Success);
            // The template is read again for Identify below; here it is read only to test for
            // null.
            bool validTmpl = (scanner.GetLastTemplate() != null);
            tracer.TraceInformation("WebServantMicro.ProcessScanNotification: deviceCanMatch={0}, successScan={1}, validTemplate={2}...", deviceCanIdent, successScan, validTmpl);
            if (deviceCanIdent && successScan && validTmpl)
            {
                string newUserId = (scanner as IMatcherUsingDevice).Identify(scanner.GetLastTemplate());
                tracer.TraceInformation("WebServantMicro.ProcessScanNotification: userID={0}, notifying client...", newUserId);
                this.Notify(Notification.Identification, newUserId);
            }

            tracer.TraceInformation("WebServantMicro.ProcessScanNotification: Restarting verification scanning...");
            scanner.StartScan(ScanMode.Verification);
        }


        #region IWebMicroService Members

        public bool Init()
        {
            try
            {
                tracer.TraceInformation("WebServantMicro.Init: Calling...");

                // A second Init in the same session returns false without setting lastError.
                if (isInited)
                    return false;

                // Identification is the one notification this servant's ProcessScanNotification
                // raises, so it is the only one passed to AttachFor.
                this.AttachFor(new[] { Notification.Identification });

                if (device == null)
                {
                    // Uses the fixed connection string "driver=vtlite", so every micro session shares
                    // one cached device through the static map.
                    device = this.GetValidDevice<IScannerDevice>("driver=vtlite");
                    // The handler is subscribed on the inherited WebServant scan thread, in
                    // addition to the handlers OnNewDevice attached when this servant first handed
                    // the device out. The shared device holds it once, whatever the sessions.
                    device.Scanned -= new ScanEventHandler(WebServant.scanNotifThread.Notify);
                    device.Scanned += new ScanEventHandler(WebServant.scanNotifThread.Notify);
                }

                // Runs on every successful Init, including one that follows an End that cancelled
                // the scan.
                device.StartScan(ScanMode.Verification);

                isInited = true;

                tracer.TraceInformation("WebServantMicro.Init: Finish with success.");
                return true;

            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WebServantMicro.Init: Exception={0}", e.ToString());
                lastError = string.Format("Internal error while initializing service: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns false if Init has not run or End already did. On success the device stays
        /// referenced here and cached in the shared maps.
        /// </summary>
        public bool End()
        {
            try
            {

                tracer.TraceInformation("WebServantMicro.End: Calling...");

                if (!isInited)
                    return false;

                this.DettachForAll();

                device.CancelScan();
                isInited = false;

                tracer.TraceInformation("WebServantMicro.End: Finish with success.");
                return true;

            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WebServantMicro.End: Exception={0}", e.ToString());
                lastError = string.Format("Internal error while ending service: {0}", e.ToString());
                return false;
            }
        }

        public bool IsInited()
        {
            return isInited;
        }

        public string GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// Init is not required, but before the first Init device is null. A null device fails the
        /// type test and returns false with the virtual-terminal message.
        /// </summary>
        public bool SetModel(string model)
        {
            tracer.TraceInformation("WebServantMicro.SetModel({0}): Calling...", model);

            if (!(device is IxriTec.Aldario.FENMETRO.VirtualTerminal))
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WebServantMicro.SetModel: Device is not a virtual terminal.");
                lastError = "Device is not a virtual terminal";
                return false;
            }

            if (!(device as IxriTec.Aldario.FENMETRO.VirtualTerminal).SetModel(model))
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WebServantMicro.SetModel: Change model failed.");
                lastError = "Internal error while reseting the model";
                return false;
            }

            // Identification keeps running on the new model until End.
            if (isInited)
                device.StartScan(ScanMode.Verification);
            return true;
        }

        #endregion

        /// <summary>
        /// Cancels the scanner even when End was never called, then runs the base shutdown. The
        /// scanner is disposed only when the shared device cache no longer holds it: other
        /// sessions may still use it.
        /// </summary>
        protected override void Disposing()
        {
            this.DettachForAll();

            if (device != null)
            {
                device.CancelScan();

                bool cached;
                // The cache lookup takes devicesAccess because other sessions may change the
                // shared maps at the same time.
                lock (devicesAccess)
                    cached = deviceIds.ContainsKey(device);
                if (device is IDisposable && !cached)
                    (device as IDisposable).Dispose();
            }

            base.Disposing();
        }
    }
}
