/*
 * Runs one account request at a time on a worker thread. Start copies the form and credentials
 * into static fields and starts IssueRequest, which reads them back. IssueRequest sends a GET with
 * the credentials as query parameters and parses the XML reply. On a success state it forwards the
 * returned account details through the named pipe as an AccountMessage. The form is updated from
 * that thread to show progress and to toggle the activate button, and Start and Abort share one
 * lock so the alive check and the thread swap do not interleave.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Net;

namespace belriNix
{
	class Account
	{
        /// <summary>
        /// Created unstarted, so IsAlive is false and the first Start goes ahead.
        /// </summary>
        private static Thread AccountThread = new Thread(new ThreadStart(IssueRequest));
        private static object ThreadStatusLock = new object();

        /// <summary>
        /// These fields are written by Start under the lock just before the thread starts, and only
        /// IssueRequest reads them.
        /// </summary>
        private static string Username;
        private static string Password;
        private static string Url;
        private static bool ActivateExistingAccount;

		private static fentaTec_XMPP_GUI Form;

		public static void Start(fentaTec_XMPP_GUI form,  string username, string password, string url, bool activateExisting)
		{
			Log.Debug("Starting Account thread");
			
			try
			{
				lock(ThreadStatusLock)
				{
					// A call made while a request is running is dropped, so the fields are never
					// overwritten mid-request.
					if (!AccountThread.IsAlive)
					{
						Form = form;
						Username = username;
						Password = password; 
						Url = url;
						ActivateExistingAccount = activateExisting;
						AccountThread = new Thread(new ThreadStart(IssueRequest));
						AccountThread.Start();
					}
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}
        
		public static void Abort()
		{
			Log.Debug("Aborting Account thread");
			
			try
			{
				lock(ThreadStatusLock)
				{
					if (AccountThread.IsAlive)
						AccountThread.Abort();
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}
		
		/// <summary>
		/// Runs on the account thread. Any parse failure lands in the outer catch, which shows and
		/// logs it and enables the activate button again.
		/// </summary>
		private static void IssueRequest()
		{
			Log.Debug("Issuing account request.");
			
			try
			{
				Form.SetAccountActivateButtonState(false);
				
				// Username and password are escaped for the query string, so characters like '&'
				// or '#' reach the server as typed.
				string urlFormat = Url + "?username={0}&password={1}&isFentaTec=true";
				// The create flag is left off only when activating an existing account.
				if (ActivateExistingAccount == false)
				{
					urlFormat += "&create=true";
				}
					
				string request = String.Format(urlFormat, Uri.EscapeDataString(Username), Uri.EscapeDataString(Password));

				// Logs the same URL with the password replaced by asterisks.
				Log.Debug("Issuing request: " + String.Format(urlFormat, Uri.EscapeDataString(Username), "********"));
				Form.AppendAccountConsoleText("Sending request...");
				
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(request));
				webRequest.UserAgent = ".NET HttpWebRequest/belriNix";
				HttpWebResponse webResponse = null;
				try
				{
					webResponse = (HttpWebResponse)webRequest.GetResponse();
				}
				catch(System.Net.WebException ex)
				{
					Form.AppendAccountConsoleText("Unable to activate account. Error: " + ex.Message);
					Form.SetAccountActivateButtonState(true);
					Log.Warning("Unable to activate account. Error: " + ex.Message);
					// Returns after re-enabling the button, so the outer catch does not report the
					// same error a second time.
					return;
				}

				System.IO.Stream responseStream = webResponse.GetResponseStream();
				System.IO.StreamReader responseReader = new System.IO.StreamReader(responseStream);
				
				string response = responseReader.ReadToEnd();
				// Closing gives the connection back; only two per server are open at a time, so
				// without this the third request in a session waits for ever.
				responseReader.Close();

				Log.Debug("Got response.");

				XmlDocument responseDoc = new XmlDocument();
				// A null resolver keeps the parser from fetching any external resource that the
				// reply refers to.
				responseDoc.XmlResolver = null;
				responseDoc.InnerXml = response.Trim();

				XmlNode responseNode = responseDoc.SelectSingleNode("response");
				// A missing response element or state attribute throws here and is shown by the outer catch.
				string state = responseNode.Attributes["state"].Value;
				// A state other than error or success shows nothing, but the button is still
				// re-enabled below.
				if (state == "error")
				{
					XmlNode errorTypeNode = responseDoc.SelectSingleNode("response/errorType");
					XmlNode messageNode = responseDoc.SelectSingleNode("response/message");
					
					string errorType = errorTypeNode.InnerText;
					string message = messageNode.InnerText;
					
					Form.AppendAccountConsoleText(message);
				}
				else if (state == "success")
				{
					XmlNode usernameNode = responseDoc.SelectSingleNode("response/username");
					XmlNode passwordNode = responseDoc.SelectSingleNode("response/password");
					XmlNode xmppServerNode = responseDoc.SelectSingleNode("response/xmppServer");
					XmlNode xmppBotNode = responseDoc.SelectSingleNode("response/xmppBot");

					string username = usernameNode.InnerText;
					string password = passwordNode.InnerText;
					string xmppServer = xmppServerNode.InnerText;
					string xmppBot = xmppBotNode.InnerText;

					// The reply to this message is matched later by
					// NamedPipeRequest.InvokeCallback and handled in
					// AccountMessage.HandleResponse.
					AccountMessage msg = new AccountMessage(username, password, xmppServer, xmppBot);
					msg.Send();
											
					Form.AppendAccountConsoleText("Account activation successful.");
				}

				Form.SetAccountActivateButtonState(true);
			}
			catch (Exception ex)
			{
				Form.AppendAccountConsoleText("Unable to activate account. Error: " + ex.Message);
				Form.SetAccountActivateButtonState(true);
				Log.Exception(ex);
			}
		}

		private static void RestartFentaTecXmppProcess()
		{
			// The Shutdown message is sent over the pipe only when the user answers Yes.
			DialogResult result = MessageBox.Show("The Mobile Manager service needs to be restarted to reflect these changes. Restart now?", "Account activation successful", MessageBoxButtons.YesNo );
			if (result == DialogResult.Yes)
			{
				NamedPipeManager.Send("<message><Shutdown/></message>");
			}
		}
	}
}
