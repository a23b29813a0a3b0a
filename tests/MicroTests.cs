using System.ServiceModel;
using DalbeNix;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    public class MicroTests : IClassFixture<Host>
    {
        [Fact]
        public void HostedMicroServiceIdentifiesFromInitToEndAcrossAModelChange()
        {
            var svc = Host.Client();
            var vt = svc.GetRemoteDevice("driver=vtlite");
            svc.DeleteAllUsers(vt);
            svc.CreateUser(vt, new User { ID = "31", Name = "Ann" }, ServiceTests.Finger("ann-left-thumb"));

            var cb = new Callbacks();
            var micro = new DuplexChannelFactory<IWebServiceMicro>(new InstanceContext(cb), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8890/TelveMexMicro").CreateChannel();
            Assert.True(micro.Init());
            Assert.True(micro.IsInited());
            // A second Init while already inited returns false and leaves the service running.
            Assert.False(micro.Init());
            Touch.Finger("ann-left-thumb");
            // Callbacks arrive on their own thread, so each scan waits on the count rather than
            // reading it at once.
            Touch.WaitFor(() => cb.Count == 1);
            Touch.Finger("a stranger's thumb");
            Touch.WaitFor(() => cb.Count == 2);

            // The old model's reader stops with it, and identification goes on with the new one.
            Assert.True(micro.SetModel("zk.usb"));
            Assert.True(micro.SetModel("dp"));
            Assert.False(micro.SetModel("nosuch"));
            // The rejected name leaves this error text, and the scans below show identification
            // still running on "dp".
            Assert.Equal("Internal error while reseting the model", micro.GetLastError());
            for (int i = 3; i <= 4; i++)
            {
                Touch.Finger("ann-left-thumb");
                Touch.WaitFor(() => cb.Count == i);
            }
            // The stranger's scan is reported as "id:" with an empty id, and the scans before and
            // after the model change both name user 31.
            Assert.Equal(new[] { "id:31", "id:", "id:31", "id:31" }, cb.Got);

            Assert.True(micro.End());
            Assert.False(micro.IsInited());
            ((ICommunicationObject)micro).Abort();
        }
    }
}
