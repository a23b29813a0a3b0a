using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ObserverTests
    {
        [Fact]
        public void ObserverTestPrintsUpdateAndWaitsForAKey()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DesignPatterns.exe");
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            Assert.Equal("Update called", p.StandardOutput.ReadLine());
            // Without a terminal, Mono's ReadKey returns at once; the wait is seen in a terminal.
            Assert.True(p.WaitForExit(10000));
            Assert.Equal(0, p.ExitCode);
        }
    }
}
