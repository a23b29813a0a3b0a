/*
 * Adapts one remote terminal, reached through the WebServiceExClient duplex service, to the local
 * scanner, store, matcher, display, logger and availability interfaces. Nearly every member
 * forwards to the client with the stored remoteDevice added, so both fields must be in place
 * before use. The service calls back through the IWebServiceExCallback methods, and these raise
 * the Scanned and NewEvents events. An identification callback also caches the user id and a
 * success flag, which GetLastUser and GetLastResult read until StartScan clears the flag. Dispose
 * closes the duplex channel with a bounded wait and aborts it on timeout.
 */
using System;
using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTCore;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;
using System.Net;
using System.Diagnostics;

namespace IxriTec.Aldario.FENMETRO.VTImpl.Proxy
{
	[DriverName("vtproxy")]
	internal partial class VTImplProxy : IVTImpl, IScannerDevice, IStoreDevice, IMatcherUsingDevice, IDisplayDevice, ILoggerDevice, IAvailableDevice, IWebServiceExCallback
	{
		/// <summary>
		/// Lets Dispose run its shutdown only once.
		/// </summary>
		private bool disposed = false;
		private WebServiceExClient webServiceClient;
		private DalbeNix.RemoteDevice remoteDevice;
        /// <summary>
        /// Trace output goes to the source with this name, so only listeners configured under that
        /// name in the application configuration receive it.
        /// </summary>
        private TraceSource tracer = new TraceSource("IxriTecAldario_FENMETRO_VTImplProxy");
		// The outcome of the identification the remote service notified last. The remote terminal
		// is scanning again by the time this machine reads it, so the proxy keeps the user, and the
		// success until this machine starts another scan.
		private string lastUser;
		/// <summary>
		/// Set only by NotifyIdentification and cleared only by StartScan.
		/// </summary>
		private bool identified = false;

        public VTImplProxy()
		{
            tracer.TraceInformation("VTImplProxy.ctor");
        }

		#region webServiceHelpers

		/// <summary>
		/// Only IsAlive calls this guard. The other members use webServiceClient directly, so with
		/// a null client they throw NullReferenceException instead of this traced exception.
		/// </summary>
		private void CheckWebServiceClient()
		{
			if (webServiceClient == null)
			{
                tracer.TraceEvent(TraceEventType.Error, 0, "CheckWebServiceClient error: webServiceClient == null");
                throw new Exception("CheckWebServiceClient error: webServiceClient == null");
            }
		}

		private bool CheckWhetherInSameNetwork(string firstIP, string subNet, string secondIP)
		{
			IPAddress temp;
			uint subNetNum, firstAdrNum, secondAdrNum, first, second;
			if (!IPAddress.TryParse(firstIP, out temp))
			{
				IPHostEntry iPHostEntry = Dns.GetHostByName(firstIP);
				firstIP = iPHostEntry.AddressList[0].ToString();
			}

			if (!IPAddress.TryParse(secondIP, out temp))
			{
				IPHostEntry iPHostEntry = Dns.GetHostByName(secondIP);
				secondIP = iPHostEntry.AddressList[0].ToString();
			}

			// subNet gets no DNS fallback, so it must be a literal address or IPAddress.Parse
			// throws FormatException.
			subNetNum = ConvertIPToUint(subNet);
			firstAdrNum = ConvertIPToUint(firstIP);
			secondAdrNum = ConvertIPToUint(secondIP);
			first = firstAdrNum & subNetNum;
			second = secondAdrNum & subNetNum;
			return first == second;
		}

		private uint ConvertIPToUint(string ipAddress)
		{
			IPAddress address = IPAddress.Parse(ipAddress);
			byte[] bytes = address.GetAddressBytes();
			uint result = (uint)bytes[3] << 24;
			result += (uint)bytes[2] << 16;
			result += (uint)bytes[1] << 8;
			result += (uint)bytes[0];

			return result;
		}

		#endregion

		#region Notifications

		/// <summary>
		/// Caches the id and the success flag before raising Scanned, so a handler that calls
		/// GetLastUser or GetLastResult already sees this identification.
		/// </summary>
		public void NotifyIdentification(string userId)
		{
			SetLastUser(userId);
			identified = true;
			NotifyScanned(this, userId);
		}

		/// <summary>
		/// The enrolment callbacks raise Scanned with a null user and change neither lastUser nor
		/// identified; the template is not passed on.
		/// </summary>
		public void NotifyEnrollingSuccess(string template)
		{
			NotifyScanned(this, null);
		}

		public void NotifyEnrollingProgress()
		{
			NotifyScanned(this, null);
		}

		/// <summary>
		/// Forwards the service callback to the public overload, which raises NewEvents.
		/// </summary>
		public void NotifyNewEvents()
		{
			NotifyNewEvents(this);
		}

		#endregion

		#region IScannerDevice implementation

		public bool IsRunning()
		{
			// Asks the service on every call; nothing is cached.
			return webServiceClient.IsScanning(remoteDevice);
		}

