using System;
using System.Collections.Generic;
using ZKFPEngXControl;
using System.Data.SQLite;

using DesignPatterns.Observer;
using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTCore;


namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK
{
    /// <summary>
    /// Represents a VT store device based on a VT database
    /// </summary>
    public class ZK_StoMatchDev_VTDB : IStoreDevice, IMatcherUsingDevice, IVT_DBChangesObserver, IObserver, IDisposable
    {
        private ZK_Database zkDatabase;
        private VT_StoreDevice vtStore;

        /// <summary>
        /// Maps each cache id to its owner; dicTempIDsByUserID holds the reverse. Every id from
        /// zkDatabase.Add goes into both, and the id 0 entry is in neither.
        /// </summary>
        private Dictionary<int, string> dicUserIDByTempID;

        private Dictionary<String, List<int>> dicTempIDsByUserID;

        private bool disposed;
        private VT_DBChangesNotifier dbChangesNotifier;

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="conn">Connection with the DB</param>
        /// <param name="engine">ZK Engine</param>
        public ZK_StoMatchDev_VTDB(SQLiteConnection conn, ZKFPEngX engine)
        {
            zkDatabase = new ZK_Database(engine);
            vtStore = new VT_StoreDevice(conn, FingerprintFormat.ZK);
            // The maps must exist before Synchronize fills them.
            this.dicUserIDByTempID = new Dictionary<int, string>();
            this.dicTempIDsByUserID = new Dictionary<string, List<int>>();
            // The cache is loaded before the notifier exists, so only changes after this point
            // reach Update.
            Synchronize();

            //添加指纹发生变化时自动重新录入数据库
            dbChangesNotifier = new VT_DBChangesNotifier(conn);
            dbChangesNotifier.Attach(this);
        }

        /// <summary>
        /// Finalizer of the class
        /// </summary>
        ~ZK_StoMatchDev_VTDB()
        {
            Dispose();
        }

        /// <summary>
        /// Dispose the instance
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
                return;
            if (zkDatabase != null)
                zkDatabase.Dispose();
            if (dbChangesNotifier != null)
            {
                dbChangesNotifier.Detach(this);
                dbChangesNotifier.Dispose();
            }
            disposed = true;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Synchronize the DB with the memory
        /// </summary>
        public void Synchronize()
        {
            // Each call adds every stored template again under new ids without removing earlier
            // ones; the constructor runs it on an empty cache.
            foreach (User usr in vtStore.GetUsers())
                RecordUserInZKDB(usr.ID, vtStore.GetUserFingerprints(usr.ID));
        }

        private void RecordUserInZKDB(string userID, Fingerprints[] fingers)
        {
            foreach (Fingerprints fg in fingers)
            {
                // A finger with no templates adds nothing.
                if (fg.Templates == null) { continue; }
                foreach (string strTmp in fg.Templates)
                {
                    int zkId = zkDatabase.Add(strTmp);
                    // Add throws on a duplicate key. Ids stay unique until Clear, and
                    // DeleteAllUsers clears the maps together with the cache. If zkDatabase.Add
                    // throws, templates already added for this user stay recorded.
                    dicUserIDByTempID.Add(zkId, userID);
                    if (!dicTempIDsByUserID.ContainsKey(userID))
                    {
                        List<int> lst = new List<int>();
                        lst.Add(zkId);
                        dicTempIDsByUserID.Add(userID, lst);
                    } else
                        dicTempIDsByUserID[userID].Add(zkId);
                }
            }
        }

        /// <summary>
        /// Create a new user in the device
        /// </summary>
        /// <param name="_user">User to create</param>
        /// <param name="_fingers">Fingerprints of the user</param>
        public void CreateUser(User _user, Fingerprints[] _fingers)
        {
            // The notifier is paused around the store write so this write does not also reach
            // Update, which would add the same templates to the cache a second time. It resumes
            // even when the write throws.
            dbChangesNotifier.Stop();
            try { vtStore.CreateUser(_user, _fingers); }
            finally { dbChangesNotifier.Start(); }
            // The cache is filled from _fingers as passed, not re-read from the store.
            RecordUserInZKDB(_user.ID, _fingers);
        }

        /// <summary>
        /// Create many users in the device
        /// </summary>
        /// <param name="_user">Users to create</param>
        /// <param name="_fingers">Fingerprints of the users</param>
        public void CreateUsers(User[] _user, Fingerprints[][] _fingers)
        {
            // _fingers is indexed in step with _user and must be at least as long.
            for (int i = 0; i < _user.Length; i++)
                CreateUser(_user[i], _fingers[i]);
        }

        /// <summary>
        /// Delete an user using its ID
        /// </summary>
        /// <param name="_id">ID of the user</param>
        /// <returns>True if deleted ok</returns>
        public bool DeleteUser(string _id)
        {
            dbChangesNotifier.Stop();
            bool ret;
            try { ret = vtStore.DeleteUser(_id); }//Delete user finger data
            finally { dbChangesNotifier.Start(); }
            // The cache is only changed when the store reports the delete.
            if (!ret)
                return false;

            DeleteUserFromZKDB(_id);
            return true;
        }

        private void DeleteUserFromZKDB(string _id)
        {
            List<int> zkIds;
            // A user with no cached templates is a no-op.
            if (!dicTempIDsByUserID.TryGetValue(_id, out zkIds))
                return;

            dicTempIDsByUserID.Remove(_id);

            // If Remove throws partway, the remaining ids stay in the cache but no longer map to a
            // user, so matches on them give no user.
            foreach (int id in zkIds)
            {
                dicUserIDByTempID.Remove(id);
                zkDatabase.Remove(id);
            }
        }
        /// <summary>
        /// Delete all users in the device
        /// </summary>
        /// <returns>True if deleted ok</returns>
        public bool DeleteAllUsers()
        {
            // Clearing the cache restarts ids at 1, so both maps must be cleared with it or new
            // ids would collide with old keys.
            zkDatabase.Clear();//Delete ZK fp data
            dbChangesNotifier.Stop();
            try { vtStore.DeleteAllUsers(); }//Delete user fingerdata
            finally { dbChangesNotifier.Start(); }
            dicUserIDByTempID.Clear();//Clear all users data
            dicTempIDsByUserID.Clear();
            return true;
        }

        /// <summary>
        /// Get the list of users in the device
        /// </summary>
        /// <returns>It returns an array of User where each element contains the data of a user</returns>
        public User[] GetUsers()
        {
            return vtStore.GetUsers();
        }

        /// <summary>
        /// Get a user in the device by its ID
        /// </summary>
        /// <param name="_id">ID of the user in the device</param>
        /// <returns>User to get</returns>
        public User GetUser(string _id)
        {
            return vtStore.GetUser(_id);
        }

        /// <summary>
        /// Get the number of users stored in the device
        /// </summary>
        /// <returns>Number of users in the device</returns>
        public int GetUsersCount()
        {
            return vtStore.GetUsersCount();
        }

        /// <summary>
        /// Gets the users capacity of the device. Total number of users that
        /// can be stored in the device
        /// </summary>
        /// <returns>Number of users that can be stored in the device</returns>
        public int GetUsersCapacity()
        {
            return vtStore.GetUsersCapacity();
        }

        /// <summary>
        /// It retrieves the list of schedules in the device
        /// </summary>
        /// <returns>A list of schedules in the device</returns>
        public Schedule[] GetSchedules()
        {
            return null;
        }

        /// <summary>
        /// This method creates a new schedule in the device
        /// </summary>
        /// <param name="_schedule">Schedule to create</param>
        public void CreateSchedule(Schedule _schedule)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes a schedule in the device
        /// </summary>
        /// <param name="_id">ID of the schedule to delete</param>
        public void DeleteSchedule(long _id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes all schedules in the device
        /// </summary>
        public void DeleteAllSchedules()
        {
            throw new NotImplementedException();
        }

        public void SetUserSchedule(string _idUser, long _idSchedule)
        {
            throw new NotImplementedException();
        }

        public long GetUserSchedule(string _idUser)
        {
            return 0;
        }

        /// <summary>
        /// It obtains the userfinger data of an user
        /// </summary>
        /// <param name="_idUser">ID of the user</param>
        /// <returns>Array of UserFinger</returns>
        public Fingerprints[] GetUserFingerprints(string _idUser)
        {
            return vtStore.GetUserFingerprints(_idUser);
        }

        //------------------------------
        //Database only

        /// <summary>
        /// It returns the number of templates stored in the device
        /// </summary>
        /// <returns>It returns an integer with the number of templates</returns>
        public int GetTemplatesCount()
        {
            return vtStore.GetTemplatesCount();
        }

        /// <summary>
        /// Gets the templates capacity of the device. Total number of templates
        /// that can be stored in the device
        /// </summary>
        /// <returns>Number of templates that can be stored in the device</returns>
        public int GetTemplatesCapacity()
        {
            return vtStore.GetTemplatesCapacity();
        }

        //-----------------------------
        //Matcher using devices

        /// <summary>
        /// Verify a user with a text template string
        /// </summary>
        /// <param name="userId">User ID to verify</param>
        /// <param name="verStrTemp">Template to verify</param>
        /// <returns>True if this user has this template</returns>
        public bool Verify(string userId, string verStrTemp)
        {
            // Matching runs against the whole cache, then the owner of the matched id is compared
            // with userId using case-sensitive ordinal equality.
            int verFPMatched = zkDatabase.Identify(verStrTemp);
            if (verFPMatched == -1)
                return false;
            // Ids with no owner, such as the id 0 entry, count as no match.
            if (!dicUserIDByTempID.ContainsKey(verFPMatched))
                return false;

            return dicUserIDByTempID[verFPMatched].Equals(userId);
        }

        /// <summary>
        /// Identify a template string
        /// </summary>
        /// <param name="verStrTemp">Template to identify</param>
        /// <returns>User id found or null if not found</returns>
        public string Identify(string verStrTemp)
        {
            int verFPMatched = zkDatabase.Identify(verStrTemp);
            if (verFPMatched == -1)
                return null;

            // Ids with no owner, such as the id 0 entry, give null.
            if (!dicUserIDByTempID.ContainsKey(verFPMatched))
                return null;
            return dicUserIDByTempID[verFPMatched];
        }

        void IObserver.Update()
        {
            VT_DBChangeInfo lastChange = dbChangesNotifier.LastFPChange;
            // Only changes in the ZK format used by this store are applied.
            if (lastChange.Format != FingerprintFormat.ZK.ToString())
                return;//Is not compatible with ZK format
            switch (lastChange.ChangeType)
            {
                case "insert":
                    // An insert adds only the changed finger's templates.
                    Fingerprints fp = vtStore.GetUserFingerprint(lastChange.UserID, lastChange.Finger);
                    RecordUserInZKDB(lastChange.UserID, new Fingerprints[] { fp });
                    break;
                case "update":
                case "delete":
                    // Update and delete rebuild the user: all of the user's cache entries are
                    // removed and everything the store still has is added back under new ids.
                    // Other change types are ignored.
                    DeleteUserFromZKDB(lastChange.UserID);
                    RecordUserInZKDB(lastChange.UserID, vtStore.GetUserFingerprints(lastChange.UserID));
                    break;
            }
        }
    }
}
