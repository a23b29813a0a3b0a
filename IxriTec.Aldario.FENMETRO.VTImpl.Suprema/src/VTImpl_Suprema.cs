/*
 * Configures Suprema-based VT drivers, each chosen by its DriverName attribute. Every driver here
 * stores users in a Suprema_StoMatchDev_VTDB over the given SQLite connection and uses that same
 * object as its matcher. VTImplSupremaBase sets the connection and info, lets the subclass create
 * its devices, and then runs the base configuration; any exception becomes a traced false. The
 * BioStation and BioEntryPlus drivers also connect to a networked scanner, which serves as net
 * device, on-device matcher and log notifier.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

using IxriTec.Core;
using IxriTec.Aldario.Suprema.FAC;
using IxriTec.Aldario.Suprema.USBScanner;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Suprema {
	internal abstract class VTImplSupremaBase : VTNetImplBase, INotifierDevice {
		protected TraceSource tracer = new TraceSource("MelveMex");
		protected abstract void CompleteConfiguration();
		protected override bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo) {
			try {
				tracer.TraceInformation("VTImplSuprema.Configure: Setting values {0}...", newInfo.driver);
				conn = newConn;
				info = newInfo;
				CompleteConfiguration();
				// The base creates the logger and the display, and subscribes to the scanner.
				base.ConfigureBase(newConn, newInfo);
				tracer.TraceInformation("VTImplSuprema.Configure: End configuring");
				return true;
			} catch (Exception e) {
				tracer.TraceEvent(TraceEventType.Error, 0, "VTImplSuprema.Configure({0}) error: {1}", newInfo.driver, e.ToString());
				return false;
			}
		}
		/// <summary>
		/// Subscriptions are forwarded to notifierDevice. When it is null, adding or removing a
		/// handler does nothing.
		/// </summary>
		public event LogEventHandler LogCreated {
			add { if (notifierDevice != null) notifierDevice.LogCreated += value; }
			remove { if (notifierDevice != null) notifierDevice.LogCreated -= value; }
		}
	}

	[DriverName("ufe3.0")]
	internal class VTImplUFE30 : VTImplBase {
		private TraceSource tracer = new TraceSource("MelveMex");

		/// <summary>
		/// No exception is caught in this method, so a failure while creating the scanner or store
		/// reaches the caller.
		/// </summary>
		protected override bool ConfigureBase(SQLiteConnection newConn, VTInfo newInfo) {
			tracer.TraceInformation("VTImplUFE30.Configure: Setting values {0}...", newInfo.driver);
			conn = newConn;
			info = newInfo;
			tracer.TraceInformation("VTImplUFE30.Configure: Creating scanner...");
			this.scanDevice = new IxriTec.Aldario.Suprema.USBScanner.Suprema();
			tracer.TraceInformation("VTImplUFE30.Configure: Creating storage device...");
			this.storeDevice = new Suprema_StoMatchDev_VTDB(conn);
			tracer.TraceInformation("VTImplUFE30.Configure: Configuring matcher...");
			this.matcherUsingDevice = (IMatcherUsingDevice)this.storeDevice;
			base.ConfigureBase(newConn, newInfo);
			tracer.TraceInformation("VTImplUFE30.Configure: End configuring");
			return true;
		}
	}

	[DriverName("biostation")]
	internal class VTImplBioStation : VTImplSupremaBase {
		protected override void CompleteConfiguration() {
			this.scanDevice = new BioStationDriver();
			this.storeDevice = new Suprema_StoMatchDev_VTDB(conn);
			this.matcherUsingDevice = (IMatcherUsingDevice)this.storeDevice;
			this.netDevice = (INetDevice)this.scanDevice;
			// Connects only when info.ip is not localhost and Utilities.DoPing succeeds. Otherwise
			// it throws ERR_CANNOT_CONNECT, which ConfigureBase turns into false.
			if (info.ip != "localhost" && Utilities.DoPing(info.ip, 120)) this.netDevice.Connect(info.ip);
			else throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
			// These casts throw InvalidCastException if the driver lacks the interface, which also
			// ends configuration with false.
			this.matcherOnDevice = (IMatcherOnDevice)this.scanDevice;
			this.notifierDevice = (INotifierDevice)this.scanDevice;
		}
	}

	[DriverName("bioentryplus")]
	internal class VTImplBioEntryPlus : VTImplSupremaBase {
		protected override void CompleteConfiguration() {
			this.scanDevice = new BioEntryPlusDriver();
			this.storeDevice = new Suprema_StoMatchDev_VTDB(conn);
			this.matcherUsingDevice = (IMatcherUsingDevice)this.storeDevice;
			this.netDevice = (INetDevice)this.scanDevice;
			// Uses the same connection rule as the BioStation driver: not localhost, and the ping
			// must succeed.
			if (info.ip != "localhost" && Utilities.DoPing(info.ip, 120)) this.netDevice.Connect(info.ip);
			else throw new IxriTecException(ErrorMessage.ERR_CANNOT_CONNECT);
			this.matcherOnDevice = (IMatcherOnDevice)this.scanDevice;
			this.notifierDevice = (INotifierDevice)this.scanDevice;
		}
	}

}
