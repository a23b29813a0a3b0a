using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using DalbeNix;
using IxriTec.Aldario.FENMETRO;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A virtual terminal in this process whose driver is vtproxy at 127.0.0.1, against the
    /// console host's terminal.
    /// </summary>
    public class ProxyTests : IClassFixture<Host>, IDisposable
    {
        IWebService remote = Host.Client();
        RemoteDevice remoteVt;
        VirtualTerminal vt;

        public ProxyTests(Host host)
        {
            // The remote device is fetched before the local vt row is switched to the proxy.
            var first = Host.ClientEx(new Callbacks());
            remoteVt = first.GetRemoteDevice("driver=vtlite");
            ((System.ServiceModel.ICommunicationObject)first).Abort();
            // The row must be written before the terminal is built, since a new VirtualTerminal
            // reads row 0 when it starts.
            UseProxy();
            vt = new VirtualTerminal();
            // Each test starts from an empty remote terminal, and writes through the proxy land
            // there too.
            remote.DeleteAllUsers(remoteVt);
        }

        public static void UseProxy()
        {
            // Only terminals built after this call use the proxy driver on row 0; one already
            // running keeps its driver.
            using (var conn = Touch.Db())
                new VTInfoCtrl(conn).CreateOrUpdate(new VTInfo { id = 0, driver = "vtproxy", ip = "127.0.0.1" });
        }

        public void Dispose() { vt.Dispose(); }

        [Fact]
        public void WritesThroughTheProxyAreTheRemoteTerminalsAndTheReverse()
        {
            vt.CreateUser(new User { ID = "21", Name = "Ann" }, new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { Touch.Template("ann-left-thumb") } } });
            remote.CreateUser(remoteVt, new User { ID = "22", Name = "Bob" }, new Fingerprints[0]);
            Assert.Equal("Ann", remote.GetUser(remoteVt, "21").Name);
            // User 22 was created only on the remote side, so listing it here shows reads go
            // through the proxy.
            Assert.Equal(new[] { "21", "22" }, vt.GetUsers().Select(u => u.ID).OrderBy(i => i));

            vt.SetEvents(new[] { new EventRecord(5, new Event { message = "Lunch" }) });
            Assert.Equal("Lunch", remote.GetEvent(remoteVt, 5).message);
            remote.SetEvent(remoteVt, 6, new Event { message = "Out" });
            Assert.Equal("Out", vt.GetEvent(6).message);

            // Cleared first so Single() below sees only the record written through the proxy.
            remote.ClearLog(remoteVt);
            vt.RecordLog(new LogItem { IDUser = "21", WorkCode = 5, Time = DateTime.Now, Access = true });
            Assert.Equal("21", remote.GetLog(remoteVt).Single().IDUser);

            remote.SetUserInfo(remoteVt, "21", "Sales", "Hi", 3, null);
            string dept = null, message = null; int duration = 0; byte[] image = null;
            Assert.True(vt.GetUserInfo("21", ref dept, ref message, ref duration, ref image));
            Assert.Equal("Sales|Hi|3", dept + "|" + message + "|" + duration);
        }

        [Fact]
        public void ScanOnTheProxyIdentifiesARemoteUser()
        {
            remote.CreateUser(remoteVt, new User { ID = "23", Name = "Cid" }, new[] { new Fingerprints { Finger = 1, Count = 1, Templates = new[] { Touch.Template("cid-left-thumb") } } });
            var scanned = new List<string>();
            vt.Scanned += (s, id) => { lock (scanned) scanned.Add(id); };
            vt.StartScan(ScanMode.Verification);
            Touch.Finger("cid-left-thumb");
            // Scanned is raised on another thread, so the list is read under the same lock it is
            // written under.
            Touch.WaitFor(() => { lock (scanned) return scanned.Count == 1; });
            Assert.Equal("23", scanned[0]);
        }

        [Fact]
        public void DuplexClientsOfTheProxyTerminalHearTheRemoteIdentification()
        {
            remote.CreateUser(remoteVt, new User { ID = "24", Name = "Dee" }, ServiceTests.Finger("dee-left-thumb"));
            // This machine's service, on its terminal whose driver is vtproxy.
            string address = "net.tcp://127.0.0.1:8899/TelveMexEx";
            // This second service host runs in this process on port 8899, and its terminal's
            // identification comes from the remote terminal through the proxy.
            var host = new ServiceHost(new WebServantEx());
            host.AddServiceEndpoint(typeof(IWebServiceEx), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            var cb = new Callbacks();
            var local = Host.ClientEx(cb, address);
            try
            {
                var device = local.GetRemoteDevice("driver=vtlite");
                Assert.True(local.AttachFor(new[] { Notification.Identification }));
                local.Scan(device);
                Touch.Finger("a stranger's thumb");
                Touch.WaitFor(() => cb.Count == 1);
                Touch.Finger("dee-left-thumb");
                Touch.WaitFor(() => cb.Count == 2);
                // The stranger is reported with an empty id, and the known finger with the remote
                // user's id.
                Assert.Equal(new[] { "id:", "id:24" }, cb.Got);
                Assert.Equal("24", local.ReadLastScanUserId(device));
            }
            finally
            {
                ((ICommunicationObject)local).Abort();
                // Abort tears the host down without waiting for open channels to close.
                host.Abort();
            }
        }

        [Fact]
        public void LivenessAndTheUnsupportedNetworkCalls()
        {
            Assert.True(vt.IsAlive());
            var proxy = Activator.CreateInstance(Type.GetType("IxriTec.Aldario.FENMETRO.VTImpl.Proxy.VTImplProxy, IxriTecAldario_FENMETRO_VTImplProxy"));
            foreach (var name in new[] { "Disconnect", "SwitchOff", "Restart", "Escape", "GetFirmwareVersion" })
            {
                // Invoke wraps what the method throws in TargetInvocationException, so the message
                // is read from InnerException.
                var e = Assert.Throws<TargetInvocationException>(() => proxy.GetType().GetMethod(name).Invoke(proxy, null));
                Assert.Equal("Feature not implemented", e.InnerException.Message);
            }
        }
    }
}
