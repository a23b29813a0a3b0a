/*
 * Groups a change kind, user id, finger number and format string into one value.
 */
namespace IxriTec.Aldario.FENMETRO
{
    public struct VT_DBChangeInfo
    {
        public string ChangeType;

        public string UserID;
        public int Finger;
        public string Format;

        public VT_DBChangeInfo(string changeType, string userID, int finger, string format)
        {
            ChangeType = changeType;
            UserID = userID;
            Finger = finger;
            Format = format;
        }
    }
}
