/*
 * Helpers that carry out bulk user operations as one IStoreDevice call per user.
 */
namespace IxriTec.Core
{
    public class Generic
    {
        public static void CreateUsers(IStoreDevice _device, User[] _user, Fingerprints[][] _fingers)
        {
            // _fingers is indexed in step with _user, so it must be at least as long. Each user i
            // gets _fingers[i].
            for (int i = 0; i < _user.Length; i++)
                _device.CreateUser(_user[i], _fingers[i]);
        }

        public static void DeleteAllUsers(IStoreDevice _device)
        {
            User[] users = _device.GetUsers();

            foreach (User u in users)
            {
                _device.DeleteUser(u.ID);
            }
        }        
    }
}
