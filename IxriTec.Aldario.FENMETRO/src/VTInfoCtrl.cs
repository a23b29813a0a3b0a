/*
 * Reads and writes the vt table, one row per terminal id with a driver name, address, port and an
 * optional background image blob. Get returns null when no row exists and reads the blob in two
 * passes, length first and bytes second. CreateOrUpdate writes a whole row with INSERT OR REPLACE,
 * while UpdateNotBackground changes only the non-image columns of an existing row. Failures are
 * wrapped in a new Exception carrying the command text and thrown to the caller.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.Data;


namespace IxriTec.Aldario.FENMETRO
{
    public class VTInfoCtrl
    {
        SQLiteConnection conn;

        public VTInfoCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        public VTInfo Get(int vt_id)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // vt_id is an int, so only its digits enter the SQL text.
            cmd.CommandText = "SELECT driver, bg_img, ip, port FROM vt WHERE id=" + vt_id.ToString();
            SQLiteDataReader dr;
            try
            {
                dr = cmd.ExecuteReader();
                // When there is no row, the reader is closed and null is returned.
                if (!dr.Read())
                {
                    dr.Close();
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error when executing: " + cmd.CommandText, ex);
            }
            VTInfo info = new VTInfo();
            info.id = vt_id;
            int size;
            try
            {
                // GetBytes with a null buffer returns the blob length instead of copying; a NULL
                // column gives 0.
                size = dr.IsDBNull(1) ? 0 : (int)dr.GetBytes(1, 0, null, 0, int.MaxValue);
            }
            catch (Exception ex)
            {
                throw new Exception("Error when recover size of image", ex);
            }
            try
            {
                // Both a NULL column and a zero-length blob give a null image.
                if (size == 0) info.bgImage = null;
                else
                {
                    info.bgImage = new byte[size];
                    dr.GetBytes(1, 0, info.bgImage, 0, info.bgImage.Length);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error when recover image", ex);
            }
            // driver is read without a NULL check, while ip falls back to null and port to 0.
            // CreateOrUpdate stores a null ip as empty text, so such a value reads back as empty
            // rather than null.
            info.driver = dr.GetString(0);
            info.ip = dr.IsDBNull(2) ? null : dr.GetString(2);
            info.port = dr.IsDBNull(3) ? 0 : dr.GetInt32(3);
            dr.Close();

            return info;
        }

        public bool CreateOrUpdate(VTInfo info)
        {
            SQLiteCommand cmd = null;
            try
            {
                cmd = conn.CreateCommand();
                // Without an image, bg_img is left out of the insert. When the insert replaces a
                // row because of a key conflict, SQLite deletes the old row first, so an existing
                // image is not carried over and the column takes its default; UpdateNotBackground
                // keeps the image instead.
                if (info.bgImage == null)
                    cmd.CommandText = string.Format("INSERT OR REPLACE INTO vt(id, driver, ip, port) VALUES ({0}, @driver, @ip, {1})", info.id, info.port);
                else
                {
                    // SQLite accepts : as well as @ as a parameter prefix; the image parameter is
                    // added unprefixed and bound to the byte array.
                    cmd.CommandText = string.Format("INSERT OR REPLACE INTO vt(id, driver, ip, port, bg_img) VALUES ({0}, @driver, @ip, {1}, :image)", info.id, info.port);
                    SQLiteParameter param = new SQLiteParameter("image");
                    param.DbType = DbType.Object;
                    param.Value = info.bgImage;
                    cmd.Parameters.Add(param);
                }
                cmd.Parameters.AddWithValue("driver", info.driver ?? "");
                cmd.Parameters.AddWithValue("ip", info.ip ?? "");

                // True when at least one row changed.
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                if (cmd != null)
                    throw new Exception("Error while executing command [" + cmd.CommandText + "]", ex);
                throw new Exception("Error while creating command object", ex);
            }
        }
        /// <summary>
        /// Rewrites the row of this terminal's id and leaves its image as it is.
        /// </summary>
        public bool UpdateNotBackground(VTInfo info)
        {
            SQLiteCommand cmd = null;
            try
            {
                cmd = conn.CreateCommand();
                // Unlike CreateOrUpdate, this writes nothing when no row has the id, and returns
                // false.
                cmd.CommandText = "UPDATE vt SET id=" + info.id.ToString() + ", driver=@driver, ip=@ip, port=" + info.port.ToString() + " WHERE id = @id";
                cmd.Parameters.AddWithValue("id", info.id);
                cmd.Parameters.AddWithValue("driver", info.driver ?? "");
                cmd.Parameters.AddWithValue("ip", info.ip ?? "");
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                if (cmd != null)
                    throw new Exception("Error while executing command [" + cmd.CommandText + "]", ex);
                throw new Exception("Error while creating command object", ex);
            }
        }
    }
}
