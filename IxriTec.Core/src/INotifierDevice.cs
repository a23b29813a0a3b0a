/*
 * Contract for a device that raises LogCreated with a LogItem. Unlike the others, it does not
 * extend IDevice.
 */
namespace IxriTec.Core
{
    public interface INotifierDevice
    {
        event LogEventHandler LogCreated;
    }

    public delegate void LogEventHandler(LogItem item);
}
