/*
 * Holds one log entry as a plain value type for DataContractSerializer. Each field is reached only
 * through its property, and only the five properties carry DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    /// <summary>
    /// One log entry. Wire names follow the property names, not the fields, so renaming a
    /// property changes the format.
    /// </summary>
    [DataContract]
    public struct LogItem
    {
        /// <summary>
        /// As a struct, a default LogItem has a null user id, zero numbers, DateTime.MinValue and
        /// access false.
        /// </summary>
        private string idUser;
        private int log;
        private DateTime time;
        private int workCode;
        private bool access;

        /// <summary>
        /// The serializer reads through the getter and fills the value through the setter, so each
        /// property needs both.
        /// </summary>
        [DataMember]
        public string IDUser
        {
            get { return this.idUser; }
            set { this.idUser = value; }
        }

        [DataMember]
        public int Log
        {
            get { return this.log; }
            set { this.log = value; }
        }

        [DataMember]
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        [DataMember]
        public int WorkCode
        {
            get { return this.workCode; }
            set { this.workCode = value; }
        }

        [DataMember]
        public bool Access
        {
            get { return this.access; }
            set { this.access = value; }
        }
    }
}
