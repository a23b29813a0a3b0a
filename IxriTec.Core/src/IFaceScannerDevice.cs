/*
 * Face scanner contract: the scanner interface plus CanGetImages and GetLastImage.
 */
namespace IxriTec.Core
{
    public interface IFaceScannerDevice : IScannerDevice, IDevice
    {
        bool CanGetImages();
        byte[] GetLastImage();
    }
}
