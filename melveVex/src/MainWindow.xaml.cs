/*
 * Connects to the fingerprint web service, requires an administrator login when users exist, and
 * offers an enrollment action. The client is created with this window as its callback instance, so
 * service notifications arrive here and are forwarded to the enrollment dialog only while it is
 * open. Connect runs before Login, and both run before InitializeComponent; a failure in either
 * ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;
using System.Net;
using System.ServiceModel;

namespace melveVex
{
    public partial class MainWindow : Window, IWebServiceExCallback
    {
		static TraceSource tracer = new TraceSource("melveVex");

		WebServiceExClient client;
		DalbeNix.RemoteDevice device;
		EnrollingWindow enrollingWnd;
		string loggedUserName;
		
		public MainWindow()
		{
			Connect();
			Login();
			InitializeComponent();
		}

		private void Connect()
		{
			try 
			{
				client = new WebServiceExClient(new InstanceContext(this));
				
				var localIPAddresses = new List<IPAddress>(Dns.GetHostAddresses(Dns.GetHostName()));
				localIPAddresses.RemoveAll(i => i.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork);
				// The duplex binding needs an address for callbacks: the host's first IPv4 address
				// on port 8001. With no IPv4 address the index throws, and the catch below exits.
				var callbackUri = new Uri(String.Format("http://{0}:{1}/theClientAdmin/", localIPAddresses[0],8001));
				((WSDualHttpBinding)client.Endpoint.Binding).ClientBaseAddress = callbackUri;

                device = client.GetRemoteDevice("driver=vtlite");
                if (device == null)
                {
                    tracer.TraceEvent(TraceEventType.Critical, 0, "Error while initializing: GetRemoteDevice(driver=vtlite) returned null.");
                    MessageBox.Show("An unidentified error occured. The application will end.", Title);
                    Environment.Exit(1);
                }
			}
			catch (Exception ex) 
			{
				tracer.TraceEvent(TraceEventType.Critical, 0, String.Format("Error while initializing: {0}", ex.ToString()));
				MessageBox.Show("An unidentified error occured. The application will end.", Title);
				Environment.Exit(1);
			}
		}

		private void Login()
		{
            // With no users recorded, login is skipped and the title shows a placeholder instead
            // of a name.
            if (client.GetUsersCount(device) == 0)
            {
                loggedUserName = "(No users recorded)";
            }
            else
            {
                var loginWnd = new LoginWindow(client, device);
                loginWnd.ShowDialog();

                // Covers both Exit and three failed attempts in LoginWindow.
                if (!loginWnd.IsLoggedIn)
                {
                    tracer.TraceEvent(TraceEventType.Critical, 0, "Error while initializing: Login failed.");
                    Environment.Exit(1);
                }

                loggedUserName = loginWnd.UserName;
            }
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			Title +=  " - " + loggedUserName;
			Update();
			cboxActions.Focus();
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				client.CancelScan(device);
				client.Close();
			}
			catch (Exception ex) 
			{
				// Errors on shutdown are only traced, not shown.
				tracer.TraceEvent(TraceEventType.Critical, 0, String.Format("Error while unloading: {0}", ex.ToString()));
			}
		}

		private void Update()
		{
		}

		private void btnExecute_Click(object sender, RoutedEventArgs e)
		{
            ComboBoxItem selectedItem = cboxActions.SelectedItem as ComboBoxItem;
            // Only the combo item named Enrolling has an action; other selections do nothing.
            if (selectedItem != null && selectedItem.Name == "Enrolling")
            {
                // The field is set for the dialog's lifetime so callbacks reach it, and cleared
                // afterwards so later notifications are dropped.
                enrollingWnd = new EnrollingWindow(client, device);
                enrollingWnd.ShowDialog();
                enrollingWnd = null;
            }
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        private void cboxActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			Update();
        }

		/// <summary>
		/// Each callback forwards only while the enrollment dialog is open and is ignored
		/// otherwise.
		/// </summary>
		void IWebServiceExCallback.NotifyIdentification(string userID)
		{
			if (enrollingWnd != null) enrollingWnd.NotifyIdentification(userID);
        }

		void IWebServiceExCallback.NotifyEnrollingSuccess(string template)
		{
			if (enrollingWnd != null) enrollingWnd.NotifyEnrollingSuccess(template);
        }

		void IWebServiceExCallback.NotifyEnrollingProgress()
		{
			if (enrollingWnd != null) enrollingWnd.NotifyEnrollingProgress();
        }

		void IWebServiceExCallback.NotifyNewEvents()
		{
        }
	}
}
