/*
 * Data-contract record of what a terminal shows for a user: department, message, duration and
 * image. Each record is keyed by terminal id and user id.
 */
using System.Runtime.Serialization;

namespace IxriTec.Aldario.FENMETRO
{
    [DataContract]
    public class VTUser
    {
        private const int DefaultDuration = 10;

        [DataMember]
        public int VTerID;

        [DataMember]
        public string UserID;

        [DataMember]
        public string Departament;

        [DataMember]
        public string Message;

        [DataMember]
        public int Duration;

        [DataMember]
        public byte[] UserImage;

        public VTUser(int vt_id, string user_id, string departament, string message, int duration, byte[] user_image)
        {
            VTerID = vt_id;
            UserID = user_id;
            Departament = departament;
            Message = message;
            Duration = duration;
            UserImage = user_image;
        }

        /// <summary>
        /// Short form leaves department, message and image null and sets Duration to
        /// DefaultDuration, 10.
        /// </summary>
        public VTUser(int vt_id, string user_id) { VTerID = vt_id; UserID = user_id; Duration = DefaultDuration; }
    }
}
