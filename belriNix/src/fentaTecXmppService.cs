using System;
using System.Windows.Forms;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;

namespace belriNix
{
	/// <summary>
	/// Controls the fentaTecXMPPService windows service.
	/// </summary>
	class fentaTecXmppService
    {
		/// <summary>
		/// Windows service name used to find the service, so it must match the name the executable
		/// registers under.
		/// </summary>
		private static string serviceName = "fentaTec FusionXMP service";
        private static string servicePath = "";
        private static int timeoutMilliseconds = 10000;

        public static fentaTec_XMPP_GUI form = null;

        /// <summary>
        /// Shown from the calling thread, with no owner window, like the registration output.
        /// </summary>
        public static void ShowServiceMessage(string message)
        {
            MessageBox.Show(message, serviceName);
        }
		/// <summary>
		/// Setup fentaTec XMPP service, including registration and polling.
		/// </summary>
		public static void Initialize()
		{
            // Set the path to the service executable
            servicePath = FentaTec.GetInstallDir() + "fentaTecXmppService.exe";
			
			// If XMPP service isn't registered, register it
			try
			{
                // Reading Status throws InvalidOperationException when no service by this name
                // exists; that is the test for registration.
                ServiceController service = new ServiceController(serviceName);
                String temp = service.Status.ToString();
			}
			catch(System.InvalidOperationException)
            {
            	// Runs in this thread and blocks until the installer exits and its output box is
            	// closed.
            	Register();
            }
            
			StartPollingStatus();            
		}
		/// <summary>
		/// Starts the fentaTec XMPP service.
		/// </summary>
		public static void StartService(bool showSuccessDialog)
		{
			try
			{
				ServiceController service = new ServiceController(serviceName);
				
				// If service isn't already running, try to start it
				if (service.Status != ServiceControllerStatus.Running)
				{ 
					try
					{
						TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

						service.Start();
						service.WaitForStatus(ServiceControllerStatus.Running, timeout);
					
                        if (showSuccessDialog == true)
                            ShowServiceMessage(serviceName + " started.");
					}
					catch // startup failed
				    {
				        ShowServiceMessage("Unable to start " + serviceName + ".");
                    }

					SetStatus();
				}
				else //service already running
				{
                    // Runs on the caller's thread. The WaitForStatus timeout is 10 s.
                    ShowServiceMessage(serviceName + " already running.");
				}
			}
			catch(Exception e)
            {
                // Not registered, or no access to the service.
                ShowServiceMessage("Unable to start " + serviceName + ".");
                SetStatus();
            }
		}
		/// <summary>
		/// Stops the fentaTec XMPP service.
		/// </summary>
		public static void StopService(bool showSuccessDialog)
		{
			try
			{
				ServiceController service = new ServiceController(serviceName);
				
				// If service isn't already stopped, try to stop it.
				if (service.Status != ServiceControllerStatus.Stopped)
				{ 
					try
					{
						TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

						service.Stop();
						service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
						
                        if (showSuccessDialog == true)
                            ShowServiceMessage(serviceName + " stopped.");
					}
					catch // shutdown failed
					{
						ShowServiceMessage("Unable to stop " + serviceName + ".");
					}
					
					SetStatus();
				}
				else //service already stopped
				{
                    ShowServiceMessage(serviceName + " already stopped.");
				}
			}
			catch(Exception e)
            {
                ShowServiceMessage("Unable to stop " + serviceName + ".");
                SetStatus();
            }
		}
		/// <summary>
		/// Restarts the fentaTec XMPP service.
		/// </summary>		
		public static void RestartService(bool showSuccessDialog)
		{
			try
			{
				ServiceController service = new ServiceController(serviceName);
				
				// Attempt to restart service
				try
				{		
					// Stop and start share the same 10 s budget. If stopping used it all, the
					// remaining time would be zero or negative and FromMilliseconds would give a
					// zero or negative TimeSpan; for example a 4 s stop leaves 6 s for the start.
					int start = Environment.TickCount;
					TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

					int stop = Environment.TickCount;
					timeout = TimeSpan.FromMilliseconds((timeoutMilliseconds - (stop - start)));

					service.Start();
					service.WaitForStatus(ServiceControllerStatus.Running, timeout);
					
                    if (showSuccessDialog == true)
                        ShowServiceMessage(serviceName + " restarted.");
				}
				catch
				{
					ShowServiceMessage("Unable to restart " + serviceName + ".");
				}

				SetStatus();
			}
			catch (Exception e)
            {
            }
		}
		/// <summary>
		/// Displays the status of the fentaTec XMPP service.
		/// </summary>
		public static void SetStatus()
		{
			// Shown as is when the service cannot be queried, whatever the reason.
			String status = "Unregistered";
			
			try
			{	
				using (ServiceController service = new ServiceController(serviceName))
				{
					status = service.Status.ToString();
				}
			}
			catch(Exception)
            {
                // Eat the exception if the service is not registered
            }

            // Runs on the polling thread every second; form must be set before Initialize and
            // SetServiceStatusText must handle calls from other threads.
            form.SetServiceStatusText(status);
        }
		/// <summary>
		/// Prompts user with dialog to optionally restart fentaTec XMPP service.
		/// </summary>
		public static void PromptForRestart(string title)
		{
			DialogResult result = MessageBox.Show("The " + serviceName + " needs to be restarted to reflect these changes. Restart now?", title, MessageBoxButtons.YesNo );
			if (result == DialogResult.Yes)
			{
				Restart(false);
			}
		}

