/*
 * Stores and reads fingerprint templates in the fp table, one row per user, finger and format,
 * over a connection the caller supplies. Create writes only the first template of a Fingerprints
 * value. Both Get overloads rebuild each found row as a value holding one template with Count 1.
 * Format is written as the enum's text and matched by that same text, so callers of Get pass the
 * enum's name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using IxriTec.Core;

namespace IxriTec.Aldario.FENMETRO
{
    public class FingerprintCtrl
    {
        /// <summary>
        /// Supplied by the caller; this class never opens or closes it.
        /// </summary>
        SQLiteConnection conn;

        public FingerprintCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        public bool Create(string user_id, FingerprintFormat format, Fingerprints fps)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            // With no templates the method returns false without running the insert.
            if (fps.Templates == null || fps.Templates.Length == 0) return false;
            cmd.CommandText = "INSERT INTO fp (user_id, finger, format, template) VALUES (@user_id, @finger, @format, @template)";
            cmd.Parameters.AddWithValue("user_id", user_id ?? "");
            cmd.Parameters.AddWithValue("finger", fps.Finger);
            cmd.Parameters.AddWithValue("format", format.ToString());
            // Only the first template is written and any further entries are ignored; a null first
            // entry is stored as an empty string.
            cmd.Parameters.AddWithValue("template", fps.Templates[0] ?? "");
            // True only when exactly one row was inserted.
            return cmd.ExecuteNonQuery() == 1;
        }

        public Fingerprints[] Get(string user_id, string format)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT finger, format, template FROM fp WHERE user_id=@user_id AND format=@format";
            cmd.Parameters.AddWithValue("user_id", user_id ?? "");
            cmd.Parameters.AddWithValue("format", format ?? "");
            SQLiteDataReader dr = cmd.ExecuteReader();
            List<Fingerprints> fpList = new List<Fingerprints>();
            while (dr.Read())
            {
                Fingerprints fp = new Fingerprints();
                fp.Finger = dr.GetInt32(0);
                fp.Count = 1;
                // Finger comes from column 0 and the template from column 2.
                fp.Templates = new string[] { dr.GetString(2) };
                fpList.Add(fp);
            }
            dr.Close();

            return fpList.ToArray();
        }

        public Fingerprints Get(string user_id, int finger, string format)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT template FROM fp WHERE user_id=@user_id AND finger=" + finger.ToString() + " AND format=@format";
            cmd.Parameters.AddWithValue("user_id", user_id ?? "");
            cmd.Parameters.AddWithValue("format", format ?? "");
            SQLiteDataReader dr = cmd.ExecuteReader();
            Fingerprints fp = new Fingerprints();
            // Only the first matching row is read; with none, the returned value keeps the
            // defaults of a new Fingerprints.
            if (dr.Read())
            {
                fp.Finger = finger;
                fp.Count = 1;
                fp.Templates = new string[] { dr.GetString(0) };
            }
            dr.Close();

            return fp;
        }

    }
}
