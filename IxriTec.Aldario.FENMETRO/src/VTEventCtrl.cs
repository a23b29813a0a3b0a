using System;
using System.Data.SQLite;
using System.Collections.Generic;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// Allow to manage SQLite VTerminal events
    /// </summary>
    public class VTEventCtrl
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private SQLiteConnection conn;

        /// <summary>
        /// Create a VTEventCtrl
        /// </summary>
        /// <param name="conn">Database connection</param>
        public VTEventCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Get the event associated to a VTer and a key
        /// </summary>
        /// <param name="vt_id">VTer ID</param>
        /// <param name="key">Access ID</param>
        /// <returns>Event</returns>
        public Event Get(int vt_id, int key)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT enabled, message, relay FROM vt_event WHERE vt_id=" + vt_id.ToString()
                           + " AND key=" + key.ToString();
            SQLiteDataReader rd = cmd.ExecuteReader();

            // When no row matches vt_id and key, the reader is closed and null is returned, so
            // callers must handle a missing event.
            if (!rd.Read())
            {
                rd.Close();
                return null;
            }

            Event e = new Event();
            // enabled and relay are stored by CreateOrUpdate as 1 or 0, read back as Int64 and
            // converted, as GetAll does.
            e.enabled = Convert.ToBoolean(rd.GetValue(0));
            // GetString is used without an IsDBNull check, unlike GetAll, so a row with a NULL
            // message is not turned into an empty string here.
            e.message = rd.GetString(1);
            e.relay = Convert.ToBoolean(rd.GetValue(2));
            rd.Close();

            return e;
        }

        /// <summary>
        /// Get all the registed event of a VTer
        /// </summary>
        /// <param name="vt_id">VTER id</param>
        /// <returns>List of events</returns>
        public EventRecord[] GetAll(int vt_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT key, enabled, message, relay FROM vt_event WHERE vt_id=" + vt_id.ToString();
            SQLiteDataReader rd = cmd.ExecuteReader();

            List<EventRecord> events = new List<EventRecord>();
            while (rd.Read())
            {
                Event e = new Event();
                int key = rd.GetInt32(0);
                // CreateOrUpdate writes 1 or 0, so any non-zero value counts as true and a NULL
                // column reads as false.
                e.enabled = !rd.IsDBNull(1) && ((Int64)rd.GetValue(1)) != 0;
                // A NULL message becomes an empty string, so every returned record has a non-null
                // message.
                e.message = rd.IsDBNull(2) ? string.Empty : rd.GetValue(2).ToString();
                e.relay = !rd.IsDBNull(3) && ((Int64)rd.GetValue(3)) != 0;
                events.Add(new EventRecord(key, e));
            }
            rd.Close();

            return events.ToArray();
        }

        /// <summary>
        /// To create or update an event associated to a VTer and a key
        /// </summary>
        /// <param name="vt_id">VTer ID</param>
        /// <param name="key">Access ID</param>
        /// <param name="eventObj">Event</param>
        /// <returns>Success</returns>
        public bool CreateOrUpdate(int vt_id, int key, Event eventObj)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // INSERT OR REPLACE lets one call both create and overwrite; relay and enabled are
            // stored as 1 or 0, and only the message goes in as a parameter.
            cmd.CommandText = string.Format("INSERT OR REPLACE INTO vt_event(vt_id, key, message, relay, enabled) VALUES ({0}, {1}, :message, {2}, {3})", vt_id, key,
                eventObj.relay ? 1 : 0, eventObj.enabled ? 1 : 0);
            cmd.Parameters.AddWithValue(":message", eventObj.message ?? string.Empty);

            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Delete an event associated to a VTer and a key
        /// </summary>
        /// <param name="vt_id">VTer ID</param>
        /// <param name="key">Access ID</param>
        /// <returns>Success</returns>
        public bool DeleteEvent(int vt_id, int key)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM vt_event WHERE vt_id = @vt_id AND key=" + key.ToString();
            cmd.Parameters.AddWithValue("vt_id", vt_id);

            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Delete all events in VTer
        /// </summary>
        /// <param name="vt_id">VTer ID</param>
        /// <returns>Success</returns>
        public bool DeleteAllEvents(int vt_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM vt_event WHERE vt_id = @vt_id";
            cmd.Parameters.AddWithValue("vt_id", vt_id);

            // Returns false when the table was already empty, since no rows were affected.
            return cmd.ExecuteNonQuery() > 0;
        }
    }
}
