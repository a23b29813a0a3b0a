using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SOLMEVIKConsoleHost
{
    class Program
    {
        /// <summary>
        /// Mono names every other process after the runtime, so another instance of this program
        /// is found by the program in its command line.
        /// </summary>
        static bool RunsUnderMonoElsewhere()
        {
            string exe = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                // On Windows /proc does not exist, so every process is skipped and this returns
                // false.
                string cmdline = "/proc/" + p.Id + "/cmdline";
                // This process is skipped because its own command line always names this program.
                if (p.Id == self || !File.Exists(cmdline))
                    continue;
                // The fields are NUL-separated, and the trailing NUL leaves an empty last entry.
                string[] args = File.ReadAllText(cmdline).Split('\0');
                if (Path.GetFileName(args[0]).StartsWith("mono") && Array.Exists(args, a => Path.GetFileName(a) == exe))
                    return true;
            }
            return false;
        }

        static void Main(string[] args)
        {
            String contentFolder = "C:\\ProgramData\\calraRix\\SOLMEVIKConsoleHost";
            if (!Directory.Exists(contentFolder))
                Directory.CreateDirectory(contentFolder);
            contentFolder = "C:\\ProgramData\\calraRix\\eHVT";
            if (!Directory.Exists(contentFolder))
                Directory.CreateDirectory(contentFolder);

            // The count includes this process, so 1 means no other process has the same name.
            bool instanceCountOne = (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1)
                && !RunsUnderMonoElsewhere();
            if (instanceCountOne)
            {
                SOLMEVIKConsoleHost svc = new SOLMEVIKConsoleHost();
                
                svc.Open();

                WebSocket ws = new WebSocket();
                ws.StartWebSocket();

                // The services run on background threads: the console host lives until it is ended.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            else
            {
                MessageBox.Show("This application is already started.", "SOLMEVIKConsoleHost", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Environment.Exit(1);
            }
        }
    }
}
