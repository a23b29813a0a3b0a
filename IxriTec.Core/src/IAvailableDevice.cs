/*
 * Device that can report whether it is reachable. DeviceFactory drops non-network devices whose
 * IsAlive returns false.
 */
namespace IxriTec.Core
{
    public interface IAvailableDevice : IDevice
    {
        bool IsAlive();
    }
}
