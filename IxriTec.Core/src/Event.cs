/*
 * Data-contract types for display events. An Event holds an enabled flag, a message and a relay
 * flag, and EventRecord pairs an Event with the integer key used by IDisplayDevice.SetEvents and
 * GetEvents.
 */
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    [DataContract]
    public class Event
    {
        #region Attributes

        [DataMember]
        public bool enabled;
        [DataMember]
        public string message;
        [DataMember]
        public bool relay;

        #endregion
    }

    [DataContract]
    public class EventRecord
    {
        [DataMember]
        public int Key;
        [DataMember]
        public Event Event;

        public EventRecord(int key, Event evt)
        {
            this.Key = key;
            this.Event = evt;
        }
    }
}
