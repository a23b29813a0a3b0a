/*
 * Maps rows of the user table to User objects and back over a connection the caller supplies.
 * Reads turn NULL or malformed columns into defaults through GetSecurityLevel and GetInt, which
 * trace a parse failure and fall back instead of throwing. Both Create overloads bind the same six
 * columns through AddUserParameters, so stored values read back in the same form. Create,
 * SetUserSchedule and GetUserSchedule catch errors into LastError; Get, GetAll, Delete, DeleteAll
 * and Count let exceptions reach the caller and leave LastError null. The id_schedule column links
 * a user to a schedule id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Diagnostics;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    [Switch("IxriTec_SourceSwitch", typeof(SourceSwitch))]
    public class UserCtrl
    {
        TraceSource tracer;
        SQLiteConnection conn;
        Exception lastError;

        public UserCtrl(SQLiteConnection conn)
        {
            tracer = new TraceSource("IxriTec_TraceSource");

            this.conn = conn;
            lastError = null;
        }

        public Exception LastError { get { return lastError; } }

		/// <summary>
		/// A null id is matched as an empty string; with no matching row the result is a new User
		/// whose fields keep their defaults.
		/// </summary>
		public User Get(string id)
		{
			lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
			cmd.CommandText = "SELECT id, name, password, securityLevel, enable, card FROM user WHERE id=@id";
            cmd.Parameters.AddWithValue("id", id ?? "");
            SQLiteDataReader dr = cmd.ExecuteReader();
			User user = new User();
            if (dr.Read())
            {
                user.ID = dr["id"].ToString();
                user.Name = dr["name"].ToString();
                user.Password = dr.IsDBNull(2) ? "" : dr.GetValue(2).ToString();
                // A NULL security level gives USER; otherwise the text is parsed by
                // GetSecurityLevel, which also falls back to USER.
                user.SecurityLevel = dr.IsDBNull(3) ? User.SecurityLevels.USER : GetSecurityLevel(dr.GetValue(3).ToString());
                // Enabled only when the column is non-NULL and its text converts to a nonzero int.
                // Example: 1 gives true; 0 gives false, and so does text that fails to convert,
                // which is also traced.
                user.Enabled = !dr.IsDBNull(4) && GetInt(dr.GetValue(4).ToString(), 0) != 0;
                user.Card = dr.IsDBNull(5) ? "" : dr.GetValue(5).ToString();
            }
            dr.Close();

            return user;
		}

		public User[] GetAll()
		{
			lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
			cmd.CommandText = "SELECT id, name, password, securityLevel, enable, card FROM user";
            SQLiteDataReader dr = cmd.ExecuteReader();
            List<User> users = new List<User>();
            while (dr.Read())
            {
                User user = new User();
                user.ID = dr["id"].ToString();
                user.Name = dr["name"].ToString();
                user.Password = dr.IsDBNull(2) ? "" : dr.GetValue(2).ToString();
                user.SecurityLevel = dr.IsDBNull(3) ? User.SecurityLevels.USER : GetSecurityLevel(dr.GetString(3));
                user.Enabled = !dr.IsDBNull(4) && GetInt(dr.GetValue(4).ToString(), 0) != 0;
                user.Card = dr.IsDBNull(5) ? "" : dr.GetValue(5).ToString();

                users.Add(user);
            }
            dr.Close();

            return users.ToArray();
    	}

        /// <summary>
        /// Any exception, such as one from a violated constraint, gives false with the error in
        /// LastError; the result is true only when one row was inserted.
        /// </summary>
        public bool Create(User user)
		{
            SQLiteCommand cmd = null;
            lastError = null;
            try
            {
				cmd = conn.CreateCommand();
				cmd.CommandText = "INSERT INTO user(id, name, password, securityLevel, enable, card) VALUES (@id, @name, @password, @securityLevel, @enable, @card)";
                AddUserParameters(cmd, user);
                return cmd.ExecuteNonQuery() == 1;
   			}
			catch (Exception ex)
			{
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return false;
			}

		}

        /// <summary>
        /// Returns the number of inserted rows. An exception stops the loop and returns 0, though
        /// rows inserted before it stay in the table.
        /// </summary>
        public int Create(User[] users)
        {
            SQLiteCommand cmd = null;
            lastError = null;
            try
            {
                cmd = conn.CreateCommand();
                int cnt = 0;
                foreach (User user in users)
                {
                    cmd.CommandText = "INSERT INTO user(id, name, password, securityLevel, enable, card) VALUES (@id, @name, @password, @securityLevel, @enable, @card)";
                    // AddWithValue appends parameters, so the previous user's bindings are cleared
                    // before each insert.
                    cmd.Parameters.Clear();
                    AddUserParameters(cmd, user);
                    cnt += cmd.ExecuteNonQuery();
                }

                return cnt;
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return 0;
            }
        }

		/// <summary>
		/// True only when exactly one row was deleted.
		/// </summary>
		public bool Delete(string id)
		{
			lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
			cmd.CommandText = "DELETE FROM user WHERE id =@id";
            cmd.Parameters.AddWithValue("id", id ?? "");
            return cmd.ExecuteNonQuery() == 1;
		}

        /// <summary>
        /// Returns the number of deleted rows.
        /// </summary>
        public int DeleteAll()
        {
            lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM user";
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reports nothing to the caller: an update that touches no row, such as for an unknown
        /// user id, throws, and only LastError shows it.
        /// </summary>
        public void SetUserSchedule(string _idUser, long _idSchedule)
        {
            SQLiteCommand cmd = null;
            lastError = null;
            try
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE user SET id_schedule = @id_schedule WHERE id = @id";
                cmd.Parameters.AddWithValue("id_schedule", (int)_idSchedule);
                cmd.Parameters.AddWithValue("id", _idUser);
                if (cmd.ExecuteNonQuery() != 1)
                    throw new Exception("Error INSERT time_segment");
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
            }
        }

        public long GetUserSchedule(string _idUser)
        {
            SQLiteCommand cmd = null;
            lastError = null;
            try
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id_schedule FROM user WHERE id = @id";
                cmd.Parameters.AddWithValue("id", _idUser);
                object value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches; a NULL column gives DBNull, whose
                // text is empty.
                if (value == null || value.ToString() == "")
                    return -1;

                // Unboxing needs the stored value to be a long; any other type throws, and the
                // catch returns -1.
                return (long)value;

            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed execute command: {0}. Exception: {1}", cmd == null ? "(cmd==null)" : cmd.CommandText, ex.ToString());
                lastError = ex;
                return -1;
            }
        }


        public int Count()
        {
            lastError = null;
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM user";
            SQLiteDataReader dr = cmd.ExecuteReader();
            int count = 0;
            if (dr.Read()) count = dr.GetInt32(0);
            dr.Close();
            return count;
        }

        #region Internal methods

        /// <summary>
        /// Null strings are bound as empty text. The level is bound as its enum name, which
        /// GetSecurityLevel reads back, and Enabled is bound as 1 or 0, which GetInt reads back.
        /// </summary>
        private void AddUserParameters(SQLiteCommand cmd, User user)
        {
            cmd.Parameters.AddWithValue("id", user.ID ?? "");
            cmd.Parameters.AddWithValue("name", user.Name ?? "");
            cmd.Parameters.AddWithValue("password", user.Password ?? "");
            cmd.Parameters.AddWithValue("securityLevel", user.SecurityLevel.ToString());
            cmd.Parameters.AddWithValue("enable", Convert.ToInt32(user.Enabled));
            cmd.Parameters.AddWithValue("card", user.Card ?? "");
        }

        private User.SecurityLevels GetSecurityLevel(string text)
        {
            try
            {
                // Parsing ignores case and also accepts numeric text; any parse failure, including
                // on null or empty text, gives USER.
                return (User.SecurityLevels)Enum.Parse(typeof(User.SecurityLevels), text, true);
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed parsing {0} to a valid User.SecurityLevels value. Exception: {1}", text, ex.ToString());
                return User.SecurityLevels.USER;
            }
        }

        private int GetInt(string text, int defaultValue)
        {
            try
            {
                // Convert.ToInt32 turns null into 0 and throws on non-numeric or out-of-range
                // text, which then falls back to defaultValue.
                return Convert.ToInt32(text);
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Failed parsing {0} to a valid int value. Exception: {1}", text, ex.ToString());
                return defaultValue;
            }
        }

        #endregion
    }
}
