using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxriTec.Aldario.FENMETRO;
using IxriTec.Aldario.FENMETRO.VTCore;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test gets a fresh database and a newly started terminal.
    /// </summary>
    public class VirtualTerminalTests : IDisposable
    {
        VirtualTerminal vt;

        public VirtualTerminalTests()
        {
            Touch.Fresh();
            vt = new VirtualTerminal();
        }

        public void Dispose()
        {
            vt.Dispose();
        }

        static Fingerprints[] Fingers(params string[] fingers)
        {
            // A finger's number is its position in the list, e.g. Fingers("a0", "a1") gives
            // fingers 0 and 1.
            return fingers.Select((f, i) => new Fingerprints { Finger = i, Count = 1, Templates = new[] { Touch.Template(f) } }).ToArray();
        }

        static User NewUser(string id, string name)
        {
            // The card is "c" plus the id, e.g. "c1" for user 1.
            return new User { ID = id, Name = name, Enabled = true, SecurityLevel = User.SecurityLevels.ADMINISTRATOR, Card = "c" + id };
        }

        [Fact]
        public void FirstStartStoresTheConnectedDriverAndTheNextReusesIt()
        {
            // The terminal is disposed before the row is read, and the first start has stored the
            // connected driver "dp".
            vt.Dispose();
            using (var conn = Touch.Db())
                Assert.Equal("dp", new VTInfoCtrl(conn).Get(0).driver);
            using (vt = new VirtualTerminal())
                Assert.True(vt.IsAlive());

            // With nothing connected, no driver loads and the constructor throws.
            Touch.Fresh(connected: false);
            var e = Assert.Throws<Exception>(() => new VirtualTerminal());
            Assert.Equal("Error while loading VTImpl", e.Message);
        }

        [Fact]
        public void AProxyToAStoppedHostFallsThroughToTheNextDriver()
        {
            vt.Dispose();
            ProxyTests.UseProxy();
            using (vt = new VirtualTerminal())
                Assert.True(vt.IsAlive());
            using (var conn = Touch.Db())
                Assert.Equal("dp", new VTInfoCtrl(conn).Get(0).driver);
        }

        [Fact]
        public void UsersAndFingerprints()
        {
            vt.CreateUser(NewUser("1", "Ann"), Fingers("ann-thumb", "ann-index"));
            vt.CreateUsers(new[] { NewUser("2", "Bob") }, new[] { Fingers("bob-thumb") });

            var ann = vt.GetUser("1");
            Assert.Equal("Ann", ann.Name);
            Assert.True(ann.Enabled);
            Assert.Equal(User.SecurityLevels.ADMINISTRATOR, ann.SecurityLevel);
            Assert.Equal("c1", ann.Card);
            Assert.Equal(new[] { "1", "2" }, vt.GetUsers().Select(u => u.ID).OrderBy(i => i));
            Assert.Equal(new[] { Touch.Template("ann-thumb"), Touch.Template("ann-index") },
                vt.GetUserFingerprints("1").OrderBy(f => f.Finger).Select(f => f.Templates[0]));
            Assert.Equal(2, vt.GetUsersCount());
            // Ann has two templates and Bob one, so 3; deleting Ann leaves 1.
            Assert.Equal(3, vt.GetTemplatesCount());
            Assert.Null(vt.GetUser("nobody").ID);

            Assert.True(vt.DeleteUser("1"));
            // Deleting an id that is already gone returns false.
            Assert.False(vt.DeleteUser("1"));
            Assert.Equal(1, vt.GetUsersCount());
            Assert.Equal(1, vt.GetTemplatesCount());
            Assert.True(vt.DeleteAllUsers());
            Assert.Empty(vt.GetUsers());
            Assert.Equal(0, vt.GetTemplatesCount());
        }

        static Schedule NewSchedule(int id, string name, short start)
        {
            // Monday has two segments and Friday one, e.g. start 800 gives 800-900 and 1000-1100
            // on Monday and 800-850 on Friday.
            var days = new[] {
                new SchedulingDay { Day = (int)Schedule.DAYS.MONDAY, Times = new[] {
                    new TimeSegment { StartTime = start, EndTime = (short)(start + 100) },
                    new TimeSegment { StartTime = (short)(start + 200), EndTime = (short)(start + 300) } } },
                new SchedulingDay { Day = (int)Schedule.DAYS.FRIDAY, Times = new[] {
                    new TimeSegment { StartTime = start, EndTime = (short)(start + 50) } } } };
            return new Schedule { ID = id, Name = name, Days = days };
        }

        static string Text(Schedule s)
        {
            // Flattens a schedule to ID, Name, then "|day" and ":start-end" per segment, so days
            // and segments are compared in order.
            return s.ID + s.Name + string.Concat(s.Days.Select(d => "|" + d.Day + string.Concat(d.Times.Select(t => ":" + t.StartTime + "-" + t.EndTime))));
        }

        [Fact]
        public void Schedules()
        {
            Assert.Empty(vt.GetSchedules());
            var created = new[] { NewSchedule(1, "day", 800), NewSchedule(2, "night", 2000) };
            foreach (var s in created) vt.CreateSchedule(s);
            // GetSchedules returns the schedules in creation order with every day and segment.
            Assert.Equal(created.Select(Text), vt.GetSchedules().Select(Text));

            vt.CreateUser(NewUser("1", "Ann"), Fingers("ann"));
            // A user with no schedule reads back as -1.
            Assert.Equal(-1, vt.GetUserSchedule("1"));
            vt.SetUserSchedule("1", 2);
            Assert.Equal(2, vt.GetUserSchedule("1"));

            // Deleted rows of every day and segment stay deleted when later schedules reuse their ids.
            vt.DeleteSchedule(2);
            var later = NewSchedule(3, "late", 1000);
            vt.CreateSchedule(later);
            Assert.Equal(new[] { Text(created[0]), Text(later) }, vt.GetSchedules().Select(Text));
            vt.DeleteAllSchedules();
            Assert.Empty(vt.GetSchedules());
            // Id 2 is reused after DeleteAll, and no days or segments of the deleted id 2 come
            // back with it.
            vt.CreateSchedule(created[1]);
            Assert.Equal(new[] { Text(created[1]) }, vt.GetSchedules().Select(Text));
            using (var conn = Touch.Db())
                Assert.Equal(Text(created[1]), Text(new ScheduleCtrl(conn).Get(2)));
        }

        [Fact]
        public void Display()
        {
            int newEvents = 0;
            // Each SetEvent or SetEvents call raises NewEvents once, so the three events below
            // give 2.
            vt.NewEvents += d => newEvents++;

            vt.SetBackground(new byte[] { 1, 2, 3 });
            using (var conn = Touch.Db())
                Assert.Equal(new byte[] { 1, 2, 3 }, new VTInfoCtrl(conn).Get(0).bgImage);

            vt.SetUserInfo("1", "Sales", "Hello", 5, new byte[] { 9 });
            string dept = null, message = null; int duration = 0; byte[] image = null;
            Assert.True(vt.GetUserInfo("1", ref dept, ref message, ref duration, ref image));
            Assert.Equal(new object[] { "Sales", "Hello", 5, new byte[] { 9 } }, new object[] { dept, message, duration, image });
            // A user without stored info makes GetUserInfo return false.
            Assert.False(vt.GetUserInfo("2", ref dept, ref message, ref duration, ref image));

            vt.SetEvent(1, new Event { enabled = true, message = "In", relay = true });
            vt.SetEvents(new[] { new EventRecord(2, new Event { enabled = false, message = "Out" }), new EventRecord(3, new Event { enabled = true, message = "Lunch" }) });
            Assert.Equal(2, newEvents);
            var e1 = vt.GetEvent(1);
            Assert.True(e1.enabled && e1.relay);
            Assert.Equal("In", e1.message);
            // A key with no event gives null.
            Assert.Null(vt.GetEvent(9));
            Assert.Equal(new[] { "1In", "2Out", "3Lunch" }, vt.GetEvents().Select(r => r.Key + r.Event.message).OrderBy(s => s));

            // Another terminal's events on the same database are not this terminal's to delete.
            using (var conn = Touch.Db())
            {
                // VTInfo id 1 is a different terminal on the same database, using the same event
                // key 2 as this terminal.
                var other = new VT_DisplayDevice(conn, new VTInfo { id = 1 });
                other.SetEvent(2, new Event { message = "Other" });
                Assert.True(vt.DeleteEvent(2));
                // Only this terminal's event 2 is gone, so events 1 and 3 remain.
                Assert.Equal(2, vt.GetEvents().Length);
                Assert.True(vt.DeleteAllEvents());
                Assert.Empty(vt.GetEvents());
                Assert.Equal("Other", other.GetEvent(2).message);
            }
        }

        [Fact]
        public void Log()
        {
            var selections = new List<string>();
            // SelectionEvents is raised once for each RecordLog call.
            vt.SelectionEvents += (s, user, code, time, ok) => selections.Add(user + code + ok);
            var t = new DateTime(2026, 3, 4, 5, 6, 7);
            vt.RecordLog(new LogItem { IDUser = "1", WorkCode = 3, Time = t, Access = true });
            // 0xFFFF is kept whole and reads back as 65535.
            vt.RecordLog(new LogItem { IDUser = "2", WorkCode = 0xFFFF, Time = t.AddHours(1), Access = false });

            using (var conn = Touch.Db())
            {
                // Another terminal's log on the same database.
                var other = new VT_LoggerDevice(conn, new VTInfo { id = 1 });
                other.RecordLog(new LogItem { IDUser = "3", Time = t });
                // The other terminal's record does not show in this terminal's log.
                var log = vt.GetLog();
                Assert.Equal(new[] { "1" + 3 + t + true, "2" + 0xFFFF + t.AddHours(1) + false },
                    log.Select(l => l.IDUser + l.WorkCode + l.Time + l.Access));
                Assert.Equal(new[] { "13True", "265535False" }, selections);
                vt.ClearLog();
                Assert.Empty(vt.GetLog());
                Assert.Equal("3", other.GetLog().Single().IDUser);
            }
        }

        [Fact]
        public void VerificationScanIdentifiesTheTouchedUser()
        {
            vt.CreateUser(NewUser("7", "Ann"), Fingers("ann-thumb"));
            var scanned = new List<string>();
            vt.Scanned += (s, id) => { lock (scanned) scanned.Add(id); };

            vt.StartScan(ScanMode.Verification);
            Assert.True(vt.IsRunning());
            Touch.Finger("ann-thumb");
            Touch.WaitFor(() => scanned.Count == 1);
            Assert.Equal("7", scanned[0]);
            Assert.Equal("7", vt.GetLastUser());
            Assert.Equal(ScanResult.Success, vt.GetLastResult());
            Assert.True(vt.Verify("7", vt.GetLastTemplate()));

            vt.StartScan(ScanMode.Verification);
            Touch.Finger("stranger");
            Touch.WaitFor(() => scanned.Count == 2);
            // An unmatched scan raises Scanned with "-1", while Identify below returns null.
            Assert.Equal("-1", scanned[1]);
            Assert.Null(vt.Identify(vt.GetLastTemplate()));
            Assert.False(vt.Verify("7", vt.GetLastTemplate()));
        }

        [Fact]
        public void EnrolmentTemplateIdentifiesTheUserOnceStored()
        {
            var results = new List<ScanResult>();
            // Scanned is raised after every enrolment step too, so each step's result is
            // collected.
            vt.Scanned += (s, id) => { lock (results) results.Add(vt.GetLastResult()); };
            vt.StartScan(ScanMode.Enrollment);
            // Enrolment takes four touches: Enroll1, Enroll2 and Enroll3, then Success.
            for (int i = 0; i < 4; i++) Touch.Finger("new-thumb");
            Touch.WaitFor(() => results.Count == 4);
            Assert.Equal(new[] { ScanResult.Enroll1, ScanResult.Enroll2, ScanResult.Enroll3, ScanResult.Success }, results.ToArray());
            string template = vt.GetLastTemplate();

            vt.CreateUser(NewUser("5", "New"), new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { template } } });
            vt.StartScan(ScanMode.Verification);
            Touch.Finger("new-thumb");
            Touch.WaitFor(() => results.Count == 5);
            Assert.Equal("5", vt.GetLastUser());
        }

        /// <summary>
        /// Update takes no argument, so the change is read from the notifier's LastFPChange.
        /// </summary>
        class Recorder : IVT_DBChangesObserver
        {
            public VT_DBChangesNotifier Notifier;
            public List<string> Changes = new List<string>();
            public void Update()
            {
                var c = Notifier.LastFPChange;
                lock (Changes) Changes.Add(c.ChangeType + " " + c.UserID + " " + c.Finger + " " + c.Format);
            }
        }

        [Fact]
        public void NotifierReportsFingerprintRowChangesExceptWhileStopped()
        {
            using (var conn = Touch.Db())
            using (var notifier = new VT_DBChangesNotifier(conn))
            {
                var store = new VT_StoreDevice(conn, FingerprintFormat.DP);
                var recorder = new Recorder { Notifier = notifier };
                notifier.Attach(recorder);

                // Writes made while the notifier is stopped are not reported, so user 1 never
                // appears below.
                notifier.Stop();
                store.CreateUser(NewUser("1", "Own"), Fingers("own"));
                notifier.Start();
                store.CreateUser(NewUser("2", "Ann"), Fingers("a0", "a1"));
                // A raw SQL update made outside the store is reported as well.
                new System.Data.SQLite.SQLiteCommand("UPDATE fp SET template = 'x' WHERE user_id = '2' AND finger = 1", conn).ExecuteNonQuery();
                // Deleting a user gives one delete for each of its fingerprint rows.
                store.DeleteUser("2");
                Touch.WaitFor(() => recorder.Changes.Count == 5);
                Assert.Equal(new[] { "insert 2 0 DP", "insert 2 1 DP", "update 2 1 DP", "delete 2 0 DP", "delete 2 1 DP" }, recorder.Changes);

                notifier.Detach(recorder);
                store.CreateUser(NewUser("3", "Bob"), Fingers("b"));
                // After Detach, 600 ms gives time for a notification that must not arrive.
                System.Threading.Thread.Sleep(600);
                Assert.Equal(5, recorder.Changes.Count);
            }
        }

        [Fact]
        public void DpTestMainPrintsTheTemplateOfATouchedFinger()
        {
            vt.Dispose();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxriTecAldario_FENMETRO_VTImplDP.exe");
            // Reading standard output needs UseShellExecute false, and the path is quoted in case
            // it contains spaces.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            var p = Process.Start(start);
            Assert.Equal("Test scanning...", p.StandardOutput.ReadLine());
            Touch.Finger("ann-thumb");
            Assert.Equal("Scanned", p.StandardOutput.ReadLine());
            Assert.Equal("Template: " + Touch.Template("ann-thumb"), p.StandardOutput.ReadLine());
            // The program exits on its own after printing the template.
            Assert.True(p.WaitForExit(10000));
        }
    }
}
