/*
 * Counts the rows of the template table over a connection the caller supplies.
 */
using System.Data.SQLite;

namespace IxriTec.Aldario.FENMETRO
{
    public class TemplateCtrl
    {
        SQLiteConnection conn;

        public TemplateCtrl(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        public int GetCount()
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM template";
            SQLiteDataReader dr = cmd.ExecuteReader();
            int count = 0;
            // count stays 0 if no row is read.
            if (dr.Read()) count = dr.GetInt32(0);
            dr.Close();
            return count;
        }
    }
}
