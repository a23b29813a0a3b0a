using IxriTec.Aldario.FENMETRO;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    public class ZKTests : TerminalTests
    {
        [Fact]
        public void ZkUsbEnrolsIdentifiesAndForgetsDeletedUsers()
        {
            Start("zk.usb", "localhost");
            Assert.True(vt.IsAlive());
            vt.CancelScan();
            vt.StartScan(ScanMode.Enrollment);
            // Enrolment needs three captures of the same finger, reported as Enroll1, Enroll2 and
            // then Success.
            var steps = new[] { ScanResult.Enroll1, ScanResult.Enroll2, ScanResult.Success };
            foreach (var step in steps)
            {
                Touch.Finger("ann-left-thumb");
                // Each result is awaited before the next touch, so that captures are not run
                // together.
                Touch.WaitFor(() => vt.GetLastResult() == step);
            }
            vt.CreateUser(new User { ID = "41", Name = "Ann" }, Finger(vt.GetLastTemplate()));
            // A second enrolment counts its own captures.
            vt.StartScan(ScanMode.Enrollment);
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => vt.GetLastResult() == ScanResult.Enroll1);
            // This enrolment is cancelled after one capture, so Bob is added from a stored
            // template instead.
            vt.CancelScan();
            vt.CreateUser(new User { ID = "42", Name = "Bob" }, Finger(Touch.Template("bob-left-thumb")));

            Assert.Equal("41", Scan("ann-left-thumb"));
            Assert.Null(Scan("a stranger's thumb"));
            Assert.True(vt.DeleteUser("41"));
            // Deleting one user stops only that user's match, and Bob still identifies.
            Assert.Null(Scan("ann-left-thumb"));
            Assert.Equal("42", Scan("bob-left-thumb"));
            Assert.True(vt.DeleteAllUsers());
            Assert.Null(Scan("bob-left-thumb"));
        }

        [Fact]
        public void AFingerprintWrittenByAnotherStoreIsMatchedWithoutARestart()
        {
            Start("zk.usb", "localhost");
            using (var conn = Touch.Db())
                new VT_StoreDevice(conn, FingerprintFormat.ZK).CreateUser(new User { ID = "43", Name = "Cid" }, Finger(Touch.Template("cid-left-thumb")));
            Touch.WaitFor(() => vt.Identify(Touch.Template("cid-left-thumb")) == "43");
            Assert.Equal("43", Scan("cid-left-thumb"));
        }

        [Fact]
        public void ZklIdentifiesAtAnAddress()
        {
            Start("zkl", "127.0.0.1");
            Assert.True(vt.IsAlive());
            vt.CreateUser(new User { ID = "44", Name = "Dan" }, Finger(Touch.Template("dan-left-thumb")));
            Assert.Equal("44", Scan("dan-left-thumb"));
            vt.StartIdentify();
            Assert.True(vt.IsRunning());
            vt.StopIdentify();
            Assert.False(vt.IsRunning());
        }

        [Fact]
        public void SetModelFromDpToZkUsbAndBack()
        {
            Start("dp", "localhost");
            using (var conn = Touch.Db())
                new VTInfoCtrl(conn).CreateOrUpdate(new VTInfo { id = 1, driver = "zkl", ip = "127.0.0.1" });
            vt.CreateUser(new User { ID = "45", Name = "Eve" }, Finger(Touch.Template("eve-left-thumb")));
            Assert.True(vt.SetModel("zk.usb"));
            Assert.Equal("zk.usb", StoredDriver());
            // Another terminal's row keeps its settings.
            using (var conn = Touch.Db())
                Assert.Equal("zkl", new VTInfoCtrl(conn).Get(1).driver);
            // Users stay stored across a model change.
            Assert.Equal("Eve", vt.GetUser("45").Name);
            Assert.True(vt.SetModel("dp"));
            Assert.Equal("45", Scan("eve-left-thumb"));
        }
    }
}
