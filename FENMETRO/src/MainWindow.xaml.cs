/*
 * Runs a tray-resident WPF window for a fingerprint terminal. It talks to the fingerprint service
 * through a WCF duplex client, shows the identified user, lets them pick an incidence, and records
 * each identification both to the service and as JSON over a local WebSocket. The constructor
 * builds the tray menu, timers and images, enters Connecting, and starts a background thread. That
 * thread gets the device and posts ScanningHide to the UI thread; leaving Connecting this way runs
 * CompleteConfiguration, which subscribes to notifications and starts scanning. Service callbacks
 * store the user id and dispatch NotifyIdentification to the UI thread. lastUserID,
 * previousUserID, currentState and mapMessageToKey are shared between these paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Forms;
using Drawing = System.Drawing;
using System.ServiceModel;
using System.Text;
using System.Runtime.Serialization.Json;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;
using WebSocketSharp;
using IxriTec.Core;
using DalbeNix;
using VTMonitoring = quariVan.VTMonitoring;

namespace FENMETRO
{/// <summary>
    /// Interación lógica para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IDisposable, IWebServiceExCallback
    {
        /// <summary>
        /// Every critical and error path below writes the exception text here before showing a
        /// message box or exiting.
        /// </summary>
        private static TraceSource tracer = new TraceSource("quariVan");
		/// <summary>
		/// Holds a user whose incidence selection was still pending when a newer identification
		/// arrived. NotifyIdentification records that user's log and then clears this field.
		/// </summary>
		private string previousUserID = null;
        private ContextMenu menu;
        private NotifyIcon notifyIcon;
        /// <summary>
        /// Maps each event message shown in cboxActions to its workcode key. ReloadCboxActions
        /// rebuilds it, and the selected item's text is looked up here when a log is recorded.
        /// </summary>
        private Dictionary<string, int> mapMessageToKey;
        /// <summary>
        /// Only ActionMustClose sets this. While it is false, Window_Closing cancels the close and
        /// hides the window instead. Once it is true, NotifyIdentification returns early.
        /// </summary>
        private bool mustClose;
        /// <summary>
        /// Lets Dispose run its cleanup at most once, whether it is called directly or from the
        /// finalizer.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Connecting lasts until the background thread has the device. SetState has cases for the
        /// first five values; NotConnected only clears the message and updates currentState.
        /// </summary>
        private enum State { Connecting, ScanningHide, RecoveringInfo, ScanningVisible, WaitingSelection, NotConnected };
        private State currentState;
        private System.Windows.Forms.Timer timerForClock;
        private System.Windows.Forms.Timer timerForHide;

        private System.Windows.Media.ImageSource defaultFoto;
        private System.Windows.Media.ImageSource[] images;

        /// <summary>
        /// The values index the images array, so their order must match the order in which the
        /// constructor loads the three images.
        /// </summary>
        private enum Led
        {
            NotConnected = 0,
            Waiting = 1,
            Identify = 2
        };

        /// <summary>
        /// The background thread assigns both fields; after that, only UI-thread code and callbacks
        /// use them.
        /// </summary>
        private RemoteDevice device;
        private WebServiceExClient client;
        private WebSocket websocket = null;
        /// <summary>
        /// Holds the id of the most recently identified user. The service callback sets it and the
        /// UI thread reads it. While it is non-null, hiding the window records a log for that user.
        /// </summary>
        private string lastUserID;
        private Thread connectionThread;
        /// <summary>
        /// {0} takes a short description of the operation that failed, for example "recovering user
        /// info".
        /// </summary>
        private const string errorMsgFormat = "An unexpected error occurs while {0}. The application will ignore it and continue. Check the \"Virtual Terminal Windows Service\" is operating correctly.";

        public MainWindow()
        {
            // Other UI cultures abandon startup. The constructor returns before
            // InitializeComponent, so no tray icon, timers or connection thread are created.
            if (System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName != "en" &&
                System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName != "es")
            {
                System.Windows.Forms.MessageBox.Show("This application only works with English or Spanish Windows versions", "SOLMEVIKConsoleHost", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            InitializeComponent();

            //Initilizate and start NotifyIcon.....
            EventHandler actionShowClick = delegate(Object o, EventArgs a)
            {
                lblMessage.Text = "Identifíquese...";

                SetState(State.ScanningVisible, false);
            };

            menu = new ContextMenu();
            menu.MenuItems.AddRange(new MenuItem[]{
                new MenuItem("Mostrar", actionShowClick),
                new MenuItem("-"),
                new MenuItem("Cerrar", (x, y) => ActionMustClose())
            });
            //Disable menú.....
            foreach (MenuItem item in menu.MenuItems) item.Enabled = false;
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = quariVan.Properties.Resources.AppIcon;
            notifyIcon.ContextMenu = menu;
            notifyIcon.Text = Title;
            notifyIcon.DoubleClick += actionShowClick;
            notifyIcon.Visible = true;

            //Positioning window on right-bottom.....
            var workingRectangle = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // Places the window at the bottom-right of the primary screen's working area, above
            // the taskbar.
            this.Top = workingRectangle.Height - this.Height;
            this.Left = workingRectangle.Width - this.Width;

            //Initializing timers and handlers for timers and mouse events...
            timerForClock = new System.Windows.Forms.Timer();
            // Refreshes the date and time labels once per second. ScanningVisible starts it and
            // ScanningHide stops it.
            timerForClock.Tick += new EventHandler((x, y) => UpdateDateTimeLabels());
            timerForClock.Interval = 1000; //1 second.....

            timerForHide = new System.Windows.Forms.Timer();
            // Acts as a one-shot timer: it stops itself and then hides the window through
            // ScanningHide. Hiding also records any pending log, with 0xFFFF when no incidence was
            // chosen.
            timerForHide.Tick += new EventHandler((x, y) =>
            {
                timerForHide.Stop();

                //Hide window....
                SetState(State.ScanningHide);
            });
            timerForHide.Interval = 10000; //10 seconds......

            // Hovering pauses auto-hide. Leaving the window hides it at once rather than
            // restarting the timer.
            this.MouseEnter += new System.Windows.Input.MouseEventHandler((x, y) => timerForHide.Stop());
            this.MouseLeave += new System.Windows.Input.MouseEventHandler((x, y) =>
            {
                SetState(State.ScanningHide);
            });

            //Load images......
            defaultFoto = LoadFromResource("Resources/Foto.png");

            // The order must follow the Led values 0, 1 and 2.
            images = new ImageSource[] {
                LoadFromResource("Resources/NotConnected.png"),
                LoadFromResource("Resources/Waiting.png"),
                LoadFromResource("Resources/Identify.png")
            };

            //Set valid state.....
            SetState(State.Connecting);

            // The connection work runs off the UI thread because it blocks on service calls and
            // then loops forever as a watchdog.
            connectionThread = new System.Threading.Thread(ConnectionThreadRun);
            connectionThread.Start();
            if (this.WindowState == System.Windows.WindowState.Minimized) this.WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// The finalizer delegates to Dispose, which suppresses further finalization once it
        /// completes.
        /// </summary>
        ~MainWindow()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (disposed) return;

            //Clean system tray icon
            try
            {
                // Waits up to 10 seconds and then aborts the thread. On success the thread loops
                // forever, so the join normally times out.
                if (connectionThread != null && connectionThread.IsAlive)
                {
                    connectionThread.Join(10000);
                    connectionThread.Abort();
                }
                // If any step throws, the exception is swallowed and the steps after it are
                // skipped. disposed is still set to true.
                client.CancelScan(device);
                client.Close();
                timerForClock.Dispose();
                timerForHide.Dispose();
                notifyIcon.Dispose();
                menu.Dispose();
            }
            catch (System.Exception) { /* Ignorando cualquier excepción......*/ }

            disposed = true;

            GC.SuppressFinalize(this);
        }
        #region Others Actions
        /// <summary>
        /// Builds the WCF client with this window as the callback target, points the service's
        /// callbacks at this host, gets the device, then watches the connection. Any exception,
        /// including one raised by the watchdog loop, is traced and shown, and the process exits
        /// with code 1. The method never returns normally.
        /// </summary>
        private void ConnectionThreadRun()
        {
            try
            {
                client = new WebServiceExClient(new System.ServiceModel.InstanceContext(this));

                // Initialize WebSocket connection
                websocket = new WebSocket("ws://127.0.0.1:4649/Monitoring");

                // Buscar la dirección IP
                List<System.Net.IPAddress> ips = new List<System.Net.IPAddress>(System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()));
                // Keeps only IPv4 addresses and uses the first one as the callback host. If none
                // remain, ips[0] throws and the catch ends the process.
                ips.RemoveAll(i => i.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork);

                // Especificar la base uri
                Uri baseuri = new Uri(String.Format("http://{0}:8000/vtGuiClient/", ips[0]));
                ((WSDualHttpBinding)client.Endpoint.Binding).ClientBaseAddress = baseuri;

                // Incrementar el timeout del canal.....
                ((WSDualHttpBinding)client.Endpoint.Binding).ReceiveTimeout = TimeSpan.MaxValue;
                ((WSDualHttpBinding)client.Endpoint.Binding).ReliableSession.InactivityTimeout = TimeSpan.MaxValue;

                client.InnerDuplexChannel.Faulted += InnerDuplexChannel_Faulted;
                client.InnerDuplexChannel.Opened += InnerDuplexChannel_Opened;

                device = client.GetRemoteDevice("Driver=vtlite");
                // A null device is turned into an exception so the catch reports it and exits.
                if (device == null) throw new Exception("Failed to access to VT device");

                // SetState touches WPF controls, so it is marshalled to the UI thread. Because
                // currentState is still Connecting, this transition runs CompleteConfiguration.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate { SetState(State.ScanningHide); });
                // Connect to the host
                websocket.ConnectAsync();

                // The watchdog checks the device through the service, then the socket, once per
                // minute. A zero result or a dead socket throws, which ends the process.
                while (true)
                {
                    Thread.Sleep(new TimeSpan(0, 1, 0));//wait one minute
                    if (client.IsAlive(device) == 0) throw new Exception("Lost Connection with the fingerprint device.");
                    if (!websocket.IsAlive) throw new Exception("Lost Connection with the ws.");
                }
            }
            catch (System.Exception exception)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, string.Format("Error while initializing: {0}", exception.ToString()));
                System.Windows.MessageBox.Show("There is not installed or connected any fingerprint device.", "VT GUI");
                Environment.Exit(1);
            }
        }

        private void InnerDuplexChannel_Opened(object sender, EventArgs e)
        {
            tracer.TraceEvent(TraceEventType.Information, 0, "Connection Opened with server.");
        }

        /// <summary>
        /// Only traces the fault; the process is ended by the watchdog loop, not here.
        /// </summary>
        private void InnerDuplexChannel_Faulted(object sender, EventArgs e)
        {
            tracer.TraceEvent(TraceEventType.Critical, 0, "Lost Connection with server.");
        }

        /// <summary>
        /// Runs on the UI thread from SetState. It subscribes to identification and new-event
        /// notifications, starts scanning, fills the incidence list and enables the tray menu. Any
        /// failure traces, informs the user and exits with code 1.
        /// </summary>
        private void CompleteConfiguration()
        {
            try
            {
                client.AttachFor(new DalbeNix.Notification[] { DalbeNix.Notification.Identification, DalbeNix.Notification.NewEvents });
                client.Scan(device);

                ReloadCboxActions();

                foreach (MenuItem item in menu.MenuItems) item.Enabled = true;

                // Drops the connecting suffix that SetState(Connecting) added to the tooltip.
                notifyIcon.Text = Title;
            }
            catch (System.Exception exception)
            {
                tracer.TraceEvent(TraceEventType.Critical, 0, string.Format("Error while initializing: {0}", exception.ToString()));
                System.Windows.MessageBox.Show("An unidentified error occured. The application will end.", "VT GUI");
                Environment.Exit(1);
            }
        }

        private void SetState(State state)
        {
            SetState(state, true);
        }

        /// <summary>
        /// With replaceMessage false, the state's message is appended to the current lblMessage
        /// text after a space. This lets callers set a specific text first: a failure text followed
        /// by ScanningVisible yields that text plus a trailing space.
        /// </summary>
        private void SetState(State state, bool replaceMessage)
        {
            string message = string.Empty;

            switch (state)
            {
                case State.Connecting:
                    notifyIcon.Text = Title + ": Conectando...";
                    break;
                case State.ScanningHide:
                    // Hiding closes the current identification. The pending user is logged with
                    // the selected incidence's workcode, or with 0xFFFF when nothing is selected.
                    if (lastUserID != null)
                    {
                        if (cboxActions.SelectedValue == null) RecordLog(lastUserID, 0xFFFF);
                        else RecordLog(lastUserID, this.mapMessageToKey[cboxActions.SelectedValue.ToString()]);
                    }

                    // currentState is only updated at the end of this method, so only the first
                    // transition out of Connecting completes the configuration.
                    if (this.currentState == State.Connecting) CompleteConfiguration();

                    lastUserID = null;
                    lblUserName.Content = "";
                    message = "";
                    imgToShow.Source = defaultFoto;
                    cboxActions.SelectedValue = null;
                    cboxActions.IsEnabled = false;
                    txtStatus.Text = "ESPERANDO HUELLA";
                    imgStatus.Source = images[(int)Led.Waiting];

                    timerForClock.Stop();
                    timerForHide.Stop();

                    // Only the window is hidden; scanning continues, and the next identification
                    // shows the window again.
                    ActionHide();
                    break;

                case State.RecoveringInfo:
                    message = "Recuperando información de usuario...";
                    imgToShow.Source = defaultFoto;
                    break;

                // Leaves imgStatus and txtStatus untouched, so callers set them before entering
                // this state.
                case State.ScanningVisible:
                    imgToShow.Source = defaultFoto;
                    cboxActions.IsEnabled = false;

                    UpdateDateTimeLabels();

                    timerForClock.Start();
                    timerForHide.Start();

                    ActionShow();
                    break;

                case State.WaitingSelection:
                    // The list is enabled only when it has items. Restarting the hide timer gives
                    // the user 10 seconds to choose before the default workcode is recorded.
                    if (cboxActions.Items.Count > 0)
                    {
                        message = "Por favor, seleccione una Incidencia.";
                        cboxActions.IsEnabled = true;
                    }
                    else message = "No hay Incidencias configuradas.";

                    imgStatus.Source = images[(int)Led.Identify];
                    txtStatus.Text = "IDENTIFICACIÓN CORRECTA";

                    timerForHide.Start();

                    ActionShow();
                    break;
            }


            // Assigned last so that the switch above still sees the previous state.
            lblMessage.Text = replaceMessage ? message : string.Format("{0} {1}", lblMessage.Text, message);
            currentState = state;
        }

        private void UpdateDateTimeLabels()
        {
            DateTime currentDateTime = DateTime.Now;

            // The date uses the current culture's short date pattern; the time uses a 24-hour
            // clock.
            lblDate.Content = string.Format("{0:d}", currentDateTime);
            lblHour.Content = string.Format("{0:HH:mm:ss}", currentDateTime);
        }

        /// <summary>
        /// Native GDI call that releases the bitmap handle created by GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Decodes encoded image bytes through System.Drawing, then converts them into a WPF
        /// BitmapSource. Bytes that Image.FromStream cannot decode raise an exception to the
        /// caller.
        /// </summary>
        private BitmapSource ConvertByteArrayToBitmapSource(byte[] array)
        {
            // The GDI bitmap is copied into the BitmapSource, so it, the Bitmap and the stream are
            // released here.
            using (MemoryStream stream = new MemoryStream(array))
            using (Drawing.Bitmap theBitmap = (Drawing.Bitmap)Drawing.Image.FromStream(stream))
            {
                IntPtr hBitmap = theBitmap.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        /// <summary>
        /// Builds a BitmapImage from a relative or absolute URI; the constructor passes paths under
        /// Resources.
        /// </summary>
        private BitmapSource LoadFromResource(string strResource)
        {
            BitmapImage theBitmap = new BitmapImage();

            theBitmap.BeginInit();
            theBitmap.UriSource = new Uri(strResource, UriKind.RelativeOrAbsolute);
            theBitmap.EndInit();

            return theBitmap;
        }

        /// <summary>
        /// Runs on the UI thread after the callback has stored lastUserID. It first settles any
        /// earlier pending user, then looks up the new user, updates the window and sends a success
        /// or failure record over the WebSocket.
        /// </summary>
        private void NotifyIdentification()
        {
			if (previousUserID != null)
			{
				// The current selection still belongs to the earlier user because the window has
				// not yet been refreshed. RecordLog's guard passes because previousUserID is
				// non-null.
				if (cboxActions.SelectedValue == null) RecordLog(previousUserID, 0xFFFF);
				else RecordLog(previousUserID, this.mapMessageToKey[cboxActions.SelectedValue.ToString()]);
				previousUserID = null;
			}
			
            if (this.mustClose) return;
            // Defaults describe an unknown user with a failed identification; the success path
            // overwrites them.
            VTMonitoring.User user = new VTMonitoring.User();
            user.Code = "0"; user.Id = 0;

            VTMonitoring.Log log = new VTMonitoring.Log();
            log.DateTime = DateTime.Now;
            log.Event = VTMonitoring.Log.EventType.IDENTIFY_FAIL;
            log.Identification = VTMonitoring.Log.IdentificationType.Fingerprint;
            log.Workcode = 0xFFFF;

            // A null id is handled as an unrecognised fingerprint: the window shows the failure
            // and a failure record is sent.
            if (lastUserID == null)
            {
                lblUserName.Content = "";
                cboxActions.SelectedValue = null;
                cboxActions.IsEnabled = false;
                lblMessage.Text = "Huella no identificada. Intentelo de nuevo.";
                imgStatus.Source = images[(int)Led.NotConnected];
                txtStatus.Text = "IDENTIFICACIÓN INCORRECTA";
                SetState(State.ScanningVisible, false);
                log.Event = VTMonitoring.Log.EventType.IDENTIFY_FAIL;
                this.SendLogToWebSocket(user, log);
                return;
            }

            IxriTec.Core.User userData;
            string message = null, externalId = null;
            int transferLevel = 0;
            byte[] photo = null;

            try
            {
                userData = client.GetUser(device, lastUserID);

                // GetUserInfo returns externalId, message, transferLevel and photo through ref
                // parameters. A false result or a null name is treated as a failure.
                bool getUserInfoSuccess = client.GetUserInfo(device, lastUserID, ref externalId, ref message, ref transferLevel, ref photo);

                if (userData.Name == null || getUserInfoSuccess == false)
                {
                    lastUserID = null;
                    lblUserName.Content = "";
                    lblMessage.Text = "Error al recuperar la información de usuario.";
                    imgStatus.Source = images[(int)Led.NotConnected];
                    txtStatus.Text = "IDENTIFICACIÓN INCORRECTA";
                    SetState(State.ScanningVisible, false);
                    log.Event = VTMonitoring.Log.EventType.IDENTIFY_FAIL;
                    this.SendLogToWebSocket(user, log);
                    return;
                }
            }
            catch (System.Exception exception)
            {
                // On a service exception the id is dropped, the window state is left as it was,
                // and nothing is sent over the WebSocket.
                lastUserID = null;

                tracer.TraceEvent(TraceEventType.Error, 0, exception.ToString());
                System.Windows.MessageBox.Show(string.Format(errorMsgFormat, "recovering user info"), this.Title);
                return;
            }

            lblUserName.Content = userData.Name;
            // A non-empty service message gets a trailing period, so "Hello" is shown as "Hello.".
            lblMessage.Text = message != null && message.Length > 0 ? string.Format("{0}.", message) : string.Empty;
            imgToShow.Source = photo == null ? defaultFoto : ConvertByteArrayToBitmapSource(photo);

            // The UI is updated before the record is built. For int.Parse to succeed, userData.ID
            // must be a decimal integer string.
            SetState(State.WaitingSelection, false);
            user.Id = int.Parse(userData.ID);
            user.Code = userData.ExternalID;
            user.Name = userData.Name;
            user.Photo = photo;
            log.Event = VTMonitoring.Log.EventType.IDENTIFY_SUCCESS;
            log.Message = message;
            this.SendLogToWebSocket(user, log);
        }

        private void ActionShow()
        {
            Visibility = Visibility.Visible;
        }

        private void ActionHide()
        {
			Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// mustClose is set before Close so that Window_Closing lets the close go through. The
        /// process then exits with code 1.
        /// </summary>
        private void ActionMustClose()
        {
            mustClose = true;
            Close();
            client.Close();
            Environment.Exit(1);
        }

        private void ActionLaunchAdmin() {
            // Starts the named executable with no arguments.
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = "melveVex.exe";
            proc.StartInfo.Arguments = "";
            proc.Start();
        }

        private void RecordLog(string userId, int workCode)
        {
            // Returns unless one of the two pending ids is set. The caller still passes the user
            // id explicitly.
            if (lastUserID == null && this.previousUserID == null) return;
            try
            {
                // Every record is stamped with local time and Access true. The workcode is either
                // a mapped incidence key or 0xFFFF.
                LogItem log = new LogItem();
                log.IDUser = userId;
                log.Time = DateTime.Now;
                log.Access = true;
                log.WorkCode = workCode;

                client.RecordLog(device, log);
            }
            catch (System.Exception exception)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, exception.ToString());
                System.Windows.MessageBox.Show(string.Format(errorMsgFormat, "recording the event (marcaje)"), this.Title);
                return;
            }
        }

        // Translate Users to Json and send JSON string to WebSocket
        private void SendLogToWebSocket(VTMonitoring.User user, VTMonitoring.Log log)
        {
            // Combines user and log into one LogInfo, so each WebSocket message carries both.
            VTMonitoring.LogInfo loginfo = new VTMonitoring.LogInfo();
            loginfo.User = user;
            loginfo.Log = log;
            string json = ToJson<VTMonitoring.LogInfo>(loginfo);
            websocket.Send(json);
        }

        private static String ToJson<T>(T instance)
        {
            // DataContractJsonSerializer follows the data-contract attributes of T.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));

            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, instance);
                // The serializer writes UTF-8.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Called by CompleteConfiguration and by NotifyNewEvents. The map is always replaced. When
        /// the service returns events, the list is rebuilt from them; when it returns null, the old
        /// items stay but the list is disabled.
        /// </summary>
        private void ReloadCboxActions()
        {
            mapMessageToKey = new Dictionary<string, int>();

            EventRecord[] eventsRecord = client.GetEvents(device);

            if (eventsRecord != null)
            {
                cboxActions.Items.Clear();
                foreach (EventRecord eventRecord in eventsRecord)
                {
                    // A message that appears twice makes Dictionary.Add throw ArgumentException.
                    mapMessageToKey.Add(eventRecord.Event.message, eventRecord.Key);
                    cboxActions.Items.Add(eventRecord.Event.message);
                }
                cboxActions.IsEnabled = true;
            }
            else cboxActions.IsEnabled = false;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Closing from the window chrome only hides the window and records any pending log. Only
        /// ActionMustClose lets the close happen.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!mustClose)
            {
                e.Cancel = true;

                SetState(State.ScanningHide);
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape hides the window the same way the hide timer does.
            if (e.Key == Key.Escape) SetState(State.ScanningHide);
        }
        #endregion

        #region IWebServiceExCallback
        /// <summary>
        /// Runs on a WCF thread, so it only stores ids and queues the UI work. If a selection is
        /// pending, the current user moves to previousUserID before being overwritten, so their log
        /// is not lost.
        /// </summary>
        void IWebServiceExCallback.NotifyIdentification(string userID)
        {
			if (currentState == State.WaitingSelection)
            {
                if (lastUserID != null) previousUserID = lastUserID;                
            }
			
			lastUserID = userID;
            try
            {
                // BeginInvoke only queues the call. Exceptions thrown later inside
                // NotifyIdentification are not caught by this try.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(NotifyIdentification));
            }
            catch (System.Exception exception)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, exception.ToString());
                System.Windows.MessageBox.Show(string.Format(errorMsgFormat, "receiving capture notification from VT service"), this.Title);
                return;
            }
        }

        void IWebServiceExCallback.NotifyEnrollingSuccess(string template) { }
        void IWebServiceExCallback.NotifyEnrollingProgress() { }

        void IWebServiceExCallback.NotifyNewEvents()
        {
            try
            {
                // Rebuilds the incidence list on the UI thread whenever the service reports
                // changed event definitions.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(ReloadCboxActions));
            }
            catch (System.Exception exception)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, exception.ToString());
                System.Windows.MessageBox.Show(string.Format(errorMsgFormat, "receiving new events notification from VT service"), this.Title);
                return;
            }
        }
        #endregion

    }
}
