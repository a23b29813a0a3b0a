/*
 * Data-contract value describing a device user: ID, name, password, card, external ID, security
 * level and enabled flag. IStoreDevice passes it whole, and Generic.DeleteAllUsers deletes users
 * by ID.
 */
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    [DataContract]
    public struct User
    {
        /// <summary>
        /// Numbered 0 and 1. A default User has USER level, is disabled, and has every string set
        /// to null.
        /// </summary>
        public enum SecurityLevels
        {
            USER = 0,
            ADMINISTRATOR = 1
        }

        /// <summary>
        /// Because User is a struct, a User passed to or returned from a method is a copy, so
        /// changing it does not change the caller's value.
        /// </summary>
        private string id;
        private string name;
        private string password;
        private SecurityLevels securityLevel;
        private bool enabled;
        private string card;
        private string externalID;

        [DataMember]
        public string ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [DataMember]
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        [DataMember]
        public SecurityLevels SecurityLevel
        {
            get { return this.securityLevel; }
            set { this.securityLevel = value; }
        }

        [DataMember]
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        [DataMember]
        public string Card
        {
            get { return this.card; }
            set { this.card = value; }
        }

        [DataMember]
        public string ExternalID
        {
            get { return this.externalID; }
            set { this.externalID = value; }
        }
    }
}
