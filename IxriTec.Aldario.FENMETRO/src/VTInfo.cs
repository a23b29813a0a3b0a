/*
 * Holds one terminal's settings: id, background image, driver, and network address and port.
 */
namespace IxriTec.Aldario.FENMETRO
{
    public class VTInfo
    {
        public int id;
        public byte[] bgImage;
        public string driver;

        public string ip;       //Net configuration
        public int port;        //Net configuration

        public VTInfo() { }

        /// <summary>
        /// Copies each field; bgImage is the same array reference, not a clone.
        /// </summary>
        public VTInfo(VTInfo copy)
        {
            id = copy.id;
            bgImage = copy.bgImage;
            driver = copy.driver;
            ip = copy.ip;
            port = copy.port;
        }
    }
}
