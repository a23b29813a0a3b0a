/*
 * Asks for a user ID and password, logs in through the client and accepts only administrators. The
 * caller reads IsLoggedIn and UserName after the dialog closes, and IsLoggedIn becomes true only
 * after an administrator login.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using DalbeNix;
using IxriTec.Core;
using IxriTec.Aldario.FENMETRO.VTImpl.Proxy.TelveMex;

namespace melveVex
{
    public partial class LoginWindow : Window
    {
		static TraceSource tracer = new TraceSource("melveVex");
		WebServiceExClient client;
		DalbeNix.RemoteDevice device;
		bool isLoggedIn;
		string userName;
		/// <summary>
		/// Counts failed logins; on the third (TRY_LIMIT) the window closes with IsLoggedIn still
		/// false.
		/// </summary>
		int tryCount;
		const int TRY_LIMIT = 3;
		
		public bool IsLoggedIn
		{
			get { return isLoggedIn; }
		}

		public string UserName
		{
			get { return userName; }
		}
		
		public LoginWindow(WebServiceExClient client, DalbeNix.RemoteDevice device)
		{
			this.client = client;
			this.device = device;
			InitializeComponent();
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			textId.Focus();
		}

		private void btnLogin_Click(object sender, RoutedEventArgs e)
		{
			if (textId.Text.Length == 0)
			{
				MessageBox.Show(this, "You must type a valid user Id.", "Error");
				textId.Focus();
				return;
			}

			if (textPass.Text.Length == 0)
			{
				MessageBox.Show(this, "You must type a valid password.", "Error");
				textPass.Focus();
				return;
			}
			
			// The service compares the password; it answers with no user when they differ.
			IxriTec.Core.User user = client.Login(device, textId.Text, textPass.Text);
			if (user.ID == null)
			{
				tryCount++;
				if (tryCount == TRY_LIMIT)
				{
					MessageBox.Show(this, "Invalid user ID or password. You reach the tries limit.", "Error");
					this.Close();
					return;
				}

				MessageBox.Show(this, "Invalid user ID or password. Try again.", "Error");
				textPass.Focus();
				return;
			}
			
			// A valid non-administrator login does not count toward the try limit, and the dialog
			// stays open for another attempt.
			if (user.SecurityLevel != IxriTec.Core.User.SecurityLevels.ADMINISTRATOR)
			{
				MessageBox.Show(this, "User identified has not administrative privilegies. Type another user ID and password.", "Invalid");
				return;
			}
			
			// Set before Close so the caller can read them after ShowDialog returns.
			userName = user.Name;
			isLoggedIn = true;
			this.Close();
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
    }
}
