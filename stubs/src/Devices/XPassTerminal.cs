// Stand-in for a networked card reader terminal with a door relay (driver "xpass"): cards are the
// *.card touches of the touch folder.
using System;
using System.Diagnostics;
using System.Threading;
using IxriTec.Core;

namespace Stubs.Devices
{
    /// <summary>
    /// The terminal answers while the touch folder exists. A card scan takes the next card touch;
    /// its states are the scan state codes: ScanningForVerification while waiting, Scan4VerSuccess
    /// once a card is read, Idle otherwise.
    /// </summary>
    [DriverName(ConnectionStringHandler.PARAM_VALUE_DRIVER_XPASS)]
    public class XPassTerminal : INetDevice, ICardReaderDevice, IRelayDevice
    {
        const int ReadCardTimeout = 10000;

        TraceSource tracer = new TraceSource("Stubs");
        object access = new object();
        Timer scan;
        int scanState = (int)OldScanState.Idle;
        string lastCard;

        public void Connect(string _ip)
        {
            if (!Touches.Connected)
                throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
        }

        public void Connect(string _ip, long _port) { Connect(_ip); }
        public void Disconnect() { CancelCardScan(); }
        public void SwitchOff() { Disconnect(); }
        public void Restart() { }
        public void Escape() { }
        public string GetFirmwareVersion() { return "stand-in"; }
        public void SetIP(string _ip) { }
        public bool IsAlive() { return Touches.Connected; }

        public uint ReadCard()
        {
            for (int waited = 0; waited < ReadCardTimeout; waited += 100)
            {
                string card = Touches.Take("card");
                if (card != null) return uint.Parse(card);
                Thread.Sleep(100);
            }
            throw new IxriTecException(ErrorMessage.ERR_CANNOT_OPERATE);
        }

        public void CardScan()
        {
            lock (access)
            {
                CancelCardScan();
                scanState = (int)OldScanState.ScanningForVerification;
                scan = new Timer(Poll, null, 100, 100);
            }
        }

        void Poll(object state)
        {
            lock (access)
            {
                if (scanState != (int)OldScanState.ScanningForVerification) return;
                string card = Touches.Take("card");
                if (card == null) return;
                lastCard = card;
                scanState = (int)OldScanState.Scan4VerSuccess;
                scan.Dispose();
            }
        }

        public int GetCardScanState() { return scanState; }

        public void CancelCardScan()
        {
            lock (access)
            {
                if (scan != null) scan.Dispose();
                scan = null;
                scanState = (int)OldScanState.Idle;
            }
        }

        public string ReadLastCardScanNumber() { return lastCard; }

        public void OpenRelay(int _delay)
        {
            if (!Touches.Connected)
                throw new IxriTecException(ErrorMessage.ERR_CANNOT_OPERATE);
            tracer.TraceInformation("XPassTerminal: relay opened for {0}", _delay);
        }
    }
}
