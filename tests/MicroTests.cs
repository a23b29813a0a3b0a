using DalbeNix;
using Xunit;

namespace Tests
{
    public class MicroTests
    {
        [Fact]
        public void MicroServiceIsALibraryCallFromInitToEnd()
        {
            Touch.Fresh(connected: false);
            using (var micro = new WebServantMicro())
            {
                Assert.False(micro.Init());
                Assert.StartsWith("Internal error while initializing service", micro.GetLastError());
                Assert.False(micro.SetModel("dp"));

                Touch.Fresh();
                Assert.True(micro.Init());
                Assert.True(micro.IsInited());
                Assert.False(micro.Init());
                Assert.True(micro.SetModel("dp"));
                Assert.True(micro.End());
                Assert.False(micro.IsInited());
                Assert.False(micro.End());
            }
        }
    }
}
