using System;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// A virtual terminal: every device contract that VirtualTerminal and its implementations
    /// serve.
    /// </summary>
    public interface IVT : IScannerDevice, IStoreDevice, IMatcherUsingDevice, IMatcherOnDevice,
        IDisplayDevice, ILoggerDevice, IAvailableDevice, IDisposable
    {
    }
}
