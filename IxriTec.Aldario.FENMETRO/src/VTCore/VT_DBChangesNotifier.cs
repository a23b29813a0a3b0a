using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Threading;
using DesignPatterns.Observer;

namespace IxriTec.Aldario.FENMETRO.VTCore
{
    /// <summary>
    /// An observer of the fingerprint changes in the VT database.
    /// </summary>
    public interface IVT_DBChangesObserver : IObserver
    {
    }

    /// <summary>
    /// Reports each insert, update and delete of a fingerprint row to its observers, one change at
    /// a time through LastFPChange. The changes are the fp_change rows that the schema's triggers
    /// write; they are read on a connection of its own, so writes made through any connection to
    /// the same database are seen. Stop pauses the reporting and Start resumes it after the changes
    /// made meanwhile, so a caller's own writes are not reported back to it.
    /// </summary>
    public class VT_DBChangesNotifier : ISubject<IVT_DBChangesObserver>, IDisposable
    {
        const int PollPeriod = 200;

        TraceSource tracer = new TraceSource("IxriTecAldario_FENMETRO_VTCore");
        List<IVT_DBChangesObserver> observers = new List<IVT_DBChangesObserver>();
        object access = new object();
        SQLiteConnection conn;
        Timer timer;
        long lastChangeId;
        bool stopped;

        public VT_DBChangesNotifier(SQLiteConnection vtConn)
        {
            conn = new SQLiteConnection(vtConn.ConnectionString);
            conn.Open();
            lastChangeId = GetLastChangeId();
            timer = new Timer(Poll, null, PollPeriod, PollPeriod);
        }

        public VT_DBChangeInfo LastFPChange { get; private set; }

        public void Attach(IVT_DBChangesObserver observer)
        {
            lock (access)
                observers.Add(observer);
        }

        public void Detach(IVT_DBChangesObserver observer)
        {
            lock (access)
                observers.Remove(observer);
        }

        public void Notify()
        {
            foreach (var observer in observers.ToArray())
                observer.Update();
        }

        public void Stop()
        {
            lock (access)
                stopped = true;
        }

        public void Start()
        {
            lock (access)
            {
                lastChangeId = GetLastChangeId();
                stopped = false;
            }
        }

        public void Dispose()
        {
            lock (access)
            {
                if (conn == null) return;
                timer.Dispose();
                conn.Close();
                conn = null;
            }
        }

        long GetLastChangeId()
        {
            var cmd = new SQLiteCommand("SELECT ifnull(max(id), 0) FROM fp_change", conn);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        void Poll(object state)
        {
            lock (access)
            {
                if (stopped || conn == null) return;
                try
                {
                    var changes = new List<KeyValuePair<long, VT_DBChangeInfo>>();
                    var cmd = new SQLiteCommand("SELECT id, change_type, user_id, finger, format FROM fp_change WHERE id > @id ORDER BY id", conn);
                    cmd.Parameters.AddWithValue("id", lastChangeId);
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                            changes.Add(new KeyValuePair<long, VT_DBChangeInfo>(dr.GetInt64(0),
                                new VT_DBChangeInfo(dr.GetString(1), dr.GetString(2), dr.GetInt32(3), dr.GetString(4))));
                    foreach (var change in changes)
                    {
                        lastChangeId = change.Key;
                        LastFPChange = change.Value;
                        Notify();
                    }
                }
                catch (Exception e)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "VT_DBChangesNotifier: {0}", e.ToString());
                }
            }
        }
    }
}
