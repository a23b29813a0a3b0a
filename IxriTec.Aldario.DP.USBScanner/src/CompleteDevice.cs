/*
 * Puts a fingerprint reader and an in-memory matcher behind one object: scanning and result calls
 * go to a ScannerDevice, and matching calls go to a DP_MatcherOnMemory. The constructor builds the
 * scanner first, so a failed reader check stops construction before the matcher exists. A caller
 * starts a scan, waits for Scanned, then reads the GetLast values, which come from the scanner's
 * stored state.
 */
using System;
using IxriTec.Core;

namespace IxriTec.Aldario.DP.USBScanner
{
    [DriverName("dp")]
    public class CompleteDevice : IUSBDevice, IMatcherOnMemory
    {
        //
        // LOCAL MEMBERS & MANAGEMENT
        //

        private ScannerDevice scanner;
        private DP_MatcherOnMemory matcher;

        public CompleteDevice()
        {
            // Construction throws IxriTecException when no reader is attached, so this class
            // cannot be created without a connected device.
            scanner = new ScannerDevice();
            // The handler is attached before any StartScan, so no finished capture is missed; it
            // raises Scanned again with this object as the sender in place of the inner scanner.
            scanner.Scanned += NotifyScanned;

            matcher = new DP_MatcherOnMemory();
        }

        //
        // SCANNING PUBLIC INTERFACE
        //

        /*
         * I) Scanning Management
         */
        public bool IsRunning()
        {
            return scanner.IsRunning();
        }

        public ScanMode GetMode()
        {
            return scanner.GetMode();
        }

        public void StartScan(ScanMode mode)
        {
            scanner.StartScan(mode);
        }

        public void CancelScan()
        {
            scanner.CancelScan();
        }

        /*
         * I.5) Event methods
         */
        public event ScanEventHandler Scanned;
        /// <summary>
        /// The scanner argument is dropped; ScannerDevice always passes "-1" as the user id, so
        /// listeners should read GetLastUser for the user.
        /// </summary>
        void NotifyScanned(IScannerDevice scanner, string userId)
        {
            // With no subscribers the event is skipped and nothing is raised.
            if (this.Scanned != null)
               this.Scanned(this,userId);
        }

        public event SelectionEventsEventHandler SelectionEvents;

        protected void NotifySelectionEvents(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success)
        {
            if (SelectionEvents != null)
                SelectionEvents(this, idUser, workCode, time, success);
        }

        /*
         * II) Getting scanning results.
         */
        public ScanResult GetLastResult()
        {
            return scanner.GetLastResult();
        }

        public string GetLastTemplate()
        {
            return scanner.GetLastTemplate();
        }

        public string GetLastUser()
        {
            return scanner.GetLastUser();
        }

        /// <summary>
        /// ScannerDevice stores any id here, null included, and always returns true.
        /// </summary>
        public bool SetLastUser(string _userId)
        {
            return scanner.SetLastUser(_userId);
        }

        //
        // MATCHING PUBLIC INTERFACE
        //
        
        public bool Verify(string template1, string template2)
        {
            return matcher.Verify(template1, template2);
        }

        /// <summary>
        /// Returns the index of the first stored template that matches, or -1.
        /// </summary>
        public int Identify(string templateToIdentify, string[] templateDB)
        {
            return matcher.Identify(templateToIdentify, templateDB);
        }

        //
        // MANAGEMENT PUBLIC INTERFACE
        //
        public bool IsAlive()
        {
            return scanner.IsAlive();
        }
    }
}
