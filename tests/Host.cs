using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using DalbeNix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The console host started from its build folder, as the README starts it, on a new terminal
    /// database and the test touch folder.
    /// </summary>
    public class Host : IDisposable
    {
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string ConsoleHost = Path.Combine(Repo, "SOLMEVIKConsoleHost/bin/Debug/net48/SOLMEVIKConsoleHost.exe");
        public Process Process;

        public Host()
        {
            Touch.Fresh();
            Start();
        }

        /// <summary>Starts the host again on the databases it has, after Dispose.</summary>
        public void Start()
        {
            Process = Run("mono", ConsoleHost);
            Touch.WaitFor(() => Listening(8889) && Listening(4649), 30000);
        }

        /// <summary>A program started in the folder of its last argument, on the test touch folder.</summary>
        public static Process Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program, string.Join(" ", args))
            { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(args[args.Length - 1]) };
            start.EnvironmentVariables["STUB_TOUCH_DIR"] = Touch.Dir;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        public static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public static IWebService Client()
        {
            return new ChannelFactory<IWebService>(new BasicHttpBinding(), "http://127.0.0.1:8888/TelveMex").CreateChannel();
        }

        public static IWebServiceEx ClientEx(IWebClient callbacks, string address = "net.tcp://127.0.0.1:8889/TelveMexEx")
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            return new DuplexChannelFactory<IWebServiceEx>(new InstanceContext(callbacks), binding, address).CreateChannel();
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
            Process.WaitForExit();
        }
    }
}
