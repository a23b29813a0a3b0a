/*
 * Matches templates against stored fingerprints by linear scan with an in-memory matcher.
 */
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class VT_StoreMatcher:IMatcherUsingDevice
    {
        private IStoreDevice fpStore;
        private IMatcherOnMemory matcher;

        public VT_StoreMatcher(IStoreDevice fpStore, IMatcherOnMemory matcher)
        {
            this.fpStore = fpStore;
            this.matcher = matcher;
        }

        /// <summary>
        /// True at the first fingerprint entry in whose templates the matcher reports a hit,
        /// meaning any result other than -1.
        /// </summary>
        public bool Verify(string userId, string template)
        {
            Fingerprints[] userFingerprints = fpStore.GetUserFingerprints(userId);
            foreach (Fingerprints fpPart in userFingerprints)
                if (matcher.Identify(template, fpPart.Templates) != -1) return true;
            return false;
        }

        /// <summary>
        /// Tries users in GetUsers order and returns the first that verifies; cost grows with users
        /// times fingerprint entries.
        /// </summary>
        public string Identify(string template)
        {
            User[] users = fpStore.GetUsers();
            foreach (User user in users)
                if (this.Verify(user.ID, template)) return user.ID;
            return null;
        }
    }
}
