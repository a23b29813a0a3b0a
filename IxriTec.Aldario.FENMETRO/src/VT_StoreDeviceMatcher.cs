/*
 * Combines a DP-format store with a matcher. The store members all forward to one VT_StoreDevice,
 * and Verify and Identify go to a VT_StoreMatcher that reads that same store. The supplied
 * in-memory matcher does the template comparison, so it must accept the templates stored here.
 * Implementing both interfaces lets one instance serve as a terminal's store and matcher devices.
 */
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class VT_StoreDeviceMatcher : IStoreDevice, IMatcherUsingDevice
    {
        private VT_StoreDevice storeDevice;
        private VT_StoreMatcher storeMatcher;

        /// <summary>
        /// The format is fixed to DP here, so every fingerprint written or read through this object
        /// uses it.
        /// </summary>
        public VT_StoreDeviceMatcher(SQLiteConnection newConn, IMatcherOnMemory matcher)
        {
            storeDevice = new VT_StoreDevice(newConn, FingerprintFormat.DP);
            // The matcher gets this very store, so identification sees the users and fingerprints
            // written through this object.
            storeMatcher = new VT_StoreMatcher(storeDevice, matcher);
        }

        #region IStoreDevice
        /// <summary>
        /// The IStoreDevice members pass straight through to storeDevice.
        /// </summary>
        public User GetUser(string _id)
        {
            return storeDevice.GetUser(_id);
        }


        public User[] GetUsers()
        {
            return storeDevice.GetUsers();
        }

        public void CreateUser(User _user, Fingerprints[] _fingers)
        {
            storeDevice.CreateUser(_user, _fingers);
        }

        public void CreateUsers(User[] _user, Fingerprints[][] _fingers)
        {
            storeDevice.CreateUsers(_user, _fingers);
        }

        public bool DeleteUser(string _id)
        {
            return storeDevice.DeleteUser(_id);
        }

        public bool DeleteAllUsers()
        {
            return storeDevice.DeleteAllUsers();
        }

        public Schedule[] GetSchedules()
        {
            return storeDevice.GetSchedules();
        }

        public void CreateSchedule(Schedule _schedule)
        {
            storeDevice.CreateSchedule(_schedule);
        }

        public void DeleteSchedule(long _id)
        {
            storeDevice.DeleteSchedule(_id);
        }

        public void DeleteAllSchedules()
        {
            storeDevice.DeleteAllSchedules();
        }

        public void SetUserSchedule(string _idUser, long _idSchedule)
        {
            storeDevice.SetUserSchedule(_idUser, _idSchedule);
        }

        public long GetUserSchedule(string _idUser)
        {
            return storeDevice.GetUserSchedule(_idUser);
        }

        public Fingerprints[] GetUserFingerprints(string _idUser)
        {
            return storeDevice.GetUserFingerprints(_idUser);
        }
        public int GetUsersCapacity()
        {
            return storeDevice.GetUsersCapacity();
        }

        public int GetTemplatesCapacity()
        {
            return storeDevice.GetTemplatesCapacity();
        }

        public int GetUsersCount()
        {
            return storeDevice.GetUsersCount();
        }

        public int GetTemplatesCount()
        {
            return storeDevice.GetTemplatesCount();
        }
        #endregion
        #region IMatcherDevice
        /// <summary>
        /// Compares the template only with the fingerprints stored for userId.
        /// </summary>
        public bool Verify(string userId, string template)
        {
            return storeMatcher.Verify(userId, template);
        }

        /// <summary>
        /// Scans all stored users and returns the first matching id, or null.
        /// </summary>
        public string Identify(string template)
        {
            return storeMatcher.Identify(template);
        }
        #endregion
    }
}
