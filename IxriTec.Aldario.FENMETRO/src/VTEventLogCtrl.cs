using System;
using System.Data.SQLite;
using System.Collections.Generic;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// Allow to manage SQLite VTerminal event logs
    /// </summary>
    internal class VTEventLogCtrl
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private SQLiteConnection conn;

        /// <summary>
        /// Create LogCtrl
        /// </summary>
        /// <param name="conn">Database connection</param>
        public VTEventLogCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Get event logs in VTer
        /// </summary>
        public LogItem[] GetAll(int vt_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // Only the rows of this VTer are returned; the vt_id column ends up in Log.
            cmd.CommandText = "SELECT vt_id, time, user_id, key, access FROM vt_event_log WHERE vt_id = @vt_id";
            cmd.Parameters.AddWithValue("vt_id", vt_id);

            SQLiteDataReader rd = cmd.ExecuteReader();
            List<LogItem> logItems = new List<LogItem>();

            while (rd.Read())
            {
                LogItem item = new LogItem();
                item.Log = rd.GetInt32(0);
                // The text is parsed with the same "yyyy-MM-dd HH:mm:ss" pattern that Create
                // writes, for example "2020-03-07 14:05:09"; any other layout throws
                // FormatException.
                item.Time = DateTime.ParseExact(rd.GetString(1), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                item.IDUser = (string) rd.GetValue(2);
                item.WorkCode = rd.GetInt32(3);
                // Create stores Access as 1 or 0, so only 1 reads back as true.
                item.Access = rd.GetInt32(4) == 1;

                logItems.Add(item);
            }

            rd.Close();
            return logItems.ToArray();
        }

        /// <summary>
        /// Create a new event log in VTer
        /// </summary>
        /// <param name="item">Event Log data</param>
        /// <returns>Success</returns>
        public bool Create(int vt_id, LogItem item)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // The key column takes item.WorkCode, and GetAll reads it back into WorkCode, so the
            // two fields round-trip.
            cmd.CommandText = "INSERT INTO vt_event_log(vt_id, key, time, user_id, access) VALUES (" + vt_id.ToString() + ", " + item.WorkCode.ToString() 
                                                                                                + ", '" + item.Time.ToString("yyyy-MM-dd HH:mm:ss")
                                                                                                + "', :user_id, " + (item.Access ? 1 : 0).ToString() + ")";
            cmd.Parameters.AddWithValue(":user_id", item.IDUser ?? string.Empty);

            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Delete all events log in VTer
        /// </summary>
        public void DeleteAll(int vt_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // Only the log of this VTer is emptied.
            cmd.CommandText = "DELETE FROM vt_event_log WHERE vt_id = @vt_id";
            cmd.Parameters.AddWithValue("vt_id", vt_id);

           cmd.ExecuteNonQuery();
        }
    }
}
