/*
 * Runs the Windows service that writes its start, stop, dispose and failure messages to the
 * Application event log under its own source. On start it first fills the shared settings in
 * AuditorCommonLib with defaults, then loads the remoting configuration file from the service
 * folder, then overrides the settings from the app settings. On stop it halts the shared compact
 * thread and resets the shared log-file fields, but only when the version check passes and that
 * thread exists. Main hands a single instance to ServiceBase.Run.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration;
using System.Runtime.Remoting;
using System.ComponentModel;
using Microsoft.Win32;


namespace BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService
{
    /// <summary>
    /// Summary description for efAuditorService.
    /// </summary>
    public class fentaTecAuditorService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Assigned in the constructor; WriteEventLog skips writing while it is null.
        /// </summary>
        public EventLog mEventLog;
		private System.ComponentModel.Container mComponents = null;

		public fentaTecAuditorService()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// CreateEventSource throws if the source already exists, so the check lets every start
			// after the first reuse it.
			if(!EventLog.SourceExists("efAuditorService"))
			{
				// Create the source, if it does not already exist.
				EventLog.CreateEventSource("efAuditorService", "Application");
			}
			// Create an EventLog instance and assign its source.
			mEventLog = new EventLog();
			mEventLog.Source = "efAuditorService";
		}
 
		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
	
			// More than one user Service may run within the same process. To add
			// another service to this process, change the following line to
			// create a second service object.
			
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new fentaTecAuditorService() };

			// Run returns only once the service has stopped.
			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}


		private void InitializeComponent()
		{
			this.mComponents = new System.ComponentModel.Container();
			this.CanStop = true;
			this.ServiceName = "efAuditorService";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            WriteEventLog("Dispose!", EventLogEntryType.Information);
            if (disposing && mComponents != null )
			{
				mComponents.Dispose();
			}
			base.Dispose( disposing );
		}
 
		protected override void OnStop()
		{
            if (AuditorCommonLib.Is_NT_2K_XP())
            {
                // When the thread was never created, stopping leaves the file name, order and date
                // fields unchanged.
                if (AuditorCommonLib.mCompactThread != null)
                {
                    AuditorCommonLib.mCompactThread.Stop();
                    AuditorCommonLib.mCompactThread.SetFilename("");

                    AuditorCommonLib.mCurrentLogFilename = "";
                    AuditorCommonLib.mFileOrder = 0;
                    AuditorCommonLib.mPreviousDate = System.DateTime.Now;
                }
            }

            WriteEventLog("Stop service!", EventLogEntryType.Information);
		}
		protected override void OnStart(string[] args)
		{
            WriteEventLog("Start service!", EventLogEntryType.Information);
            AuditorCommonLib.mAppSettings.mstrSubFolderName = "AuditorLog";
            AuditorCommonLib.mAppSettings.mstrFileStartName = "Log";
            // Defaults are set first, so an early return below still leaves usable values, and the
            // service keeps running because OnStart returns without throwing.
            AuditorCommonLib.mAppSettings.mnFileSize	= 10485760;

			try
			{
                RemotingConfiguration.Configure(AuditorCommonLib.GetServicePath() + "efAuditorService.exe.config", false);
			}
			catch(Exception hexc)
			{
                string strMessage = "OnStart_1-->" + hexc.Message;
                WriteEventLog(strMessage, EventLogEntryType.Error);
				return;
			}
            try
            {
                // The setting is given in kilobytes, so 5000 becomes 5,120,000 bytes. A missing
                // key converts to 0, which fails the range check and falls back to the default,
                // while a non-numeric value throws before any assignment and returns through the
                // OnStart_2 handler.
                AuditorCommonLib.mAppSettings.mnFileSize = Convert.ToInt32(ConfigurationManager.AppSettings["MaxLogFileSizeInKB"]);
                AuditorCommonLib.mAppSettings.mnFileSize = 1024 * AuditorCommonLib.mAppSettings.mnFileSize;
                AuditorCommonLib.mAppSettings.mstrSubFolderName = ConfigurationManager.AppSettings["SubFolderName"];
                AuditorCommonLib.mAppSettings.mstrFileStartName = ConfigurationManager.AppSettings["FileStartName"];
                // Accepts 100 KB to 100 MB expressed in bytes; anything outside that range reverts
                // to 10 MB.
                if (!(102400 <= AuditorCommonLib.mAppSettings.mnFileSize && AuditorCommonLib.mAppSettings.mnFileSize <= 104857600)) AuditorCommonLib.mAppSettings.mnFileSize = 10485760;
                if (string.IsNullOrEmpty(AuditorCommonLib.mAppSettings.mstrSubFolderName)) AuditorCommonLib.mAppSettings.mstrSubFolderName = "AuditorLog";
                if (string.IsNullOrEmpty(AuditorCommonLib.mAppSettings.mstrFileStartName)) AuditorCommonLib.mAppSettings.mstrFileStartName = "Log";
            }//try
            catch (Exception hexc)
            {
                string strMessage = "OnStart_2-->" + hexc.Message;
                WriteEventLog(strMessage, EventLogEntryType.Error);
                return;
            }
            WriteEventLog("Success to start service!", EventLogEntryType.Information);
    	}

        /// <summary>
        /// Write failures are swallowed, so logging can never break start, stop or dispose
        /// handling.
        /// </summary>
        protected void WriteEventLog(string eventInfo, EventLogEntryType type)
        {
            if (mEventLog != null)
            {
                try
                {
                    mEventLog.WriteEntry(eventInfo, type);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
