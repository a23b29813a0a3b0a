/*
 * Card reader contract: a direct ReadCard, plus a scan cycle that is started, polled, cancelled
 * and then read.
 */
namespace IxriTec.Core
{
    public interface ICardReaderDevice : IDevice
    {
        uint ReadCard();
        void CardScan();
        int GetCardScanState();
        void CancelCardScan();
        string ReadLastCardScanNumber();
    }
}
