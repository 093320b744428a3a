using System;
using System.Windows.Forms;

namespace belriNix
{
	static class Program
	{
		/// <summary>
		/// Creates the window, then sets the parts going in the order their callers need: the
		/// window for the responses, the service (registered if it is not yet), the pipes, the
		/// roster and the ping.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Log.SetLogLevel(Settings.GetString("LogLevel", "Error"));

			Application.EnableVisualStyles();
			fentaTec_XMPP_GUI form = new fentaTec_XMPP_GUI();

			IDResponse.Init(form);
			fentaTecXmppService.form = form;
			fentaTecXmppService.Initialize();
			NamedPipeManager.Start();
			RosterManager.Initialize(form);
			ServicePing.StartPingThread(form);

			Application.Run(form);

			NamedPipeManager.Stop();
		}
	}
}
