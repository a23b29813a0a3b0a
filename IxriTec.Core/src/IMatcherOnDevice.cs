/*
 * Matcher whose identification the caller starts and stops on the device.
 */
namespace IxriTec.Core
{
    public interface IMatcherOnDevice : IDevice
    {
        void StartIdentify();
        void StopIdentify();
    }
}
