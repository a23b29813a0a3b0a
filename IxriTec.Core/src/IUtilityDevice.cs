/*
 * Utility contract that returns a string array of IP addresses of detected devices.
 */
namespace IxriTec.Core
{
    public interface IUtilityDevice : IDevice
    {
        string[] DetectDevicesIPs();
    }
}
