using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DalbeNix;
using IxriTec.Core;
using WebSocketSharp;
using Xunit;

namespace Tests
{
    public class ServiceTests : IClassFixture<Host>
    {
        /// <summary>
        /// The duplex client needs a callback object, but this test asserts only on return values
        /// and ignores every notification.
        /// </summary>
        class NoCallbacks : IWebClient
        {
            public void NotifyIdentification(string userID) { }
            public void NotifyEnrollingSuccess(string template) { }
            public void NotifyEnrollingProgress() { }
            public void NotifyNewEvents() { }
        }

        IWebService svc = Host.Client();
        RemoteDevice vt;

        public ServiceTests(Host host)
        {
            // xUnit builds a new instance per test, so every test starts with no users on the
            // shared host's terminal.
            vt = svc.GetRemoteDevice("driver=vtlite");
            svc.DeleteAllUsers(vt);
        }

        internal static Fingerprints[] Finger(string finger)
        {
            return new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { Touch.Template(finger) } } };
        }

        [Fact]
        public void DeviceContractsAndLiveness()
        {
            Assert.Equal("driver=vtlite", vt.ID);
            var contracts = svc.GetImplementedInterfaces(vt);
            foreach (var c in new[] { "IVT", "IScannerDevice", "IStoreDevice", "IDisplayDevice", "ILoggerDevice", "IMatcherUsingDevice", "IAvailableDevice" })
                Assert.Contains(c, contracts);
            // IsAlive over the service returns an int, and 1 means the terminal answered.
            Assert.Equal(1, svc.IsAlive(vt));
        }

        [Fact]
        public void Users()
        {
            svc.CreateUser(vt, new User { ID = "1", Name = "Ann", Enabled = true, Password = "pw" }, Finger("ann"));
            svc.CreateUser(vt, new User { ID = "2", Name = "Bob" }, Finger("bob"));
            Assert.Equal("Ann", svc.GetUser(vt, "1").Name);
            // The administration client's login: the password is compared on the service.
            var login = svc.Login(vt, "1", "pw");
            Assert.Equal("Ann", login.Name);
            // The login result never carries the password back to the client.
            Assert.Null(login.Password);
            // A failed login returns a user with a null ID, not a null user.
            Assert.Null(svc.Login(vt, "1", "wrong").ID);
            // A creation that fails reaches the caller.
            Assert.Throws<FaultException>(() => svc.CreateUser(new RemoteDevice { ID = "driver=nosuch" }, new User { ID = "3" }, Finger("cid")));
            Assert.Equal(new[] { "1", "2" }, svc.GetUsers(vt).Select(u => u.ID).OrderBy(i => i));
            Assert.Equal(2, svc.GetUsersCount(vt));
            // Finger gives one template per user, so two users give two templates.
            Assert.Equal(2, svc.GetTemplatesCount(vt));
            Assert.Equal(Touch.Template("bob"), svc.GetUserFingerprints(vt, "2")[0].Templates[0]);
            // An unknown id gives a user with a null ID, not null.
            Assert.Null(svc.GetUser(vt, "9").ID);
            svc.DeleteUser(vt, "1");
            Assert.Equal(1, svc.GetUsersCount(vt));
            svc.DeleteAllUsers(vt);
            Assert.Empty(svc.GetUsers(vt));
        }

        [Fact]
        public void Schedules()
        {
            // Schedules are not cleared by the constructor, so this test clears them itself.
            svc.DeleteAllSchedules(vt);
            var day = new SchedulingDay { Day = 1, Times = new[] { new TimeSegment { StartTime = 800, EndTime = 1400 } } };
            svc.CreateSchedule(vt, new Schedule { ID = 4, Name = "morning", Days = new[] { day } });
            svc.CreateSchedule(vt, new Schedule { ID = 5, Name = "evening", Days = new[] { day } });
            var schedules = svc.GetSchedules(vt);
            // Each string is ID, Name, first day and first segment's EndTime, e.g. 4, "morning",
            // 1, 1400 gives "4morning11400".
            Assert.Equal(new[] { "4morning11400", "5evening11400" }, schedules.Select(s => s.ID + s.Name + s.Days[0].Day + s.Days[0].Times[0].EndTime));
            svc.CreateUser(vt, new User { ID = "1", Name = "Ann" }, Finger("ann"));
            svc.SetUserSchedule(vt, "1", 5);
            Assert.Equal(5, svc.GetUserSchedule(vt, "1"));
            svc.DeleteSchedule(vt, 4);
            Assert.Equal(5, svc.GetSchedules(vt).Single().ID);
            svc.DeleteAllSchedules(vt);
            Assert.Empty(svc.GetSchedules(vt));
        }

        [Fact]
        public void Display()
        {
            svc.SetBackground(vt, new byte[] { 7 });
            // User "1" was never created in this test, so user info is stored even for an id with
            // no user.
            svc.SetUserInfo(vt, "1", "Sales", "Hi", 4, new byte[] { 1, 2 });
            string dept = null, message = null; int duration = 0; byte[] image = null;
            Assert.True(svc.GetUserInfo(vt, "1", ref dept, ref message, ref duration, ref image));
            Assert.Equal("Sales|Hi|4|2", dept + "|" + message + "|" + duration + "|" + image.Length);

            // Cleared first so the count of 2 below counts only these two events.
            svc.DeleteAllEvents(vt);
            svc.SetEvent(vt, 1, new Event { enabled = true, message = "In" });
            svc.SetEvents(vt, new[] { new EventRecord(2, new Event { message = "Out" }) });
            Assert.Equal("In", svc.GetEvent(vt, 1).message);
            Assert.Equal(2, svc.GetEvents(vt).Length);
            Assert.True(svc.DeleteEvent(vt, 1));
            Assert.Equal(2, svc.GetEvents(vt).Single().Key);
            Assert.True(svc.DeleteAllEvents(vt));
            Assert.Empty(svc.GetEvents(vt));
        }

        [Fact]
        public void LogAndClock()
        {
            svc.ClearLog(vt);
            var t = new DateTime(2026, 1, 2, 3, 4, 5);
            svc.RecordLog(vt, new LogItem { IDUser = "1", WorkCode = 2, Time = t, Access = true });
            var log = svc.GetLog(vt).Single();
            // The time is compared through its string form, so it must come back to the second.
            Assert.Equal("1|2|" + t + "|True", log.IDUser + "|" + log.WorkCode + "|" + log.Time + "|" + log.Access);
            svc.ClearLog(vt);
            Assert.Empty(svc.GetLog(vt));
            svc.SetTime(vt, t);
            // GetTime stays within a minute of the local clock after SetTime, so the set value is
            // not what is read back.
            Assert.True((DateTime.Now - svc.GetTime(vt)).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void ScanningStateVerifyAndIdentify()
        {
            svc.CreateUser(vt, new User { ID = "3", Name = "Ann" }, Finger("ann-left-thumb"));
            // Cancelled first so the state checks start from Idle whatever an earlier test left
            // running.
            svc.CancelScan(vt);
            svc.Scan(vt);
            Assert.True(svc.IsScanning(vt));
            Assert.Equal(ScanMode.Verification, svc.GetScanMode(vt));
            // GetScanState returns the OldScanState value as an int.
            Assert.Equal((int)OldScanState.ScanningForVerification, svc.GetScanState(vt));
            svc.CancelScan(vt);
            Assert.False(svc.IsScanning(vt));
            Assert.Equal((int)OldScanState.Idle, svc.GetScanState(vt));

            svc.Scan(vt);
            Touch.Finger("ann-left-thumb");
            // The scan result arrives asynchronously, so the test waits until the last user id is
            // set.
            Touch.WaitFor(() => svc.ReadLastScanUserId(vt) == "3");
            Assert.Equal(Touch.Template("ann-left-thumb"), svc.ReadLastScanTemplate(vt));
            Assert.Equal(ScanResult.Success, svc.GetLastScanResult(vt));

            var ex = Host.ClientEx(new NoCallbacks());
            var device = ex.GetRemoteDevice("driver=vtlite");
            Assert.True(ex.Verify(device, "3", Touch.Template("ann-left-thumb")));
            Assert.False(ex.Verify(device, "3", Touch.Template("someone else")));
            Assert.Equal("3", ex.Identify(device, Touch.Template("ann-left-thumb")));
            // Identify returns null when no user matches.
            Assert.Null(ex.Identify(device, Touch.Template("someone else")));
            ((System.ServiceModel.ICommunicationObject)ex).Abort();
        }

        [Fact]
        public void MonitorBroadcastsToEveryClient()
        {
            var got = new List<string>();
            // Both clients connect to the same path, and a message from one reaches both, the
            // sender included.
            var a = new WebSocket("ws://127.0.0.1:4649/Monitoring");
            var b = new WebSocket("ws://127.0.0.1:4649/Monitoring");
            a.OnMessage += (s, e) => { lock (got) got.Add("a:" + e.Data); };
            b.OnMessage += (s, e) => { lock (got) got.Add("b:" + e.Data); };
            a.Connect(); b.Connect();
            a.Send("{\"user\":\"1\"}");
            Touch.WaitFor(() => got.Count == 2);
            // Sorted because the order in which the two clients receive the message is not fixed.
            Assert.Equal(new[] { "a:{\"user\":\"1\"}", "b:{\"user\":\"1\"}" }, got.OrderBy(s => s));
            a.Close(); b.Close();
        }

        [Fact]
        public void SecondConsoleHostSaysItIsAlreadyStartedAndExitsWithOne()
        {
            // The second host shows a message box, so it gets a virtual display of its own on :42.
            var display = Process.Start("Xvfb", ":42");
            try
            {
                Environment.SetEnvironmentVariable("DISPLAY", ":42");
                var second = Host.Run("mono", Host.ConsoleHost);
                // Its message box, captioned SOLMEVIKConsoleHost, is answered with Return.
                bool answered = false;
                // Up to 60 rounds of a 500 ms wait, about 30 s, each trying to press Return in the
                // box.
                for (int i = 0; i < 60 && !second.WaitForExit(500); i++)
                {
                    var xdotool = Process.Start("xdotool", "search --name ^SOLMEVIKConsoleHost$ windowfocus --sync key Return");
                    xdotool.WaitForExit();
                    // xdotool exits with 0 only when it found the window and sent the key.
                    answered |= xdotool.ExitCode == 0;
                }
                Assert.True(answered && second.HasExited);
                // A second console host exits with code 1 once its message is answered.
                Assert.Equal(1, second.ExitCode);
            }
            finally { Process.Start("kill", display.Id.ToString()).WaitForExit(); display.WaitForExit(); }
        }
    }
}