		public static void Restart(bool showSuccessDialog)
		{
			// Runs on its own thread so the service waits don't block the UI.
			Thread t = new Thread(new ParameterizedThreadStart(DoRestart));
				t.Start(showSuccessDialog);
		}
		
		public static void DoRestart(Object showSuccessDialog)
		{
			// The argument must be a boxed bool, or this cast throws.
			bool show = (bool)showSuccessDialog;
		
			ServiceController service = new ServiceController(serviceName);
			
			try
			{
				// Start the service if it is not already running
				if(service.Status != ServiceControllerStatus.Running)
				{
					StartService(show);
				}
				else
				{
					RestartService(show);
				}
			}
			catch(InvalidOperationException) // not registered
			{
				ShowServiceMessage("Unable to restart " + serviceName + ".");
			}
		}
		
		public static void Start(bool showSuccessDialog)
		{
			Thread t = new Thread(new ParameterizedThreadStart(DoStart));
			t.Start(showSuccessDialog);
		}
		
		public static void DoStart(Object showSuccessDialog)
		{
			bool show = (bool)showSuccessDialog;
			StartService(show);
		}

		public static void Stop(bool showSuccessDialog)
		{
			Thread t = new Thread(new ParameterizedThreadStart(DoStop));
			t.Start(showSuccessDialog);
		}
		
		public static void DoStop(Object showSuccessDialog)
		{
			bool show = (bool)showSuccessDialog;
			StopService(show);
		}

		public static bool IsRunning()
		{
			// Throws if the service is not registered.
			ServiceController service = new ServiceController(serviceName);
			return service.Status == ServiceControllerStatus.Running;
		}
		
		/// <summary>
		/// Creates a polling thread to check the status of fentaTecXmppService.
		/// </summary>
		public static void StartPollingStatus()
		{
			Thread pollThread = new Thread(new ThreadStart(PollStatus));
			pollThread.IsBackground = true;
			pollThread.Start();
		}
		/// <summary>
		/// Polls the status of fentaTecXmppService once a second.
		/// Useful for staying up-to-date with the status of the service.
		/// </summary>
		private static void PollStatus()
		{
			// Ends once the form is closed; the thread is a background thread, so it ends with the process anyway.
			while (!form.IsDisposed)
			{
				try
				{
					SetStatus();
				}
				catch (InvalidOperationException)
				{
					// The form was closed between the check and the update.
				}
				Thread.Sleep(1000);
			}
		}
		/// <summary>
		/// Registers fentaTecXmppService on the local machine.
		/// </summary>
		public static void Register()
		{
			RegisterServiceObj obj = new RegisterServiceObj();
			obj.servicePath = servicePath;
			obj.register = true;
				
			RegisterServiceVector(obj);
		}
		/// <summary>
		/// Registers or unregisters fentaTecXmppService on the local machine.
		/// </summary>
		public static void RegisterService(String servicePath, bool register)
		{
			RegisterServiceObj obj = new RegisterServiceObj();
			obj.servicePath = servicePath;
			obj.register = register;
				
			Thread vector = new Thread(new ParameterizedThreadStart(RegisterServiceVector));
			vector.Start(obj);
		}
		/// <summary>
		/// Performs registration/unregistration of the service with its own vector.
		/// </summary>
		private static void RegisterServiceVector(Object registerXMPPServiceObj)
		{
			RegisterServiceObj obj = (RegisterServiceObj)registerXMPPServiceObj;
			String servicePath = obj.servicePath;
			bool register = obj.register;

			// The service executable installs itself with -i and removes itself with -u.
			ProcessStartInfo processInfo = new ProcessStartInfo(servicePath, register ? "-i" : "-u");
			processInfo.UseShellExecute = false;
			processInfo.CreateNoWindow = true;
			processInfo.RedirectStandardOutput = true;
			
			Process registerProcess = Process.Start(processInfo);
			// Output is read before WaitForExit, so output that fills the pipe buffer cannot
			// block the child.
			String output = registerProcess.StandardOutput.ReadToEnd();
			
			registerProcess.WaitForExit();
			
			registerProcess.Close();
			
			// Shown from whatever thread is running the registration, with no owner window.
			MessageBox.Show(output);
		}
		
		private class RegisterServiceObj
		{
			public String servicePath;
			public bool register;
		}
    }
}
