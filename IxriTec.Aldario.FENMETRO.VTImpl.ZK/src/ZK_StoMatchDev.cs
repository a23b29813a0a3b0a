/*
 * Keeps users and their fingerprints in memory and pushes every template into a ZK_Database, whose
 * returned template IDs link engine matches back to users. Creation and deletion keep three maps
 * in step: users by ID, the owner of each template ID, and each user's template IDs. Identify
 * searches the engine database and maps the hit to a user ID. Verify instead checks one user's
 * stored templates through ZK_Matcher.
 */
using System.Collections.Generic;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK {
  using IxriTec.Aldario.ZK.FAC;
  using Core;
  using ZKFPEngXControl;

  internal partial class ZK_StoMatchDev : IStoreDevice, IDevice, IMatcherUsingDevice {
    private ZK_Database zkDatabase;
    private ZK_Matcher zkMatcher;

    private Dictionary<string, UserInfo> dicUsers;
    /// <summary>
    /// Maps each template ID to its owner; the keys are the IDs that ZK_Database.Add returns.
    /// </summary>
    private Dictionary<int, UserInfo> dicUserByTempID;
    private Dictionary<string, List<int>> dicTempIDsByUserID;

    public ZK_StoMatchDev(ZKFPEngX engine) {
      zkDatabase = new ZK_Database(engine);
      zkMatcher = new ZK_Matcher(engine);

      dicUsers          = new Dictionary<string, UserInfo>();
      dicUserByTempID   = new Dictionary<int, UserInfo>();
      dicTempIDsByUserID = new Dictionary<string, List<int>>();
    }

    /// <summary>
    /// The finalizer releases the engine database when the object is collected.
    /// </summary>
    ~ZK_StoMatchDev() {
      zkDatabase.Dispose();
    }

    private class UserInfo {
      public User user;
      public Fingerprints[] fingers;

      public UserInfo(User user, Fingerprints[] fingers) {
        this.user = user;
        this.fingers = fingers;
      }
    }


    public void CreateUser(User _user, Fingerprints[] _fingers) {

      var userInfo = new UserInfo(_user, _fingers);

      // Dictionary.Add throws on a duplicate user ID before any template reaches the engine
      // database.
      dicUsers.Add(_user.ID, userInfo);

      foreach (var finger in _fingers) {
        foreach (var template in finger.Templates) {
          int id = zkDatabase.Add(template);

          // Add throws if the engine returns an ID already in the map, which leaves this user's
          // earlier templates registered.
          dicUserByTempID.Add(id, userInfo);

          if (dicTempIDsByUserID.ContainsKey(_user.ID)) {
            dicTempIDsByUserID[_user.ID].Add(id);
          }
          else {
            var list = new List<int>();
            list.Add(id);

            dicTempIDsByUserID.Add(_user.ID, list);
          }
        }
      }
    }

    /// <summary>
    /// Users and fingerprint sets are paired by index; a shorter _fingers array throws partway
    /// through, and the users already created stay in place.
    /// </summary>
    public void CreateUsers(User[] _user, Fingerprints[][] _fingers) {
      for (int i = 0; i < _user.Length; i++) {
        CreateUser(_user[i], _fingers[i]);
      }
    }

    public bool DeleteUser(string _id) {
      if (!dicUsers.ContainsKey(_id)) {
        return false;
      }

      dicUsers.Remove(_id);

      // A user with no templates has no entry in this map, and nothing more to remove.
      List<int> idsTemp;
      if (!dicTempIDsByUserID.TryGetValue(_id, out idsTemp))
        return true;

      // Each template ID is dropped from both the owner map and the engine database, so later
      // Identify calls cannot return it.
      dicTempIDsByUserID.Remove(_id);

      foreach (var id in idsTemp) {
        dicUserByTempID.Remove(id);

        zkDatabase.Remove(id);
      }

      return true;
    }

    public bool DeleteAllUsers() {
      zkDatabase.Clear();
      dicUsers.Clear();
      dicUserByTempID.Clear();
      dicTempIDsByUserID.Clear();

      return true;
    }

    public User GetUser(string _id) {
      if (!dicUsers.ContainsKey(_id)) {
        // An unknown ID yields default(User) rather than an exception.
        return default(User);
      }

      return dicUsers[_id].user;
    }

    public User[] GetUsers() {

      var users = new User[dicUsers.Values.Count];

      int i = 0;
      foreach (var userInfo in dicUsers.Values) {
        users[i++] = userInfo.user;
      }

      return users;
    }

    public int GetUsersCount() {
      return dicUsers.Values.Count;
    }
    public int GetUsersCapacity() {
      return -1;    // no especificada
    }

    public Schedule[] GetSchedules() {
      return null;  // not implemented
    }

    public long GetUserSchedule(string _idUser) {
      return 0; // no especificada
    }


    public Fingerprints[] GetUserFingerprints(string _idUser) {
      if (!dicUsers.ContainsKey(_idUser)) {
        return null;
      }

      return dicUsers[_idUser].fingers;
    }

    public int GetTemplatesCount() {
      return zkDatabase.Count;
    }

    public int GetTemplatesCapacity() {
      return -1;  // no especificada
    }

    public bool Verify(string userId, string verStrTemp) {
      if (!dicUsers.ContainsKey(userId)) {
        return false;
      }

      // Matching uses the in-memory templates through zkMatcher, not the engine database, and a
      // match on any finger succeeds.
      foreach (var finger in dicUsers[userId].fingers) {
        int id = zkMatcher.Identify(verStrTemp, finger.Templates);

        if (id >= 0) {
          return true;
        }
      }

      return false;
    }

    public string Identify(string verStrTemp) {
      int id = zkDatabase.Identify(verStrTemp);

      if (id == -1) {
        return null;
      }

      // Guards against an engine ID with no known owner, returning null just as for no match.
      if (!dicUserByTempID.ContainsKey(id)) {
        return null;
      }

      return dicUserByTempID[id].user.ID;
    }
  }
}
