/*
 * Configures the "zk.usb" driver around a single local scanner, which becomes scanDevice. Its
 * ZK_Engine goes to a ZK_StoMatchDev_VTDB that acts as both storeDevice and matcherUsingDevice
 * over the given SQLite connection. Fields are set before base.ConfigureBase runs, and any
 * exception is traced and turned into a false result.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTCore;
using IxriTec.Aldario.ZK;

namespace IxriTec.Aldario.FENMETRO.VTImpl.ZK {
  using ZKFPEngXControl;

  [DriverName("zk.usb")]
  internal class VTImplZK_USB : VTImplBase {
    protected override bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo) {
      var tracer = new TraceSource("IxriTecAldario_FENMETRO_VTImplZK");

      try {
        tracer.TraceInformation("VTImplZK_USB.Configure: Setting values {0}...", newInfo.driver);
        this.conn = newConn;
        this.info = newInfo;

        tracer.TraceInformation("VTImplZK_USB.Configure: Creating USB scanner...");
        this.scanDevice = new ZK_ScanDevice();

        // The cast relies on scanDevice having just been assigned a ZK_ScanDevice.
        var engine   = (scanDevice as ZK_ScanDevice).ZK_Engine;

        tracer.TraceInformation("VTImplZK_USB.Configure: Creating storage device...");
        var storeDev = new ZK_StoMatchDev_VTDB(
          conn: this.conn,
          engine: engine);

        this.storeDevice = storeDev;
        tracer.TraceInformation("VTImplZK_USB.Configure: Setting matcher...");
        this.matcherUsingDevice = storeDev;

        base.ConfigureBase(newConn, newInfo);
        tracer.TraceInformation("VTImplZK_USB.Configure: End configuring");
        return true;
      }
      catch (Exception ex) {
        tracer.TraceEvent(TraceEventType.Error, 0, "VTImplZK_USB.Configure: Exception: {0}", ex.ToString());
        return false;
      }
    }
  }
}
