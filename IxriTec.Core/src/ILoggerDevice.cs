/*
 * Device with a settable clock and a log of LogItem entries that can be read, appended to and
 * cleared.
 */
using System;

namespace IxriTec.Core
{
    public interface ILoggerDevice : IDevice
    {
        DateTime Time { get; set; }
        LogItem[] GetLog();
        void RecordLog(LogItem item);
        void ClearLog();
    }
}
