/*
 * Network device contract. DeviceFactory calls Connect(ip), or Connect(ip, port), on it right
 * after creating it.
 */
namespace IxriTec.Core
{
    public interface INetDevice : IAvailableDevice, IDevice
    {
        void Connect(string _ip);
        void Connect(string _ip, long _port);
        void Disconnect();
        void SwitchOff();
        void Restart();
        void Escape();
        string GetFirmwareVersion();
        void SetIP(string _ip);
    }
}
