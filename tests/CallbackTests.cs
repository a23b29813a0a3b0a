using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using DalbeNix;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Callbacks arrive on service threads while the test thread waits in WaitFor, so Got is read
    /// and written under its lock.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Callbacks : IWebClient
    {
        public List<string> Got = new List<string>();
        void Add(string s) { lock (Got) Got.Add(s); }
        public void NotifyIdentification(string userID) { Add("id:" + userID); }
        public void NotifyEnrollingSuccess(string template) { Add("enrolled:" + template); }
        public void NotifyEnrollingProgress() { Add("progress"); }
        public void NotifyNewEvents() { Add("events"); }
        public int Count { get { lock (Got) return Got.Count; } }
    }

    public class CallbackTests : IClassFixture<Host>
    {
        Callbacks cb = new Callbacks();
        IWebServiceEx ex;
        RemoteDevice vt;
        Host host;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with one user on the
        /// terminal: "11", Ann.
        /// </summary>
        public CallbackTests(Host host)
        {
            this.host = host;
            ex = Host.ClientEx(cb);
            vt = ex.GetRemoteDevice("driver=vtlite");
            ex.DeleteAllUsers(vt);
            ex.CreateUser(vt, new User { ID = "11", Name = "Ann" }, new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { Touch.Template("ann-left-thumb") } } });
        }

        /// <summary>
        /// Abort drops the channel at once, with no closing exchange with the service.
        /// </summary>
        static void Abort(object client) { ((ICommunicationObject)client).Abort(); }

        [Fact]
        public void IdentificationsReachTheAttachedClientAndScanningRestarts()
        {
            Assert.True(ex.AttachFor(new[] { Notification.Identification }));
            ex.Scan(vt);
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => cb.Count == 1);
            // Scanning restarts after each identification, so the next touch waits for it.
            Touch.WaitFor(() => ex.IsScanning(vt));
            Touch.Finger("a stranger's thumb");
            Touch.WaitFor(() => cb.Count == 2);
            // An unknown finger is still reported, with an empty ID.
            Assert.Equal(new[] { "id:11", "id:" }, cb.Got);
            Touch.WaitFor(() => ex.IsScanning(vt));
            Abort(ex);
        }

        [Fact]
        public void EnrolmentProgressThenATemplateThatIdentifiesOnceStored()
        {
            Assert.True(ex.AttachFor(new[] { Notification.EnrollProgress, Notification.EnrollSuccess }));
            ex.ScanForEnrollment(vt);
            // Four touches of one finger: the test expects three progress notices and then the
            // template.
            for (int i = 1; i <= 4; i++)
            {
                Touch.Finger("bob-right-index");
                Touch.WaitFor(() => cb.Count == i);
            }
            Assert.Equal(new[] { "progress", "progress", "progress", "enrolled:" + Touch.Template("bob-right-index") }, cb.Got);

            // The template from the callback is stored as-is, and it must then identify its user.
            string template = cb.Got[3].Substring("enrolled:".Length);
            ex.CreateUser(vt, new User { ID = "12", Name = "Bob" }, new[] { new Fingerprints { Finger = 2, Count = 1, Templates = new[] { template } } });
            Assert.Equal("12", ex.Identify(vt, template));
            Abort(ex);
        }

        [Fact]
        public void NewEventsReachAttachedClients()
        {
            var other = new Callbacks();
            var client = Host.ClientEx(other);
            Assert.True(client.AttachFor(new[] { Notification.NewEvents }));
            ex.SetEvent(vt, 1, new Event { enabled = true, message = "In" });
            Touch.WaitFor(() => other.Count == 1);
            Assert.Equal("events", other.Got[0]);
            Abort(client); Abort(ex);
        }

        [Fact]
        public void OneClientMayTakeTheNotificationsForItselfUntilItGivesThemBack()
        {
            var other = new Callbacks();
            var client = Host.ClientEx(other);
            client.GetRemoteDevice("driver=vtlite");
            Assert.True(ex.AttachFor(new[] { Notification.Identification }));
            Assert.True(client.AttachFor(new[] { Notification.Identification }));
            Assert.True(ex.DisableNotificationsForOthers());
            // While one client holds the notifications, another client is refused.
            Assert.False(client.DisableNotificationsForOthers());

            ex.Scan(vt);
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => cb.Count == 1);
            // The pause gives a wrongly delivered notification time to arrive before the count of
            // zero is checked.
            Thread.Sleep(500);
            Assert.Equal(0, other.Count);

            ex.EnableNotificationsForOthers();
            Touch.WaitFor(() => ex.IsScanning(vt));
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => cb.Count == 2 && other.Count == 1);
            Abort(client); Abort(ex);
        }

        [Fact]
        public void ADisconnectedClientIsDroppedAndTheOthersStillHear()
        {
            var gone = Host.ClientEx(new Callbacks());
            gone.GetRemoteDevice("driver=vtlite");
            Assert.True(gone.AttachFor(new[] { Notification.Identification }));
            Assert.True(ex.AttachFor(new[] { Notification.Identification }));
            // The aborted client stays attached. The service must drop it and keep notifying ex.
            Abort(gone);

            ex.Scan(vt);
            for (int i = 1; i <= 2; i++)
            {
                Touch.WaitFor(() => ex.IsScanning(vt));
                Touch.Finger("ann-left-thumb");
                Touch.WaitFor(() => cb.Count == i);
            }
            Assert.Equal(new[] { "id:11", "id:11" }, cb.Got);
            Abort(ex);
        }

        [Fact]
        public void RealtimeIdentificationsArePostedOnceAndKeptThroughOutagesAndRestarts()
        {
            string url = "http://127.0.0.1:8897/punch/";
            var posts = new List<string>();
            Func<HttpListener> listen = () =>
            {
                var l = new HttpListener();
                l.Prefixes.Add(url);
                l.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var c = l.GetContext();
                            using (var r = new StreamReader(c.Request.InputStream)) lock (posts) posts.Add(r.ReadToEnd());
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                return l;
            };

            var listener = listen();
            Assert.True(ex.StartRealtimeNotification(vt, url));
            Assert.Equal(new[] { vt.ID }, ex.GetRealTimeDevices(url));
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => { lock (posts) return posts.Count == 1; });
            Assert.StartsWith("id=11&", posts[0]);
            Assert.Contains("terminalId=driver=vtlite", posts[0]);

            listener.Close();
            Touch.WaitFor(() => ex.IsScanning(vt));
            Touch.Finger("ann-left-thumb");
            // This touch is posted while no listener is running. Once the listener is up again,
            // the post must still arrive as the second one.
            Thread.Sleep(1500);
            listener = listen();
            Touch.WaitFor(() => { lock (posts) return posts.Count == 2; });
            Assert.StartsWith("id=11&", posts[1]);

            Assert.True(ex.StopRealtimeNotification(vt, url));
            // With nothing registered for the URL, the answer is null, not an empty list.
            Assert.Null(ex.GetRealTimeDevices(url));
            // Started again, one touch is posted once.
            Assert.True(ex.StartRealtimeNotification(vt, url));
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => { lock (posts) return posts.Count == 3; });
            Thread.Sleep(1000);
            // The wait before counting shows the touch was not posted twice.
            Assert.Equal(3, posts.Count);

            // The registration is taken up again when the host starts, and each touch is posted once.
            Abort(ex);
            // The host is restarted with the registration still in place. The two touches that
            // follow must each arrive exactly once.
            host.Dispose();
            host.Start();
            for (int i = 4; i <= 5; i++)
            {
                Touch.Finger("ann-left-thumb");
                Touch.WaitFor(() => { lock (posts) return posts.Count == i; });
            }
            Thread.Sleep(1000);
            Assert.Equal(5, posts.Count);

            // A punch with its incidence is posted once.
            var svc = Host.Client();
            svc.RecordLog(vt, new LogItem { IDUser = "11", WorkCode = 3, Time = DateTime.Now, Access = true });
            Touch.WaitFor(() => { lock (posts) return posts.Count == 6; });
            Assert.Contains("workcode=3&", posts[5]);
            Thread.Sleep(1000);
            Assert.Equal(6, posts.Count);

            // Stopping keeps the terminal's offline registration.
            string rt = Path.Combine(Path.GetDirectoryName(Touch.DbPath), "rt.db");
            Touch.NoAmbientTransaction();
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + rt + ";"))
            {
                conn.Open();
                // A row of type 1 is written directly. Stopping the URL's notification must leave
                // this row in place.
                new System.Data.SQLite.SQLiteCommand("INSERT INTO RT_DEVICES (id_device, time, url, id_event, type) VALUES ('driver=vtlite', '260101000000', '', 0, 1)", conn).ExecuteNonQuery();
                Assert.True(svc.StopRealtimeNotification(vt, url));
                Assert.Equal(1L, new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM RT_DEVICES WHERE type = 1", conn).ExecuteScalar());
            }
            listener.Close();
        }

        [Fact]
        public void AVerificationForEnrolmentReachesTheClientsAttachedForIt()
        {
            Assert.True(ex.AttachFor(new[] { Notification.UserSucces }));
            ex.ScanForIdentify(vt);
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => cb.Count == 1);
            // A ScanForIdentify touch of an enrolled finger reaches UserSucces clients as "id:-1".
            Assert.Equal("id:-1", cb.Got[0]);
            Abort(ex);
        }

        [Fact]
        public void CardsRelayAndTerminalDiscovery()
        {
            var svc = Host.Client();
            var reader = svc.GetRemoteDevice("driver=xpass;ip=127.0.0.1");
            svc.CardScan(reader);
            Assert.Equal((int)OldScanState.ScanningForVerification, svc.GetCardScanState(reader));
            Touch.Drop("card", "4711");
            Touch.WaitFor(() => svc.GetCardScanState(reader) == (int)OldScanState.Scan4VerSuccess);
            Assert.Equal("4711", svc.ReadLastCardScanNumber(reader));
            svc.CardScan(reader);
            // Cancelling a card scan returns the state to Idle.
            svc.CancelCardScan(reader);
            Assert.Equal((int)OldScanState.Idle, svc.GetCardScanState(reader));

            Touch.Drop("card", "815");
            // GetCardId reads a dropped card without a card scan having started.
            Assert.Equal("815", svc.GetCardId(reader));
            svc.OpenRelay(reader, 3);
            Assert.Equal(new[] { "127.0.0.1" }, svc.GetSupremaDeviceIPs());
            Abort(ex);
        }
    }

    /// <summary>A host whose terminal a SOAP client opened before any duplex client.</summary>
    public class SoapFirstTests : IClassFixture<Host>
    {
        [Fact]
        public void ADuplexClientHearsTheTerminalThatSoapOpenedFirst()
        {
            // The SOAP client opens the terminal first, and the duplex client opened afterwards
            // must still get its identifications.
            var svc = Host.Client();
            var vt = svc.GetRemoteDevice("driver=vtlite");
            svc.CreateUser(vt, new User { ID = "4", Name = "Ann" }, ServiceTests.Finger("ann-left-thumb"));
            var cb = new Callbacks();
            var ex = Host.ClientEx(cb);
            var device = ex.GetRemoteDevice("driver=vtlite");
            Assert.True(ex.AttachFor(new[] { Notification.Identification }));
            ex.Scan(device);
            Touch.Finger("ann-left-thumb");
            Touch.WaitFor(() => cb.Count == 1);
            Assert.Equal("id:4", cb.Got[0]);
            ((ICommunicationObject)ex).Abort();
        }
    }
}
