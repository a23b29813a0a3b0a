/*
 * Collects a new user's details, captures one fingerprint template from the remote device and
 * creates the user with it through the client. Record validates the form and then does one of two
 * things: it claims device notifications and starts an enrollment scan, or it enrolls at once if a
 * template is already held. The template arrives through NotifyEnrollingSuccess, which queues
 * TryEnroll. The template and finish fields are the shared state, and Update reads finish to lock
 * the form once the user exists.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;
using IxriTec.Core;
using DalbeNix;
using System.ServiceModel;
using System.Windows.Threading;

namespace melveVex
{
    public partial class EnrollingWindow : Window, IWebServiceExCallback
    {
		static TraceSource tracer = new TraceSource("melveVex");
		WebServiceExClient client;
		DalbeNix.RemoteDevice device;
		/// <summary>
		/// True when the device was scanning for verification as the window opened; Window_Closed
		/// restarts scanning only in that case.
		/// </summary>
		bool itWasScanning;
		/// <summary>
		/// Null until a scan succeeds, and reset to null by a failed scan, so that Record then
		/// starts a new scan.
		/// </summary>
		string template;
		bool finish;
        bool isFirstUser;
		
		public EnrollingWindow(WebServiceExClient client, DalbeNix.RemoteDevice device)
		{
			this.client = client;
			this.device = device;
            // With no users on the device, the first user must be an administrator; index 1 of the
            // level box maps to ADMINISTRATOR in TryEnroll.
            this.isFirstUser = client.GetUsersCount(device) == 0;
			InitializeComponent();
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			itWasScanning = client.GetScanState(device) == (int)OldScanState.ScanningForVerification;
			Update();
			textId.Focus();
            if (isFirstUser)
            {
                cboxSecLevel.SelectedIndex = 1;
                cboxSecLevel.IsEnabled = false;
                MessageBox.Show(this, "This is the first user to register. It will be forced to be ADMINISTRATOR.", "Information");
            }
		}

		private void Window_Closed(object sender, EventArgs e)
		{
            // Undoes the AttachFor and DisableNotificationsForOthers done by Record, whether or
            // not a scan was ever started.
            client.DettachForAll();
            client.EnableNotificationsForOthers();
			if (itWasScanning) client.Scan(device);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		
		private void btnRecord_Click(object sender, RoutedEventArgs e)
		{
			textFPInfo.Clear();

			if (textPass.Text != textRetypedPass.Text)
			{ 
				MessageBox.Show(this, "The retyped password does not coincide with the original one. Fix it.", "Input error");
				textRetypedPass.Focus();
				return;
			}

            int cardNo = -1;
            // Only validates the text: "42" passes and "4a" is rejected, but TryEnroll stores the
            // text as typed.
            if (!Int32.TryParse(textCard.Text, out cardNo))
            {
                MessageBox.Show(this, "The 'Card' field must contain an integer value. Fix it.", "Input error");
                textCard.Focus();
                return;
            }
			
			// A returned user with a non-null ID means that ID is already taken on the device.
			if (client.GetUser(device, textId.Text).ID != null)
			{
				MessageBox.Show(this, "User ID already exist. Type another one.", "Input error");
				textId.Focus();
				return;
			}
			
			if (template == null)
			{
				AppendInfoText("Trying to disable notifications for other applications...\r\n");
				// Subscribes to progress and success before claiming notifications; if the claim
				// fails, the subscription is dropped so nothing stays attached.
				client.AttachFor(new[] { Notification.EnrollProgress, Notification.EnrollSuccess });
				if (!client.DisableNotificationsForOthers())
				{
					client.DettachForAll();
					AppendInfoText("Failed to disable notifications for other applications. Please, try again later.\r\n");
					return;
				}

				// Any running scan, such as a verification scan, is cancelled before the
				// enrollment scan starts.
				client.CancelScan(device);
				client.ScanForEnrollment(device);
				AppendInfoText("Scanning fingerprint process started. Put your finger...\r\n");
			}
			else
			{
				// A template kept from an earlier scan whose enrollment failed is reused without
				// scanning again.
				TryEnroll();
			}
		}
		
		private void textXX_TextChanged(object sender, TextChangedEventArgs e)
		{
			Update();
		}

		private void Update()
		{
			textId.IsEnabled = !finish;
			textName.IsEnabled = !finish;
			textPass.IsEnabled = !finish;
			textRetypedPass.IsEnabled = !finish;
            textCard.IsEnabled = !finish;
			cboxSecLevel.IsEnabled = !isFirstUser && !finish;
			// Record needs every text field and a security level; for example, an empty card field
			// keeps it disabled.
			btnRecord.IsEnabled = !finish &&
								  textId.Text.Length > 0 &&
								  textName.Text.Length > 0 &&
								  textPass.Text.Length > 0 &&
								  textRetypedPass.Text.Length > 0 &&
                                  cboxSecLevel.SelectedIndex != -1 &&
                                  textCard.Text.Length > 0;
		}
		
		private void TryEnroll()
		{
			try
			{
				AppendInfoText("Trying to complete recording...\r\n");
				
				IxriTec.Core.User user = new IxriTec.Core.User();
				user.ID = textId.Text;
				user.Name = textName.Text;
                user.Password = textPass.Text;
                user.SecurityLevel = cboxSecLevel.SelectedIndex == 0 ? IxriTec.Core.User.SecurityLevels.USER : IxriTec.Core.User.SecurityLevels.ADMINISTRATOR;
				user.Card = textCard.Text;
				user.Enabled = true;

				IxriTec.Core.Fingerprints fingerprints = new IxriTec.Core.Fingerprints();
				fingerprints.Count = 1;
				fingerprints.Finger = 0;
				fingerprints.Templates = new string[1];
				fingerprints.Templates[0] = template;

				client.CreateUser(device, user, new IxriTec.Core.Fingerprints[] {fingerprints});
				
				// Not reached when CreateUser throws, so the form stays editable and Record
				// retries with the same template.
				finish = true;
				Update();

				btnCancel.Focus();
				AppendInfoText("User enrolled successfully.\r\n");
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Critical, 0, String.Format("Error while recording: {0}", ex.ToString()));
				AppendInfoText("An error occured while recording. Please, try again.\r\n");
			}
		}

		private void AppendInfoText(string text) 
		{
			textFPInfo.AppendText(text);
			textFPInfo.ScrollToEnd();
		}

		
        public void NotifyIdentification(string userID)
        {
        }

		public void NotifyEnrollingSuccess(string template)
		{
			try
			{
				// Stored even when null, which clears a previous template so the next Record
				// starts a fresh scan.
				this.template = template;
				Update();

				if (template != null)
				{
					AppendInfoText("Fingerprint scanning complete.\r\n");

					// BeginInvoke queues TryEnroll on the window's dispatcher rather than running
					// it inside this callback.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
					new Action(TryEnroll));
				}
				else
				{
					AppendInfoText("Fingerprint scanning complete with error. Try to record again.\r\n");
				}
            
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Critical, 0, String.Format("Error while recording: {0}", ex.ToString()));
				AppendInfoText("An error occured while recording. Try to record again.\r\n");
			}

        }

		public void NotifyEnrollingProgress()
		{
			AppendInfoText("Fingerprint scanned. More scans needed. Put your finger again.\r\n");
        }

		public void NotifyNewEvents()
		{
        }
	}
}
