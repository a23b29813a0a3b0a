using System;
using System.Runtime.Serialization;

namespace quariVan.VTMonitoring
{
    /// <summary>
    /// The identified user as the monitor receives it.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember] public int Id;
        [DataMember] public string Code;
        [DataMember] public string Name;
        [DataMember] public byte[] Photo;
    }

    /// <summary>
    /// One identification: when, how, its result, the incidence (work code) and the user's message.
    /// </summary>
    [DataContract]
    public class Log
    {
        public enum EventType { IDENTIFY_SUCCESS, IDENTIFY_FAIL }

        public enum IdentificationType { Fingerprint }

        [DataMember] public DateTime DateTime;
        [DataMember] public EventType Event;
        [DataMember] public IdentificationType Identification;
        [DataMember] public int Workcode;
        [DataMember] public string Message;
    }

    /// <summary>
    /// What the tray terminal sends to ws://127.0.0.1:4649/Monitoring for each identification.
    /// </summary>
    [DataContract]
    public class LogInfo
    {
        [DataMember] public User User;
        [DataMember] public Log Log;
    }
}
