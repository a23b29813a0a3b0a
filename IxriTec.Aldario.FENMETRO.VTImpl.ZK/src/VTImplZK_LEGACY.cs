/*
 * Configures the "zkl" driver by pairing a network scanner with a local fingerprint engine and a
 * SQLite-backed store. ConfigureBase stores the connection and info, takes the engine from a local
 * ZK_ScanDevice, and connects the remote ZKLDriver. That driver then serves as both scanDevice and
 * matcherOnDevice, while the store object serves as storeDevice and matcherUsingDevice. The base
 * ConfigureBase runs only after every field is set, and any exception is traced and reported as
 * false.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTCore;
using IxriTec.Aldario.ZK;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK {
  using ZKFPEngXControl;

  [DriverName("zkl")]
  internal class VTImplZK_LEGACY : VTImplBase {

    protected override bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo) {
      var tracer = new TraceSource("IxriTecAldario_FENMETRO_VTImplZK");

      try {
        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Setting values {0}...", newInfo.driver);
        this.conn  = newConn;
        this.info  = newInfo;

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Creating a local scanner...");
        // The local device is not kept; it is created only so that its ZK_Engine can feed the
        // store's matching.
        var localScanDevice = new ZK_ScanDevice();

        var engine  = localScanDevice.ZK_Engine;

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Creating a remote scanner...");
        var remoteScanDevice = new IxriTec.Aldario.ZK.FAC.ZKLDriver();

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Connecting to remote device (ip={0}, port={1})...", info.ip, info.port);

        // A port of zero selects the Connect overload that takes only the address.
        if (info.port == 0) {
          remoteScanDevice.Connect(info.ip);
        }
        else {
          remoteScanDevice.Connect(info.ip, info.port);
        }

        this.scanDevice = remoteScanDevice;

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Creating storage device...");
        var storeDev = new ZK_StoMatchDev_VTDB(
          conn: this.conn,
          engine: engine);

        this.storeDevice = storeDev;

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Setting matcher...");
        this.matcherUsingDevice = storeDev;

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Creating display and logger devices...");

        tracer.TraceInformation("VTImplZK_LEGACY.Configure: Configuring matcherOnDevice...");
        this.matcherOnDevice = remoteScanDevice;

        base.ConfigureBase(newConn, newInfo);
        tracer.TraceInformation("VTImplZK_LEGACY.Configure: End configuring");
        return true;
      }
      catch (Exception ex) {
        tracer.TraceEvent(TraceEventType.Error, 0, "VTImplZK_LEGACY.Configure: Exception: {0}", ex.ToString());
        return false;
      }
    }
  }
}
