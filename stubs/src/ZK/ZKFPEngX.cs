// Stand-in for the ZK fingerprint engine (ZKFPEngXControl.ZKFPEngX): the members that 012 calls,
// capturing from the touch folder. Templates are compared by equality.
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ZKFPEngXControl
{
    public delegate void CaptureEventHandler(bool ActionResult, object ATemplate);

    /// <summary>
    /// Between BeginCapture and CancelCapture each finger touch is one capture, raised as
    /// OnCapture with the template bytes. Template caches are kept by handle.
    /// </summary>
    public class ZKFPEngX
    {
        Dictionary<int, Dictionary<int, string>> caches = new Dictionary<int, Dictionary<int, string>>();
        int lastHandle;
        object access = new object();
        Timer capture;

        public string FPEngineVersion { get; set; }

        public int EnrollCount { get; set; } = 3;

        public bool Active { get; private set; }

        public event CaptureEventHandler OnCapture;

        /// <summary>Starts the engine on the attached reader: false when there is none.</summary>
        public bool Start()
        {
            Active = Stubs.Touches.Connected;
            return Active;
        }

        public void EndEngine()
        {
            CancelCapture();
            Active = false;
        }

        public void BeginCapture()
        {
            lock (access)
                if (capture == null)
                    capture = new Timer(Poll, null, 100, 100);
        }

        public void CancelCapture()
        {
            lock (access)
            {
                if (capture != null) capture.Dispose();
                capture = null;
            }
        }

        void Poll(object unused)
        {
            string finger;
            lock (access)
            {
                if (capture == null) return;
                finger = Stubs.Touches.Take("finger");
            }
            if (finger != null && OnCapture != null)
                OnCapture(true, Encoding.UTF8.GetBytes(finger));
        }

        public int CreateFPCacheDB()
        {
            caches.Add(++lastHandle, new Dictionary<int, string>());
            return lastHandle;
        }

        public void FreeFPCacheDB(int fpcHandle)
        {
            caches.Remove(fpcHandle);
        }

        /// <summary>1 when added, 0 when the id is taken.</summary>
        public int AddRegTemplateStrToFPCacheDB(int fpcHandle, int FPID, string ARegTemplateStr)
        {
            var cache = caches[fpcHandle];
            if (cache.ContainsKey(FPID)) return 0;
            cache.Add(FPID, ARegTemplateStr);
            return 1;
        }

        /// <summary>1 when removed, 0 when the id is not there.</summary>
        public int RemoveRegTemplateFromFPCacheDB(int fpcHandle, int FPID)
        {
            return caches[fpcHandle].Remove(FPID) ? 1 : 0;
        }

        /// <summary>The id of the matching template, or -1.</summary>
        public int IdentificationFromStrInFPCacheDB(int fpcHandle, string AVerTemplateStr, ref int Score, ref int ProcessedFPNumber)
        {
            var cache = caches[fpcHandle];
            ProcessedFPNumber = cache.Count;
            foreach (var entry in cache)
                if (entry.Value == AVerTemplateStr)
                    return entry.Key;
            return -1;
        }

        public bool VerFingerFromStr(ref string ARegTemplateStr, string AVerTemplateStr, bool ADoLearning, ref bool ARegFeatureChanged)
        {
            ARegFeatureChanged = false;
            return ARegTemplateStr == AVerTemplateStr;
        }
    }
}
