using System.Collections.Specialized;
using IxriTec.Core;
using Xunit;

namespace Tests
{
    // Plugin types that DeviceFactory finds in this assembly by their DriverName.
    [DriverName("testnet")]
    public class NetPlugin : INetDevice
    {
        public string Ip; public long Port = -1;
        public void Connect(string _ip) { Ip = _ip; }
        public void Connect(string _ip, long _port) { Ip = _ip; Port = _port; }
        public void Disconnect() { }
        public void SwitchOff() { }
        public void Restart() { }
        public void Escape() { }
        public string GetFirmwareVersion() { return null; }
        public void SetIP(string _ip) { }
        public bool IsAlive() { return true; }
    }

    [DriverName("testusb")]
    public class UsbPlugin : IAvailableDevice
    {
        public static bool Alive = true;
        public bool IsAlive() { return Alive; }
    }

    public class CoreTests
    {
        static DeviceFactory Factory()
        {
            // The missing NotThere.dll must be skipped without stopping Tests.dll from being
            // loaded.
            return new DeviceFactory(new StringCollection { "NotThere.dll", "Tests.dll" });
        }

        [Fact]
        public void FactoryCreatesDevicesFromConnectionStrings()
        {
            // Driver names and keys match whatever their case, and spaces after ';' are allowed.
            var dev = Factory().GetDevice(new ConnectionStringHandler("Driver=TestNet; IP=10.0.0.9;Port=4370;")) as NetPlugin;
            Assert.Equal("10.0.0.9", dev.Ip);
            Assert.Equal(4370, dev.Port);
            // With no port given, Connect(ip) is used and Port keeps -1.
            Assert.Equal(-1, ((NetPlugin)Factory().GetDevice(new ConnectionStringHandler("driver=testnet;ip=h"))).Port);
            Assert.IsType<UsbPlugin>(Factory().GetDevice(new ConnectionStringHandler("driver=testusb")));
        }

        [Fact]
        public void FactoryRefusesUnknownUnreachableAndFilteredDrivers()
        {
            Assert.Null(Factory().GetDevice(new ConnectionStringHandler("driver=nothing")));
            // A network driver with no IP gives null.
            Assert.Null(Factory().GetDevice(new ConnectionStringHandler("driver=testnet")));
            UsbPlugin.Alive = false;
            // A device whose IsAlive is false gives null.
            try { Assert.Null(Factory().GetDevice("testusb", null, null)); }
            finally { UsbPlugin.Alive = true; }
            // The filter keeps only INetDevice types, and the assembly is named here without
            // ".dll".
            var filtered = new DeviceFactory(new StringCollection { "Tests" }, t => typeof(INetDevice).IsAssignableFrom(t));
            Assert.False(filtered.deviceTypeDic.ContainsKey("testusb"));
            Assert.True(filtered.deviceTypeDic.ContainsKey("testnet"));
        }

        [Fact]
        public void ConnectionStringIsLowerCasedAndMissingKeysAreNull()
        {
            // Empty segments and segments without '=' are skipped, and values come out
            // lower-cased.
            var h = new ConnectionStringHandler("IP=A.B;driver=VTLite;;noequals");
            Assert.Equal("vtlite", h[ConnectionStringHandler.PARAM_NAME_DRIVER]);
            Assert.Null(h["port"]);
            Assert.False(h.ContainsKey("noequals"));
            Assert.Equal("driver=vtlite;ip=a.b;", h.ToString());
        }

        [Fact]
        public void ScannerStateStepsThroughScanOutcomes()
        {
            var s = new ScannerState();
            // Before Start, StopWithSuccess returns false.
            Assert.False(s.StopWithSuccess(new byte[] { 1 }));
            s.Start(ScanMode.Enrollment);
            s.ContinueEnroll(); s.ContinueEnroll(); s.ContinueEnroll(); s.ContinueEnroll();
            Assert.Equal(ScanResult.Enroll3, s.Result);
            // The template is the Base64 of the bytes: {1, 2} gives "AQI=".
            Assert.True(s.StopWithSuccess(new byte[] { 1, 2 }));
            Assert.Equal("AQI=", s.Template);
            // A second stop returns false and leaves the Success result unchanged.
            Assert.False(s.StopWithError());
            Assert.Equal(ScanResult.Success, s.Result);

            s.Start(ScanMode.Verification);
            // Start clears the previous template.
            Assert.Null(s.Template);
            Assert.True(s.StopWithSuccessUser("7"));
            Assert.Equal(ScanResult.Identify, s.Result);
            Assert.Equal("7", s.User);
            Assert.False(s.IsRunning);

            s.Start(ScanMode.Identify);
            s.SaveAndContinue(null); s.SaveAndContinue(null); s.SaveAndContinue(null);
            Assert.Equal(ScanResult.SaveAndContinue1, s.Result);
            // SaveAndContinue(null) leaves the template as an empty string, not null.
            Assert.Equal(string.Empty, s.Template);
            Assert.True(s.StopWithError());
            Assert.Equal(ScanResult.Error, s.Result);
        }
    }
}
