using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The stand-in reader's touch folder and the virtual terminal's database, fresh for each test.
    /// </summary>
    public static class Touch
    {
        public static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "calraRix\\Data", "vt.db");

        public static string Dir = Path.Combine(Path.GetTempPath(), "touches-" + Guid.NewGuid().ToString("N"));

        public static void Fresh(bool connected = true)
        {
            NoAmbientTransaction();
            // With their journals, which a killed host may leave behind.
            string data = Path.GetDirectoryName(DbPath);
            if (Directory.Exists(data))
                foreach (var db in Directory.GetFiles(data, "*.db*"))
                    File.Delete(db);
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            if (connected) Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("STUB_TOUCH_DIR", Dir);
        }

        public static void Drop(string kind, string text)
        {
            string tmp = Path.Combine(Dir, Guid.NewGuid().ToString("N"));
            File.WriteAllText(tmp, text);
            File.Move(tmp, tmp + "." + kind);
        }

        public static void Finger(string finger) { Drop("finger", finger); }

        public static string Template(string finger)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(finger));
        }

        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                Assert.True(waited < ms, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Mono's WCF client leaves an ambient transaction on the thread, and a SQLite connection
        /// opened there would enlist in it.
        /// </summary>
        public static void NoAmbientTransaction()
        {
            System.Transactions.Transaction.Current = null;
        }

        public static SQLiteConnection Db()
        {
            NoAmbientTransaction();
            var conn = new SQLiteConnection("Data Source=" + DbPath + ";");
            conn.Open();
            return conn;
        }
    }
}
