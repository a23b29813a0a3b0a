// Stand-in for the Suprema SDK's discovery of terminals on the network (driver "suprema").
using IxriTec.Core;

namespace Stubs.Devices
{
    /// <summary>
    /// The stand-in terminals are on this machine, present while the touch folder exists.
    /// </summary>
    [DriverName(ConnectionStringHandler.PARAM_VALUE_DRIVER_SUPREMA)]
    public class SupremaUtility : IUtilityDevice
    {
        public string[] DetectDevicesIPs()
        {
            return Touches.Connected ? new[] { System.Net.IPAddress.Loopback.ToString() } : new string[0];
        }
    }
}
