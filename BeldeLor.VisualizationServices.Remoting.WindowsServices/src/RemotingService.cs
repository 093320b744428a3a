/*
 * Runs as a Windows service that, on start, loads .NET Remoting settings from
 * RemotingConfig.config beside the executable and logs start, stop and start failures to the
 * Application event log. Main hands one instance to ServiceBase.Run. The constructor creates the
 * event source if it is missing, so that WriteEventLog has a source to write under.
 */
using System;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace BeldeLor.VisualizationServices.Remoting.WindowsServices
{
	public class RemotingService : ServiceBase
	{
		public EventLog mEventLog;

		private System.ComponentModel.Container mComponents = null;

		public RemotingService()
		{
			InitializeComponent();
			// The source is registered once per machine under the Application log, and later runs
			// find it already there.
			if (!EventLog.SourceExists("VisualizationServicesRemotingService"))
                EventLog.CreateEventSource(
					"VisualizationServicesRemotingService","Application");
            mEventLog = new EventLog();
            mEventLog.Source = "VisualizationServicesRemotingService";
		}

		static void Main()
		{
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] { new RemotingService() };
			ServiceBase.Run(ServicesToRun);
		}

		private void InitializeComponent()
		{
			this.mComponents = new System.ComponentModel.Container();
			this.CanStop = true;
			this.ServiceName = "VisualizationServicesRemotingService";
		}

		protected override void Dispose( bool disposing )
		{
			// When disposing is false (finalizer path), managed components are left alone and only
			// the base class cleans up.
			if( disposing )
			{
				if (mComponents != null)
				{
					mComponents.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnStart(string[] args)
		{

			try
			{
				// The executable's own folder is used so the config file is found whatever the
				// process's current directory is.
				string strCurPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
				strCurPath += "\\RemotingConfig.config";

				// With ensureSecurity false, channels from this file are registered without
				// authentication or encryption. A failure here is logged and rethrown, so the
				// service does not report running.
				RemotingConfiguration.Configure(strCurPath, false);

				string serviceStatus =  "Started Visualization Services Remoting Service";
				WriteEventLog(serviceStatus, EventLogEntryType.Information);
			}
			catch( Exception ex )
			{
				string errMsg = "OnStart --> " + ex.Message;
				WriteEventLog(errMsg, EventLogEntryType.Error);
				throw;
			}
		}

		protected override void OnStop()
		{
			string serviceStatus = "Stopped Visualization Services Remoting Service";
			WriteEventLog(serviceStatus, EventLogEntryType.Information);
		}

		protected void WriteEventLog( string eventInfo, EventLogEntryType type )
		{
			if( mEventLog != null )
			{
				// Write failures are ignored so that logging can never make OnStart or OnStop fail
				// by itself.
				try
				{
					mEventLog.WriteEntry(eventInfo, type);
				}
				catch
				{
				}
			}
		}
	}
}
