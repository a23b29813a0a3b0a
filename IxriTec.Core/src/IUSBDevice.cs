namespace IxriTec.Core
{
    /// <summary>
    /// A USB scanner that can tell whether it is connected.
    /// </summary>
    public interface IUSBDevice : IScannerDevice, IAvailableDevice
    {
    }
}
