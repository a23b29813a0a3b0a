/*
 * Parses a semicolon-separated list of name=value pairs into a sorted dictionary. Both sides are
 * trimmed and lowercased, so lookups and the driver constants below work in lowercase.
 * DeviceFactory reads the driver, ip and port entries through the indexer to choose and connect a
 * device. The string is parsed once, in the constructor, and the handler cannot be changed
 * afterwards.
 */
using System.Collections.Generic;

namespace IxriTec.Core
{
    public class ConnectionStringHandler
    {
        public const string PARAM_NAME_DRIVER = "driver";
        public const string PARAM_NAME_IP = "ip";
        public const string PARAM_NAME_PORT = "port";

        #region Available Drivers

        /// <summary>
        /// Parsed values are lowercased, so these constants are lowercase too. DeviceFactory finds
        /// a driver only when its DriverNameAttribute name is also lowercase, because that lookup
        /// is case-sensitive.
        /// </summary>
        public const string PARAM_VALUE_DRIVER_SUPREMA = "suprema";
        public const string PARAM_VALUE_DRIVER_BIOSTATION = "biostation";
        public const string PARAM_VALUE_DRIVER_BIOENTRYPLUS = "bioentryplus";
        public const string PARAM_VALUE_DRIVER_BIOLITE = "biolitenet";
        public const string PARAM_VALUE_DRIVER_XPASS = "xpass";

        public const string PARAM_VALUE_DRIVER_UFE30 = "ufe3.0";
        public const string PARAM_VALUE_DRIVER_ZK = "zk";
        public const string PARAM_VALUE_DRIVER_ZK_LEGACY = "zkl";
        public const string PARAM_VALUE_DRIVER_ZK_DESK = "zkd";
        public const string PARAM_VALUE_DRIVER_ZK_USB = "zk.usb";

        public const string PARAM_VALUE_DRIVER_VT = "vtlite";
        public const string PARAM_VALUE_DRIVER_VT_PROXY = "vtproxy";

        public const string PARAM_VALUE_DRIVER_DP = "dp";

        public const string PARAM_VALUE_DRIVER_VERIFINGER = "futronicfs84vf";
        public const string PARAM_VALUE_DRIVER_VERILOOK = "verilook";

        #endregion 

        private SortedDictionary<string, string> parameters = new SortedDictionary<string,string>();

        public ConnectionStringHandler(string _connectionString)
        {
            GetParameters(_connectionString);
        }

        private void GetParameters(string _connectionString)
        {
            string[] items = _connectionString.Split(';');

            foreach(string s in items)
            {
                // Segments without '=' are skipped, so empty segments from a trailing ';' do no
                // harm. Only the text between the first and second '=' becomes the value, so
                // "key=a=b" stores "a". A key that appears twice makes Add throw, and the
                // constructor fails.
                if (s.Contains("="))
                {
                    string[] param = s.Split('=');
                    parameters.Add(param[0].Trim().ToLower(),param[1].Trim().ToLower());
                }
            }
        }

        /// <summary>
        /// Returns null for a missing key instead of throwing. The key is not lowercased here, so
        /// callers must pass it in lowercase, as the PARAM_NAME constants are.
        /// </summary>
        public string this[string _key]
        {
            get
            {
                try
                {
                    return parameters[_key];
                }
                catch (KeyNotFoundException)
                {
                    return null;
                }
            }
        }

        public bool ContainsKey(string _key)
        {
            return parameters.ContainsKey(_key);
        }

        /// <summary>
        /// Rebuilds the pairs in sorted key order, each followed by ';'. For example, " Driver=ZK;
        /// Port=80" becomes "driver=zk;port=80;".
        /// </summary>
        public override string ToString()
        {
            string s = "";

            foreach (string k in parameters.Keys)
            {
                s += k + "=" + parameters[k] + ";";
            }
            return s;
        }

    }
}
