using System;
using System.Linq;
using ZKFPEngXControl;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK
{
    /// <summary>
    /// Represents the ZK fingerprint database
    /// </summary>
    public class ZK_Database:IDisposable
    {
        /// <summary>
        /// Only Add and Remove move the counters; the cache itself is never queried for its size.
        /// </summary>
        private ZKFPEngX engine;
        private int dbHandle;
        private int addedFPs;
        private int removedFPs;
        private bool disposed;
        //Used to select the FP engine version
        private string fpEngineVersion = "10";

        /// <summary>
        /// Creates a new FP DB
        /// </summary>
        /// <param name="engine"></param>
        public ZK_Database(ZKFPEngX engine)
        {
            this.engine = engine;
            engine.FPEngineVersion = fpEngineVersion;
            this.dbHandle = engine.CreateFPCacheDB();
            // An entry is put at id 0 before any real template, so ids handed out by Add start at
            // 1 and a real template never gets 0.
            engine.AddRegTemplateStrToFPCacheDB(this.dbHandle, 0, "1122");
            // Count includes the id 0 entry: a fresh database reports 1, and after three Adds it
            // reports 4.
            addedFPs = 1;
        }
        
        /// <summary>
        /// Finalizer of the class. Calls Dispose
        /// </summary>
        ~ZK_Database()
        {
            Dispose();
        }

        /// <summary>
        /// Dispose this instance releasing the fingerprint database
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            //Dispose unmanaged objects
            if (engine != null && dbHandle != 0)
            {
                try
                {
                    engine.FreeFPCacheDB(dbHandle);
                }
                catch (Exception ex) { }
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Add a new template to the database
        /// </summary>
        /// <param name="strTemp">Template to add</param>
        /// <returns>If exists the ID of the template</returns>
        public int Add(string strTemp)
        {
            if (engine.AddRegTemplateStrToFPCacheDB(dbHandle, addedFPs, strTemp) == 0)
                throw new Exception("Error while adding a template to the database");
            // Returns the id, then advances it. Ids grow by one per Add and are not reused after
            // Remove; only Clear restarts them at 1.
            return addedFPs++;
        }
     
        /// <summary>
        /// Removes a template from the database
        /// </summary>
        /// <param name="id">ID of the template to remove</param>
        /// <returns>True if was removed</returns>
        public bool Remove(int id)
        {
            if(engine.RemoveRegTemplateFromFPCacheDB(dbHandle,id)==0)
                throw new Exception("Error while removing a template from the database");
            removedFPs++;
            return true;
        }

        /// <summary>
        /// Get the count of items in the database
        /// </summary>
        public int Count
        {
            get { return addedFPs-removedFPs; }
        }

        /// <summary>
        /// This method clean the database
        /// </summary>
        /// <returns>True if was removed ok</returns>
        public bool Clear()
        {
            try
            {
                engine.FreeFPCacheDB(dbHandle);
                dbHandle = engine.CreateFPCacheDB();
                // Repeats the constructor's id 0 entry and counter reset, so ids restart at 1
                // exactly as in a new instance.
                engine.AddRegTemplateStrToFPCacheDB(this.dbHandle, 0, "1122"); addedFPs = 1; removedFPs = 0;
                return true;
            }
            catch
            {
                // Any engine failure is reported as false instead of thrown.
                return false;
            }
        }

        /// <summary>
        /// Identify a FP and returns the ID in the database
        /// </summary>
        /// <param name="verStrTemp">FP to identify</param>
        /// <returns>The ID in the FP database ((-1) if not found)</returns>
        public int Identify(string verStrTemp)
        {
            try
            {
                int checkFP = 8;
                int checkEnrollIdx = 0;
                // The engine's result is returned as is; callers map it to a user through their
                // own id dictionaries.
                return engine.IdentificationFromStrInFPCacheDB(dbHandle, verStrTemp, ref checkFP, ref checkEnrollIdx);
            }
            catch
            {
                // An engine exception is reported as -1, the value callers treat as no match.
                return -1;
            }
        }
    }
}
