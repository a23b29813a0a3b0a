// Stand-ins for the Suprema drivers of 011: the UFE30 USB reader and the BioStation and
// BioEntry Plus terminals, on the touch folder.
using IxriTec.Core;
using Stubs.Devices;

namespace IxriTec.Aldario.Suprema.USBScanner
{
    /// <summary>The USB reader: it must be connected when it is created.</summary>
    public class Suprema : TouchScanner
    {
        public Suprema() : base(2)
        {
            CheckConnected();
        }
    }
}

namespace IxriTec.Aldario.Suprema.FAC
{
    public class BioStationDriver : TouchTerminal
    {
        public BioStationDriver() : base(2) { }
    }

    public class BioEntryPlusDriver : TouchTerminal
    {
        public BioEntryPlusDriver() : base(2) { }
    }
}
