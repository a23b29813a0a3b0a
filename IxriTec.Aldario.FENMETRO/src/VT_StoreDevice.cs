/*
 * Store device on SQLite in which users, fingerprints, templates and schedules each go through
 * their own controller. Fingerprints are written under the one format fixed at construction. Reads
 * filter by that format's name string. VT_StoreDeviceMatcher builds one with the DP format.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class VT_StoreDevice:IStoreDevice
    {
        UserCtrl userCtrl;
        FingerprintCtrl fpCtrl;
        TemplateCtrl templateCtrl;
        private ScheduleCtrl scheduleCtrl;
        /// <summary>
        /// Initialized to SupremaUFS, but the only constructor overwrites it with its argument.
        /// </summary>
        public readonly FingerprintFormat fpFormat = FingerprintFormat.SupremaUFS;

        public VT_StoreDevice(SQLiteConnection conn, FingerprintFormat fpFormat)
        {
            userCtrl = new UserCtrl(conn);
            fpCtrl = new FingerprintCtrl(conn);
            templateCtrl = new TemplateCtrl(conn);
            scheduleCtrl = new ScheduleCtrl(conn);
            this.fpFormat = fpFormat;
        }

        public User GetUser(string _id) 
        {
            return userCtrl.Get(_id);
        }


        public User[] GetUsers()
        {
            return userCtrl.GetAll();
        }

        /// <summary>
        /// Fingerprints are written only when userCtrl.Create returns true. A null _fingers throws
        /// after the user row was already created.
        /// </summary>
        public void CreateUser(User _user, Fingerprints[] _fingers) 
        {
            if (userCtrl.Create(_user))
            {
                foreach (Fingerprints fp in _fingers)
                    fpCtrl.Create(_user.ID, fpFormat, fp);
            }
        }

        /// <summary>
        /// Pairs users and fingerprint arrays by index; a shorter _fingers throws
        /// IndexOutOfRangeException partway, after earlier users were already created.
        /// </summary>
        public void CreateUsers(User[] _user, Fingerprints[][] _fingers)
        {
            for (int i = 0; i < _user.Length; i++)
                this.CreateUser(_user[i], _fingers[i]);
        }

        public bool DeleteUser(string _id) 
        {
            return userCtrl.Delete(_id); 
        }

        public bool DeleteAllUsers() 
        {
            // True only when at least one row was removed, so an empty store yields false.
            return userCtrl.DeleteAll()>0; 
        }

        public Schedule[] GetSchedules()
        {
           return scheduleCtrl.GetAll();
        }

        public void CreateSchedule(Schedule _schedule)
        {
            scheduleCtrl.Create(_schedule);
        }

        public void DeleteSchedule(long _id)
        {
            // Narrows the id to int; in the default unchecked context large values wrap, e.g.
            // 4294967297 becomes 1.
            scheduleCtrl.Delete((int)_id);
        }

        public void DeleteAllSchedules()
        {
            scheduleCtrl.DeleteAll();
        }

        public void SetUserSchedule(string _idUser, long _idSchedule)
        {
            userCtrl.SetUserSchedule(_idUser, _idSchedule);
        }

        public long GetUserSchedule(string _idUser)
        {
            return userCtrl.GetUserSchedule(_idUser);
        }

        public Fingerprints[] GetUserFingerprints(string _idUser)
        {
            return fpCtrl.Get(_idUser, fpFormat.ToString());
        }

        public Fingerprints GetUserFingerprint(string _idUser, int finger)
        {
            return fpCtrl.Get(_idUser, finger, fpFormat.ToString());
        }

        /// <summary>
        /// Both capacities return the constant -1, while the counts query the database.
        /// </summary>
        public int GetUsersCapacity()
        {
            return -1;
        }

        public int GetTemplatesCapacity()
        {
            return -1;
        }

        public int GetUsersCount()
        {
            return userCtrl.Count();
        }

        public int GetTemplatesCount()
        {
            // Counts through templateCtrl, without the format filter the fingerprint reads use.
            return templateCtrl.GetCount();
        }

    }
}
