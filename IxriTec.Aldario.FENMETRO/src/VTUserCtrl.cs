/*
 * Reads and writes VTer user records in the vt_user table over the SQLite connection passed to the
 * constructor. Get loads the row for a VTer and user ID and returns null when none matches.
 * CreateOrUpdate writes the same columns back with INSERT OR REPLACE.
 */
using System.Data.SQLite;

namespace IxriTec.Aldario.FENMETRO
{
    /// <summary>
    /// Allow to manage users of a VTer with SQLite database
    /// </summary>

    public class VTUserCtrl
    {
        /// <summary>
        /// Database connection
        /// </summary>
        private SQLiteConnection conn;

        /// <summary>
        /// Create the VTUserCtrl
        /// </summary>

        /// <param name="conn">Database connection</param>
        public VTUserCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Get the user
        /// </summary>
        /// <param name="vt_id">VTer ID</param>
        /// <param name="user_id">User ID</param>
        /// <returns>VTerUser instance</returns>
        public VTUser Get(int vt_id, string user_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT departament, message, duration, user_img FROM vt_user WHERE vt_id=" + vt_id.ToString() + " AND user_id=:user_id";
            // A null user ID is looked up as an empty string, which is also how CreateOrUpdate
            // stores a null UserID.
            cmd.Parameters.AddWithValue(":user_id", user_id ?? string.Empty);
            SQLiteDataReader rd = cmd.ExecuteReader();

            if (!rd.Read())
            {
                rd.Close();
                return null;
            }
            // Null columns become null text, zero duration or no image rather than throwing.
            string departament = rd.IsDBNull(0) ? null : rd.GetString(0);
            string message = rd.IsDBNull(1) ? null : rd.GetString(1);
            int duration = rd.IsDBNull(2) ? 0 : rd.GetInt32(2);
            // GetBytes with a null buffer returns the blob length only; a 2048-byte image gives
            // 2048, and the second call copies those bytes. An empty or null blob leaves img null.
            int streamLen = rd.IsDBNull(3) ? 0 : (int)rd.GetBytes(3, 0, null, 0, int.MaxValue);
            byte[] img = null;
            if (streamLen != 0)
            {
                img = new byte[streamLen];
                rd.GetBytes(3, 0, img, 0, img.Length);
            }
            rd.Close();

            return new VTUser(vt_id, user_id, departament, message, duration, img);
        }

        /// <summary>
        /// Create or update a record in the database
        /// </summary>
        /// <param name="vtUser">VTer user</param>
        /// <returns>Success</returns>
        public bool CreateOrUpdate(VTUser vtUser)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // VTerID and Duration are written into the SQL as numbers, while the text fields are
            // bound as parameters.
            cmd.CommandText = "INSERT OR REPLACE INTO vt_user(vt_id, user_id, departament, message, duration, user_img) VALUES ("
                + vtUser.VTerID.ToString() + ", :user_id, "
                + ":departament, :message, " + vtUser.Duration.ToString() + ", :image)";
            cmd.Parameters.AddWithValue(":user_id", vtUser.UserID ?? string.Empty);
            cmd.Parameters.AddWithValue(":departament", vtUser.Departament ?? string.Empty);
            cmd.Parameters.AddWithValue(":message", vtUser.Message ?? string.Empty);

            // The image is bound as an object, so its byte array goes in unconverted.
            SQLiteParameter p = cmd.Parameters.Add("image", System.Data.DbType.Object);
            p.Value = vtUser.UserImage;
            

            // True when at least one row was written.
            return cmd.ExecuteNonQuery() > 0;
        }
    }
}
