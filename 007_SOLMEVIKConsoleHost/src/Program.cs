using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SOLMEVIKConsoleHost
{
    class Program
    {
        static void Main(string[] args)
        {
            String contentFolder = "C:\\ProgramData\\calraRix\\SOLMEVIKConsoleHost";
            if (!Directory.Exists(contentFolder))
                Directory.CreateDirectory(contentFolder);
            contentFolder = "C:\\ProgramData\\calraRix\\eHVT";
            if (!Directory.Exists(contentFolder))
                Directory.CreateDirectory(contentFolder);

            bool instanceCountOne = (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1);
            if (instanceCountOne)
            {
                SOLMEVIKConsoleHost svc = new SOLMEVIKConsoleHost();
                
                svc.Open();

                WebSocket ws = new WebSocket();
                ws.StartWebSocket();
            }
            else
            {
                var warning = "This application is already started.";
                MessageBox.Show(warning, "SOLMEVIKConsoleHost", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Environment.Exit(1);
            }
        }
    }
}
