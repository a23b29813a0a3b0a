using System.IO;
using Xunit;

namespace Tests
{
    public class WindowsServiceTests
    {
        [Fact]
        public void ServiceOpensTheEndpointsUnderMonoServiceAndStopsCleanly()
        {
            Touch.Fresh();
            string lockFile = Path.Combine(Touch.Dir, "service.lock");
            // The launcher returns before the service is listening, so readiness is polled on all
            // four ports.
            Host.Run("mono-service", "-l:" + lockFile, Path.Combine(Host.Repo, "SOLMEVIKWindowsService/bin/Debug/net48/SOLMEVIKWindowsService.exe")).WaitForExit();
            Touch.WaitFor(() => Host.Listening(8888) && Host.Listening(8889) && Host.Listening(8890) && Host.Listening(4649), 30000);
            Assert.Equal(1, Host.Client().IsAlive(Host.Client().GetRemoteDevice("driver=vtlite")));

            string pid = File.ReadAllText(lockFile).Trim();
            // A plain kill sends SIGTERM, which gives the service the chance to remove its lock
            // file and close its ports.
            System.Diagnostics.Process.Start("kill", pid).WaitForExit();
            Touch.WaitFor(() => !Directory.Exists("/proc/" + pid), 20000);
            Assert.False(File.Exists(lockFile));
            Assert.False(Host.Listening(8889) || Host.Listening(8890));
        }
    }
}
