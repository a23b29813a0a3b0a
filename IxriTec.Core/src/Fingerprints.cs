/*
 * Data-contract value holding a set of fingerprint templates as strings, with a count and an
 * integer finger field. IStoreDevice passes it to CreateUser and returns it from
 * GetUserFingerprints.
 */
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    [DataContract]
    public struct Fingerprints
    {
        /// <summary>
        /// Count is stored separately from Templates, and nothing here keeps it equal to
        /// Templates.Length.
        /// </summary>
        private int count;
        private string[] templates;
        private int finger;

        [DataMember]
        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }

        [DataMember]
        public string[] Templates
        {
            get { return this.templates; }
            set { this.templates = value; }
        }

        [DataMember]
        public int Finger
        {
            get { return this.finger; }
            set { this.finger = value; }
        }       
    }
}