		public ScanMode GetMode()
		{
			return webServiceClient.GetScanMode(remoteDevice);
		}

		/// <summary>
		/// After an identification callback this returns Success without asking the service;
		/// otherwise it returns the service's last result.
		/// </summary>
		public ScanResult GetLastResult()
		{
			if (identified)
				return ScanResult.Success;
			return webServiceClient.GetLastScanResult(remoteDevice);
		}

		public void StartScan(ScanMode mode)
		{
			// Clears the cached success first, so GetLastResult asks the service again for the new
			// scan; lastUser keeps its old value until the next identification.
			identified = false;
			// Every mode other than Verification starts an enrolment scan.
			if (mode == ScanMode.Verification)
				webServiceClient.Scan(remoteDevice);
			else
				webServiceClient.ScanForEnrollment(remoteDevice);
		}

		public void CancelScan()
		{
			webServiceClient.CancelScan(remoteDevice);
		}

		public string GetLastTemplate()
		{
			return webServiceClient.ReadLastScanTemplate(remoteDevice);
		}

		public string GetLastUser()
		{
			// Returns the id cached by the last identification callback or by SetLastUser, or null
			// if neither has run.
			return lastUser;
		}

		/// <summary>
		/// Always returns true; any caller can overwrite the cached id, null included.
		/// </summary>
		public bool SetLastUser(string userId)
		{
			lastUser = userId;
			return true;
		}

		public event ScanEventHandler Scanned;

		/// <summary>
		/// The scanner argument is ignored and the sender is always this instance; with no
		/// subscribers, nothing happens.
		/// </summary>
		private void NotifyScanned(IScannerDevice scanner, string userId)
		{
			if (Scanned != null)
			{
				Scanned(this, userId);
			}
		}
		#endregion

		#region IStoreDevice implementation

		public User GetUser(string _id)
		{
			return webServiceClient.GetUser(remoteDevice, _id);
		}

		public User[] GetUsers()
		{
			return webServiceClient.GetUsers(remoteDevice);
		}

		public void CreateUser(User _user, Fingerprints[] _fingers)
		{
			webServiceClient.CreateUser(remoteDevice, _user, _fingers);
		}

		public void CreateUsers(User[] _user, Fingerprints[][] _fingers)
		{
			webServiceClient.CreateUsers(remoteDevice, _user, _fingers);
		}

		/// <summary>
		/// Returns true whenever the remote call returns; a failure on the service side arrives as
		/// an exception, not as false.
		/// </summary>
		public bool DeleteUser(string _id)
		{
			webServiceClient.DeleteUser(remoteDevice, _id);
			return true;
		}

		public bool DeleteAllUsers()
		{
			webServiceClient.DeleteAllUsers(remoteDevice);
			return true;
		}

		public Schedule[] GetSchedules()
		{
			return webServiceClient.GetSchedules(remoteDevice);
		}

		public void CreateSchedule(Schedule _schedule)
		{
			webServiceClient.CreateSchedule(remoteDevice, _schedule);
		}

		public void DeleteSchedule(long _id)
		{
			webServiceClient.DeleteSchedule(remoteDevice, _id);
		}

		public void DeleteAllSchedules()
		{
			webServiceClient.DeleteAllSchedules(remoteDevice);
		}

		public void SetUserSchedule(string _idUser, long _idSchedule)
		{
			webServiceClient.SetUserSchedule(remoteDevice, _idUser, _idSchedule);
		}

		public long GetUserSchedule(string _idUser)
		{
			return webServiceClient.GetUserSchedule(remoteDevice, _idUser);
		}

		public Fingerprints[] GetUserFingerprints(string _idUser)
		{
			return webServiceClient.GetUserFingerprints(remoteDevice, _idUser);
		}

		public int GetUsersCapacity()
		{
			return webServiceClient.GetUsersCapacity(remoteDevice);
		}
		public int GetTemplatesCapacity()
		{
			return webServiceClient.GetTemplatesCapacity(remoteDevice);
		}

		public int GetUsersCount()
		{
			return webServiceClient.GetUsersCount(remoteDevice);
		}

		public int GetTemplatesCount()
		{
			return webServiceClient.GetTemplatesCount(remoteDevice);
		}

		#endregion

		#region IDisplayDevice implementation

		public void SetBackground(byte[] _image)
		{
			webServiceClient.SetBackground(remoteDevice, _image);
		}

		public void SetUserInfo(string _id, string _dept, string _message, int _duration, byte[] _image)
		{
			webServiceClient.SetUserInfo(remoteDevice, _id, _dept, _message, _duration, _image);
		}

		public bool GetUserInfo(string _id, ref string _dept, ref string _message, ref int _duration, ref byte[] _image)
		{
			return webServiceClient.GetUserInfo(remoteDevice, _id, ref _dept, ref _message, ref _duration, ref _image);
		}

		public void SetEvent(int _key, Event _event)
		{
			webServiceClient.SetEvent(remoteDevice, _key, _event);
		}

