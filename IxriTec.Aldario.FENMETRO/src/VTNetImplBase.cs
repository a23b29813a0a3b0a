/*
 * Adds network control to the terminal base by forwarding every INetDevice call to a netDevice
 * that subclasses supply.
 */
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public abstract class VTNetImplBase: VTImplBase, INetDevice
    {
        protected INetDevice netDevice;

        #region Dispose
        /// <summary>
        /// Releases netDevice first, then the base devices; after that base.Dispose sets the flag,
        /// so a second call returns at the IsDisposed check.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            DisposeObject(ref netDevice);

            base.Dispose();
        }
        #endregion

        #region INetDevice Members
        /// <summary>
        /// Each call dereferences netDevice, so it must be assigned before use.
        /// </summary>
        public virtual void Connect(string _ip) { netDevice.Connect(_ip); }
        public virtual void Connect(string _ip, long _port) { netDevice.Connect(_ip, _port); }
        public virtual void Disconnect() { netDevice.Disconnect(); }
        public virtual void SwitchOff() { netDevice.SwitchOff(); }
        public virtual void Restart() { netDevice.Restart(); }
        public virtual void Escape() { netDevice.Escape(); }
        public virtual string GetFirmwareVersion() { return netDevice.GetFirmwareVersion(); }
        public virtual void SetIP(string _ip) { netDevice.SetIP(_ip); }
        #endregion
    }
}
