namespace IxriTec.Core
{
    /// <summary>
    /// Marker for every device contract. Callers check for IDisposable themselves.
    /// </summary>
    public interface IDevice
    {
    }
}
