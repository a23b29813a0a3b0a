using IxriTec.Core;
using ZKFPEngXControl;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK
{
    internal partial class ZK_ScanDevice : IAvailableDevice, System.IDisposable
    {
        /// <summary>
        /// An engine started on the attached reader, whose captures come to engine_OnCapture.
        /// Without a reader it fails, as the other drivers do.
        /// </summary>
        private ZKFPEngX CreateEngine()
        {
            ZKFPEngX newEngine = new ZKFPEngX();
            newEngine.OnCapture += engine_OnCapture;
            if (!newEngine.Start())
                throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
            return newEngine;
        }
    }
}
