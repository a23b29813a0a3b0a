/*
 * Data-contract pair of short start and end times, used inside SchedulingDay. Nothing here
 * requires EndTime to follow StartTime.
 */
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    [DataContract]
    public struct TimeSegment
    {
        private short startTime;
        private short endTime;

        [DataMember]
        public short StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        [DataMember]
        public short EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }
    }
}
