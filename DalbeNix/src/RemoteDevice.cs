#region Namespaces

using System;
using System.Runtime.Serialization;

#endregion

namespace DalbeNix
{
    /// <summary>
    /// Serialized by WCF. Only ID is exposed to remote clients.
    /// </summary>
    [DataContract]
    public class RemoteDevice
    {
        private String idField;

        [DataMember]
        public String ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }
}
