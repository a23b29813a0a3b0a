/*
 * Data-contract schedule: a named, numbered set of SchedulingDay entries, each holding time
 * segments, read and written by day through the indexer.
 */
using System.Runtime.Serialization;

namespace IxriTec.Core
{
    [DataContract] 
    public struct Schedule
    {
        /// <summary>
        /// The values 0 to 8 are used directly as indices into Days. Days therefore needs at least
        /// nine entries for every DAYS value to work.
        /// </summary>
        public enum DAYS
        {
            SUNDAY,
            MONDAY,
            TUESDAY,
            WEDNESDAY,
            THURSDAY,
            FRIDAY,
            SATURDAY,
            HOLIDAY_1,
            HOLYDAY_2
        }

        private int id;
        private SchedulingDay[] days;
        private string name;

        [DataMember]
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [DataMember]
        public SchedulingDay[] Days
        {
            get { return this.days; }
            set { this.days = value; }
        }

        [DataMember]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Schedule is a struct but Days is an array, so copies share the array, and a set through
        /// this indexer is seen by each copy. A null Days array throws.
        /// </summary>
        public SchedulingDay this[DAYS _day]
        {
            get { return this.days[((int)_day)]; }
            set { days[((int)_day)] = value; }
        }
        
    }
    
    [DataContract]
    public struct SchedulingDay
    {
        private int day;
        private TimeSegment[] times;

        [DataMember]
        public int Day
        {
            get { return this.day; }
            set { this.day = value; }
        }

        [DataMember]
        public TimeSegment[] Times
        {
            get { return this.times; }
            set { this.times = value; }
        }
    }

}
