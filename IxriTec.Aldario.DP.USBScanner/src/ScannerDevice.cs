using System;
using DPFP;
using DPFP.Capture;
using DPFP.Processing;
using IxriTec.Core;

namespace IxriTec.Aldario.DP.USBScanner
{
    /// <summary>
    /// Receives capture callbacks from the SDK through DPFP.Capture.EventHandler and keeps the
    /// outcome of the last scan in scannerState.
    /// </summary>
    public class ScannerDevice : IScannerDevice, IAvailableDevice, DPFP.Capture.EventHandler
    {

        //
        // LOCAL MEMBERS
        //
        private Capture capture;
        private ReadersCollection readers;
        private FeatureExtraction featureExtractor;
        private DPFP.Processing.Enrollment enrollment;
        private ScannerState scannerState = new ScannerState();

        
        //
        // INITIALIZATION
        //

        public ScannerDevice()
        {
            // Check Driver Availability
            readers = new ReadersCollection();
            // An empty reader collection means no device, so construction fails instead of
            // producing an object that can never capture.
            if (readers.Count == 0)
                throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
            // Priority.Low is passed to the SDK capture object.
            capture = new Capture(Priority.Low);
            capture.EventHandler = this;
            featureExtractor = new FeatureExtraction();
            enrollment = new DPFP.Processing.Enrollment();
        }

        //
        // SCANNING PUBLIC INTERFACE
        //
        public bool IsRunning()
        {
            return scannerState.IsRunning;
        }

        public ScanMode GetMode()
        {
            return scannerState.Mode;
        }

        public void StartScan(ScanMode mode)
        {
            // Start returns false while a scan is already running; the call is then ignored,
            // keeping the current mode and enrolment progress.
            if (!scannerState.Start(mode)) {
                // Already running !
                return;
            }

            if (mode == ScanMode.Enrollment) {
                // Clears samples left from an earlier enrolment so the new template is built only
                // from this session's fingers.
                enrollment.Clear();
            }

            capture.StartCapture();
        }

        public void CancelScan()
        {
            // Stop returns false when nothing is running, so StopCapture is only called on an
            // active capture.
            if (!scannerState.Stop()) {
                // Already Stopped !
                return;
            }

            capture.StopCapture();
        }

        /*
         * Getting the scanning results
         */
        public ScanResult GetLastResult()
        {
            return scannerState.Result;
        }

        public string GetLastTemplate()
        {
            return scannerState.Template;
        }

        public string GetLastUser()
        {
            return scannerState.User;
        }

        public bool SetLastUser(string _userId)
        {
            // Overwrites the stored user without checks; the result is always true.
            scannerState.User = _userId;
            return true;
        }
        /*
         * Events management.
         */
        public event ScanEventHandler Scanned;
        void NotifyScanned(string userId)
        {
            if (Scanned != null)
                Scanned(this, userId);
        }

        public event SelectionEventsEventHandler SelectionEvents;

        protected void NotifySelectionEvents(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success)
        {
            if (SelectionEvents != null)
                SelectionEvents(this, idUser, workCode, time, success);
        }

        //
        // INTERNAL SCANNING EVENT MANAGEMENT
        //

        /* 
         * This method is called from lower driver when a new sample is available.
         */
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            DPFP.Capture.CaptureFeedback captureFeedback = new CaptureFeedback(); // Status after fingerprint retrieved
            DPFP.FeatureSet features = new FeatureSet(); // Fingerprint datas in order to create features

            // Mode is read from scannerState, so it reflects whatever StartScan last set.
            if (scannerState.Mode == ScanMode.Enrollment)
            {
                featureExtractor.CreateFeatureSet(Sample, DataPurpose.Enrollment, ref captureFeedback, ref features);
                // Each good sample feeds the same enrolment; the SDK needs several good samples
                // before the template becomes Ready. A poor sample is dropped and capture goes on.
                if (captureFeedback != DPFP.Capture.CaptureFeedback.Good)
                    return;
                enrollment.AddFeatures(features);

                if (enrollment.TemplateStatus == DPFP.Processing.Enrollment.Status.Ready)
                {
                    // Capture stops before the template is stored, so no further sample arrives
                    // after success.
                    capture.StopCapture();

                    byte[] serializedTemplate = null;
                    enrollment.Template.Serialize(ref serializedTemplate);

                    scannerState.StopWithSuccess(serializedTemplate);
                }
                else if (enrollment.TemplateStatus == DPFP.Processing.Enrollment.Status.Insufficient)
                {
                    // Insufficient means more samples are needed; capture stays running, and the
                    // state is updated so callers can see enrolment continues.
                    scannerState.ContinueEnroll();
                }
                else if (enrollment.TemplateStatus == DPFP.Processing.Enrollment.Status.Failed)
                {
                    // The samples did not make a template: the scan ends with an error and the
                    // next enrolment starts from no samples.
                    capture.StopCapture();
                    enrollment.Clear();
                    scannerState.StopWithError();
                }
            }
            else
            {
                featureExtractor.CreateFeatureSet(Sample, DataPurpose.Verification, ref captureFeedback, ref features);

                // Samples with any other feedback are dropped and capture keeps running until a
                // good one arrives.
                if (captureFeedback == DPFP.Capture.CaptureFeedback.Good)
                {
                    capture.StopCapture();

                    byte[] serializedTemplate = null;
                    features.Serialize(ref serializedTemplate);

                    // Verification keeps the feature set as the result template; any other non-enrol mode
                    // stores only a null user and no template.
                    if (scannerState.Mode == ScanMode.Verification)
                        scannerState.StopWithSuccess(serializedTemplate);
                    else // SCAN_ONLY
                        scannerState.StopWithSuccessUser(null);
                }
            }

            /*
             * Fire the Scanned Event
             */
            NotifyScanned("-1");
        }

        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
            // Noting to do here
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
            // Noting to do here
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            // Noting to do here
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            // Noting to do here
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, CaptureFeedback CaptureFeedback)
        {
            // Noting to do here
        }

        //
        // DEVICE MANAGEMENT
        //
        public bool IsAlive()
        {
            // Builds a fresh reader collection on each call, so a reader unplugged after
            // construction is reported as not alive.
            readers = new ReadersCollection();
            return (readers.Count > 0);
        }
    }

}
