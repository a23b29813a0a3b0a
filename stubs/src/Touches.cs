// Stand-in for a reader's sensor: the touches that the stand-in devices read.
using System;
using System.IO;
using System.Linq;

namespace Stubs
{
    /// <summary>
    /// A stand-in reader is connected while the folder named by the environment variable
    /// STUB_TOUCH_DIR exists. Each file NAME.finger dropped there is one finger on the reader (its
    /// text is the finger), each NAME.card one card swipe (its text is the card number). A file
    /// is consumed by the reader that takes it.
    /// </summary>
    public static class Touches
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("STUB_TOUCH_DIR"); }
        }

        public static bool Connected
        {
            get { return !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder); }
        }

        /// <summary>
        /// The text of the oldest touch of this kind ("finger" or "card"), or null when there is
        /// none.
        /// </summary>
        public static string Take(string kind)
        {
            if (!Connected) return null;
            foreach (var file in new DirectoryInfo(Folder).GetFiles("*." + kind).OrderBy(f => f.LastWriteTimeUtc))
            {
                string taken = file.FullName + ".taken";
                try { File.Move(file.FullName, taken); }
                catch (IOException) { continue; }
                string text = File.ReadAllText(taken).Trim();
                File.Delete(taken);
                return text;
            }
            return null;
        }
    }
}
