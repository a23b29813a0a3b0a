/*
 * Device-side storage contract covering users with fingerprints, schedules assigned to users by
 * schedule ID, and capacity and count queries. CreateUsers takes parallel arrays, like
 * Generic.CreateUsers, which does the same through one CreateUser call per user.
 */
namespace IxriTec.Core
{
    public interface IStoreDevice : IDevice
    {
        User GetUser(string _id);
        User[] GetUsers();
        void CreateUser(User _user, Fingerprints[] _fingers);
        void CreateUsers(User[] _user, Fingerprints[][] _fingers);
        bool DeleteUser(string _id);
        bool DeleteAllUsers();       

        Schedule[] GetSchedules();
        void CreateSchedule(Schedule _schedule);
        void DeleteSchedule(long _id);
        void DeleteAllSchedules();
        void SetUserSchedule(string _idUser, long _idSchedule);
        long GetUserSchedule(string _idUser);

        Fingerprints[] GetUserFingerprints(string _idUser);

        int GetUsersCapacity();
        int GetTemplatesCapacity();
        int GetUsersCount();
        int GetTemplatesCount();
    }
}
