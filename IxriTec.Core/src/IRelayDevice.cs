/*
 * Device contract with a relay that is opened with an integer delay.
 */
namespace IxriTec.Core
{
    public interface IRelayDevice : IDevice
    {
        void OpenRelay(int _delay);
    }
}
