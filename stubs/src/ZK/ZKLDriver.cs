// Stand-in for the driver of a networked ZK terminal (IxriTec.Aldario.ZK.FAC.ZKLDriver), used by
// 012's zkl driver.
using Stubs.Devices;

namespace IxriTec.Aldario.ZK.FAC
{
    public class ZKLDriver : TouchTerminal
    {
        public ZKLDriver() : base(3) { }
    }
}
