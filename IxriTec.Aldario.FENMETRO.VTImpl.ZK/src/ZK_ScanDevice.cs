/*
 * Adapts a ZK fingerprint engine to the scanner device interface. StartScan resets the enrolment
 * count, sets the mode in scannerState and begins capture. engine_OnCapture turns each capture
 * result into a state change and then raises Scanned. Enrollment mode counts successful captures
 * until total_enroll is reached, while Verification and any other mode stop after one capture.
 * Dispose ends the engine once, and the finalizer calls it too.
 */
using System;
using IxriTec.Core;
using ZKFPEngXControl;
using System.Diagnostics;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK
{
    internal partial class ZK_ScanDevice : IScannerDevice
    {
        //Finger print device state
        private ScannerState scannerState;

        //ZK engine
        private ZKFPEngX engine;

        //Disposed flag
        private bool disposed;

        //Number of fingerprints enrolled in a single user
        private int enroll_number;
        /// <summary>
        /// Captures needed to finish an enrolment, read once from engine.EnrollCount in the
        /// constructor.
        /// </summary>
        private int total_enroll;

        //System
        private TraceSource tracer = new TraceSource("IxriTecAldario_FENMETRO_VTImplZK");

        public ZK_ScanDevice()
        {
            this.engine = CreateEngine();
            enroll_number = 0;
            total_enroll = engine.EnrollCount;
            scannerState = new ScannerState();
            // A new device starts in Verification mode, where one good capture finishes the
            // scan.
            scannerState.Start(ScanMode.Verification);
        }

        ~ZK_ScanDevice()
        {
            Dispose();
        }

        private void engine_OnCapture(bool ActionResult, object ATemplate)
        {
            //ATemplate - Fingerprint Template

            //Update models
            if (scannerState.Mode == ScanMode.Enrollment)
            {
                if (ActionResult)
                {
                    enroll_number++;
                    // With total_enroll 3, the first two successes call ContinueEnroll
                    // (enroll_number 1, then 2), and the third reaches 3 and stops with that
                    // capture's template. A failure at any step stops with an error.
                    if (enroll_number < total_enroll)
                        scannerState.ContinueEnroll();
                    else
                        scannerState.StopWithSuccess(ATemplate as byte[]);
                }
                else
                    scannerState.StopWithError();
            }
            else if (scannerState.Mode == ScanMode.Verification)
            {
                // The template is passed on only if it is a byte array; any other type becomes
                // null.
                if (ActionResult)
                    scannerState.StopWithSuccess(ATemplate as byte[]);
                else
                    scannerState.StopWithError();

            }
            else
            {
                // Any mode other than Enrollment and Verification reports success with a null
                // user.
                if (ActionResult)
                    scannerState.StopWithSuccessUser(null);
                else
                    scannerState.StopWithError();
            }

            // Logged on every capture, whatever the mode or result.
            tracer.TraceEvent(TraceEventType.Critical, 0, "ZK IDENTIFY");

            // Scanned carries a null user id, so the outcome is read through GetLastResult,
            // GetLastTemplate and GetLastUser.
            NotifyScanned(null);
        }

        public ZKFPEngX ZK_Engine
        {
            get { return engine; }}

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
            // The mode is set before capture begins so engine_OnCapture sees the new mode, and an
            // enrolment counts its captures from zero.
            enroll_number = 0;
            scannerState.Start(mode);
            engine.BeginCapture();
        }

        public void CancelScan()
        {
            enroll_number = 0;
            scannerState.Stop();
            engine.CancelCapture();
        }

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
            // Overwrites the user that GetLastUser returns; the call returns true in every case.
            scannerState.User = _userId;
            return true;
        }

        public event ScanEventHandler Scanned;

        private void NotifyScanned(string userId)
        {
            if (Scanned != null)
                Scanned(this, userId);
        }

        //SelectionEvents - WorkCodes event
        public event SelectionEventsEventHandler SelectionEvents;

        protected void NotifySelectionEvents(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success)
        {
            if (SelectionEvents != null)
                SelectionEvents(this, idUser, workCode, time, success);
        }

        public bool IsAlive()
        {
            return engine.Active;
        }

        public void Dispose()
        {
            if (disposed)
                return;

            // The flag is set before EndEngine, so later calls, including the finalizer's, return
            // early even if EndEngine throws.
            disposed = true;

            if (engine != null)
                engine.EndEngine();

            GC.SuppressFinalize(this);
        }

    }
}
