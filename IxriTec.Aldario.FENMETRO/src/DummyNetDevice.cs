using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// Dummy network device that does nothing.
    /// </summary>
    public class DummyNetDevice : INetDevice
    {
        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <param name="_ip">IP address</param>
        public void Connect(string _ip) { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <param name="_ip">IP</param>
        /// <param name="_port">Port number</param>
        public void Connect(string _ip, long _port) { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public void Disconnect() { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public void SwitchOff() { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public void Restart() { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public void Escape() { }

        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <returns>Always null</returns>
        public string GetFirmwareVersion() { return null; }

        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <param name="_ip">IP address</param>
        public void SetIP(string _ip) { }

        /// <summary>
        /// Always false
        /// </summary>
        /// <returns>False</returns>
        public bool IsAlive() { return false; }
    }
}