		/// <summary>
		/// Sends one remote SetEvent per record, in array order, instead of the client's batch
		/// SetEvents. If a call fails partway, the earlier records stay set on the device. A null
		/// array throws NullReferenceException.
		/// </summary>
		public void SetEvents(EventRecord[] events)
		{
			foreach (EventRecord e in events)
			{
				this.SetEvent(e.Key, e.Event);
			}
		}

		public Event GetEvent(int _key)
		{
			return webServiceClient.GetEvent(remoteDevice, _key);
		}

		public EventRecord[] GetEvents()
		{
			return webServiceClient.GetEvents(remoteDevice);
		}

		public bool DeleteEvent(int _key)
		{
			return webServiceClient.DeleteEvent(remoteDevice, _key);
		}

		public bool DeleteAllEvents()
		{
			return webServiceClient.DeleteAllEvents(remoteDevice);
		}

		public event NewEventsEventHandler NewEvents;
		/// <summary>
		/// The display argument is ignored, and handlers always receive this instance.
		/// </summary>
		public void NotifyNewEvents(IDisplayDevice display)
		{
			if (NewEvents != null)
			{
				NewEvents(this);
			}
		}

		#endregion

		#region ILoggerDevice

		public event SelectionEventsEventHandler SelectionEvents;

		/// <summary>
		/// Raises SelectionEvents with the given values when there are subscribers; a subclass can
		/// override it to change or suppress the event.
		/// </summary>
		protected virtual void NotifySelectionEvents(string idUser, int workCode, DateTime time, bool success)
		{
			if (SelectionEvents != null)
			{
				SelectionEvents(this, idUser, workCode, time, success);
			}
		}

		/// <summary>
		/// Each read and each write is a separate round trip to the service.
		/// </summary>
		public DateTime Time
		{
			get
			{
				return webServiceClient.GetTime(remoteDevice);
			}
			set
			{
				webServiceClient.SetTime(remoteDevice, value);
			}
		}

		public LogItem[] GetLog()
		{
			return webServiceClient.GetLog(remoteDevice);
		}

		public void ClearLog()
		{
			webServiceClient.ClearLog(remoteDevice);
		}

		public void RecordLog(LogItem item)
		{
			webServiceClient.RecordLog(remoteDevice, item);
		}
		#endregion

		#region IMatcherUsingDevice
		public void StartIdentify()
		{
			webServiceClient.StartIdentify(remoteDevice);
		}

		public void StopIdentify()
		{
			webServiceClient.StopIdentify(remoteDevice);
		}

		public bool Verify(string userId, string template)
		{
			return webServiceClient.Verify(remoteDevice, userId, template);
		}

		public string Identify(string template)
		{
			return webServiceClient.Identify(remoteDevice, template);
		}
		#endregion

		#region IDevice implementation
		public void Dispose()
		{
			if (disposed) return;

			if (webServiceClient != null)
			{
				// Mono never completes the close of a duplex net.tcp session, and waits for it only
				// as long as it is told: the binding's close timeout is passed on, and when it runs
				// out the channel is aborted instead.
				try
				{
					// Any exception other than TimeoutException propagates and leaves disposed
					// false, so a later Dispose call tries again.
					webServiceClient.InnerChannel.Close(webServiceClient.Endpoint.Binding.CloseTimeout);
					webServiceClient.Close();
				}
				catch (TimeoutException) { webServiceClient.Abort(); }
			}
			disposed = true;
			GC.SuppressFinalize(this);
		}
		#endregion

		#region INetDevice implementation

		public void Connect(string _ip)
		{
			// The driver name matches this class's DriverName attribute, and no port is set on
			// this overload.
			VTInfo vtInfo = new VTInfo();
			vtInfo.driver = "vtproxy";
			vtInfo.ip = _ip;

			Configure(null, vtInfo);
		}

		public void Connect(string _ip, long _port)
		{
			VTInfo vtInfo = new VTInfo();
			vtInfo.driver = "vtproxy";
			vtInfo.ip = _ip;
			// Convert.ToInt32 throws OverflowException for a value outside the int range before
			// Configure is reached.
			vtInfo.port = Convert.ToInt32(_port);

			Configure(null, vtInfo);
		}

		public void Disconnect()
		{
			// The six operations from here to SetIP are not forwarded to the client; each throws
			// ERR_NOT_IMPLEMENTED.
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public void SwitchOff()
		{
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public void Restart()
		{
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public void Escape()
		{
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public string GetFirmwareVersion()
		{
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public void SetIP(string _ip)
		{
			throw new IxriTecException(ErrorMessage.ERR_NOT_IMPLEMENTED);
		}

		public bool IsAlive()
		{
			// Unlike the other members, this checks for a client first and throws the traced
			// exception when there is none.
			CheckWebServiceClient();

			// Convert.ToBoolean maps the service's 0 to false and any other value to true.
			return Convert.ToBoolean(webServiceClient.IsAlive(remoteDevice));
		}
		#endregion
	}
}
