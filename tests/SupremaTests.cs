using System;
using System.Collections.Generic;
using System.Linq;
using IxriTec.Aldario.FENMETRO;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A terminal started on a driver, and the users its scans identify.
    /// </summary>
    public abstract class TerminalTests : IDisposable
    {
        protected VirtualTerminal vt;
        List<string> scanned = new List<string>();

        /// <summary>A terminal that starts on the driver and address of its vt row.</summary>
        public static VirtualTerminal StartOn(string driver, string ip)
        {
            // A first start and dispose leaves row 0 stored, then CreateOrUpdate overwrites its
            // driver and ip, and only the terminal built afterwards reads them.
            Touch.Fresh();
            new VirtualTerminal().Dispose();
            using (var conn = Touch.Db())
                new VTInfoCtrl(conn).CreateOrUpdate(new VTInfo { id = 0, driver = driver, ip = ip });
            return new VirtualTerminal();
        }

        public static string StoredDriver()
        {
            using (var conn = Touch.Db())
                return new VTInfoCtrl(conn).Get(0).driver;
        }

        protected static Fingerprints[] Finger(string template)
        {
            return new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { template } } };
        }

        protected void Start(string driver, string ip)
        {
            vt = StartOn(driver, ip);
            // A driver that cannot start is replaced, and the stored row then shows the driver
            // actually used, so checking it confirms the start.
            Assert.Equal(driver, StoredDriver());
            vt.Scanned += (s, id) => { lock (scanned) scanned.Add(id); };
        }

        protected string Scan(string finger)
        {
            // Counting before the scan lets repeated scans each return only their own new id.
            int before = scanned.Count;
            vt.StartScan(ScanMode.Verification);
            Touch.Finger(finger);
            Touch.WaitFor(() => { lock (scanned) return scanned.Count == before + 1; });
            return scanned[before];
        }

        /// <summary>
        /// vt is null when a test never called Start.
        /// </summary>
        public void Dispose() { if (vt != null) vt.Dispose(); }
    }

    public class SupremaTests : TerminalTests
    {
        [Fact]
        public void Ufe30IdentifiesCreatedUsersUntilDeletedAndEnrols()
        {
            Start("ufe3.0", "localhost");
            vt.CreateUser(new User { ID = "31", Name = "Ann" }, Finger(Touch.Template("ann-left-thumb")));
            vt.CreateUser(new User { ID = "32", Name = "Bob" }, Finger(Touch.Template("bob-left-thumb")));
            Assert.Equal("31", Scan("ann-left-thumb"));
            Assert.True(vt.DeleteUser("31"));
            // A deleted user's finger now scans to a null id, while the other user still matches.
            Assert.Null(Scan("ann-left-thumb"));
            Assert.Equal("32", Scan("bob-left-thumb"));

            vt.StartScan(ScanMode.Enrollment);
            Touch.Finger("cid-left-thumb");
            // On this driver enrolment takes two touches: the first reports Enroll1 and the second
            // ends the run.
            Touch.WaitFor(() => vt.GetLastResult() == ScanResult.Enroll1);
            Touch.Finger("cid-left-thumb");
            Touch.WaitFor(() => !vt.IsRunning());
            Assert.Equal(Touch.Template("cid-left-thumb"), vt.GetLastTemplate());
        }

        [Fact]
        public void AFingerprintWrittenByAnotherStoreIsMatchedWithoutARestart()
        {
            Start("ufe3.0", "localhost");
            using (var conn = Touch.Db())
                new VT_StoreDevice(conn, FingerprintFormat.SupremaUFS).CreateUser(new User { ID = "33", Name = "Dan" }, Finger(Touch.Template("dan-left-thumb")));
            Touch.WaitFor(() => vt.Identify(Touch.Template("dan-left-thumb")) == "33");
            Assert.Equal("33", Scan("dan-left-thumb"));
        }

        [Theory]
        [InlineData("biostation")]
        [InlineData("bioentryplus")]
        public void NetworkTerminalsIdentifyAtAnAddressAndRefuseLocalhost(string driver)
        {
            // Network drivers need an address; at "localhost" the start falls back and row 0 ends
            // up with "dp".
            Start(driver, "127.0.0.1");
            Assert.True(vt.IsAlive());
            vt.CreateUser(new User { ID = "34", Name = "Eve" }, Finger(Touch.Template("eve-left-thumb")));
            Assert.Equal("34", Scan("eve-left-thumb"));
            vt.StartIdentify();
            Assert.True(vt.IsRunning());
            vt.StopIdentify();
            Assert.False(vt.IsRunning());
            // Disposed here because the field is overwritten below, and Dispose() only releases
            // the last terminal.
            vt.Dispose();

            vt = StartOn(driver, "localhost");
            Assert.Equal("dp", StoredDriver());
        }

        [Fact]
        public void SetModelFromDpToUfe30AndBackKeepsTheUsers()
        {
            Start("dp", "localhost");
            vt.CreateUser(new User { ID = "35", Name = "Fay" }, Finger(Touch.Template("fay-left-thumb")));
            // Switching the model stores the new driver, and the users stay readable across the
            // switch and back.
            Assert.True(vt.SetModel("ufe3.0"));
            Assert.Equal("ufe3.0", StoredDriver());
            Assert.Equal("Fay", vt.GetUser("35").Name);
            Assert.True(vt.SetModel("dp"));
            Assert.Equal("35", Scan("fay-left-thumb"));
        }
    }
}
