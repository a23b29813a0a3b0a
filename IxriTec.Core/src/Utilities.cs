using System;
using System.Text;
using System.Net.NetworkInformation;

namespace IxriTec.Core
{
    public class Utilities
    {
        /// <summary>
        /// Returns true only for an ICMP Success reply within _timeout milliseconds. Any exception,
        /// such as from a bad host or null input, also gives false.
        /// </summary>
        public static bool DoPing(String _ip, int _timeout)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    PingOptions options = new PingOptions();

                    // Use the default Ttl value which is 128,
                    // but change the fragmentation behavior.
                    options.DontFragment = true;

                    // Create a buffer of 32 bytes of data to be transmitted.
                    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);

                    // Sends the 32-byte buffer with DontFragment set.
                    PingReply reply = pingSender.Send(_ip, _timeout, buffer, options);

                    return reply.Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
