// Stand-in for the fingerprint sensor of a reader or terminal: scans on the touch folder.
using System;
using System.Text;
using System.Threading;
using IxriTec.Core;

namespace Stubs.Devices
{
    /// <summary>
    /// While a scan runs, each finger touch is one capture whose template is the finger's text.
    /// A verification (or identification) scan ends with the first capture; an enrolment scan
    /// ends after enrolTouches captures of one finger, each earlier one stepping the enrolment.
    /// Scanned is raised after every capture, with no user: matching is the store's.
    /// </summary>
    public abstract class TouchScanner : IScannerDevice, IAvailableDevice, IDisposable
    {
        protected ScannerState state = new ScannerState();
        readonly int enrolTouches;
        object access = new object();
        Timer timer;
        string enrolFinger;
        int enrolCount;

        protected TouchScanner(int enrolTouches)
        {
            this.enrolTouches = enrolTouches;
        }

        protected static void CheckConnected()
        {
            if (!Touches.Connected)
                throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
        }

        public bool IsRunning() { return state.IsRunning; }
        public ScanMode GetMode() { return state.Mode; }
        public ScanResult GetLastResult() { return state.Result; }
        public string GetLastTemplate() { return state.Template; }
        public string GetLastUser() { return state.User; }

        public bool SetLastUser(string _idUser)
        {
            state.User = _idUser;
            return true;
        }

        public void StartScan(ScanMode mode)
        {
            lock (access)
            {
                state.Start(mode);
                enrolFinger = null;
                enrolCount = 0;
                if (timer == null)
                    timer = new Timer(Poll, null, 100, 100);
            }
        }

        public void CancelScan()
        {
            lock (access)
            {
                state.Stop();
                StopTimer();
            }
        }

        void StopTimer()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }

        void Poll(object unused)
        {
            lock (access)
            {
                if (!state.IsRunning) return;
                string finger = Touches.Take("finger");
                if (finger == null) return;
                byte[] template = Encoding.UTF8.GetBytes(finger);
                if (state.Mode == ScanMode.Enrollment)
                {
                    if (finger != enrolFinger)
                    {
                        enrolFinger = finger;
                        enrolCount = 0;
                    }
                    if (++enrolCount < enrolTouches)
                        state.ContinueEnroll();
                    else
                        state.StopWithSuccess(template);
                }
                else
                    state.StopWithSuccess(template);
                if (!state.IsRunning)
                    StopTimer();
            }
            if (Scanned != null)
                Scanned(this, null);
        }

        public event ScanEventHandler Scanned;
        public event SelectionEventsEventHandler SelectionEvents;

        public virtual bool IsAlive() { return Touches.Connected; }

        public void Dispose() { CancelScan(); }
    }

    /// <summary>
    /// A networked terminal with its sensor: it answers at any address while the touch folder
    /// exists, and identification on the device is a verification scan.
    /// </summary>
    public abstract class TouchTerminal : TouchScanner, INetDevice, IMatcherOnDevice, INotifierDevice
    {
        bool connected;

        protected TouchTerminal(int enrolTouches) : base(enrolTouches) { }

        public void Connect(string _ip)
        {
            CheckConnected();
            connected = true;
        }

        public void Connect(string _ip, long _port) { Connect(_ip); }

        public void Disconnect()
        {
            CancelScan();
            connected = false;
        }

        public void SwitchOff() { Disconnect(); }
        public void Restart() { }
        public void Escape() { }
        public string GetFirmwareVersion() { return "stand-in"; }
        public void SetIP(string _ip) { }

        public override bool IsAlive() { return connected && base.IsAlive(); }

        public void StartIdentify() { StartScan(ScanMode.Verification); }
        public void StopIdentify() { CancelScan(); }

        public event LogEventHandler LogCreated;
    }
}
