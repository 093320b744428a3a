// Stand-in for System.ServiceProcess.ServiceController of System.ServiceProcess.dll (Mono's
// throws NotImplementedException on Linux). Only the members belriNix (001) calls. A service is
// registered in ServiceRegistrations (name -> executable); Start runs that executable under
// mono-service with its lock file, Status reads the pid in the lock file, Stop sends it SIGTERM.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
	/// <summary>Windows' service states, with Windows' values.</summary>
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class ServiceController : System.ComponentModel.Component
	{
		private const int SIGTERM = 15;

		[DllImport("libc", SetLastError = true)]
		private static extern int kill(int pid, int signal);

		private readonly string serviceName;

		public ServiceController(string name)
		{
			serviceName = name;
		}

		/// <summary>Throws InvalidOperationException when no service has this name, as on Windows.</summary>
		public ServiceControllerStatus Status
		{
			get
			{
				Executable();
				return RunningPid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Start()
		{
			string executable = Executable();
			if (RunningPid() > 0)
				throw new InvalidOperationException("An instance of the service is already running.");
			// mono-service refuses to start while a lock file is left by a process that was killed.
			File.Delete(ServiceRegistrations.LockFile(serviceName));

			ProcessStartInfo info = new ProcessStartInfo("mono-service",
				"-l:" + ServiceRegistrations.LockFile(serviceName) + " -d:" + Path.GetDirectoryName(executable) + " " + executable);
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// The script sends mono-service to the background and returns at once.
			using (Process process = Process.Start(info))
				process.WaitForExit();
		}

		public void Stop()
		{
			Executable();
			int pid = RunningPid();
			if (pid <= 0)
				throw new InvalidOperationException("The service has not been started.");
			kill(pid, SIGTERM);
		}

		/// <summary>Throws System.TimeoutException when the status is not reached in time.</summary>
		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (Status != desiredStatus)
			{
				if (DateTime.UtcNow >= end)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}

		private string Executable()
		{
			string executable = ServiceRegistrations.Executable(serviceName);
			if (executable == null)
				throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
			return executable;
		}

		/// <summary>The pid in the lock file while that process (mono-service) lives, else 0.</summary>
		private int RunningPid()
		{
			int pid;
			string lockFile = ServiceRegistrations.LockFile(serviceName);
			if (!File.Exists(lockFile) || !int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) || pid <= 0)
				return 0;
			string cmdline = "/proc/" + pid + "/cmdline";
			return File.Exists(cmdline) && File.ReadAllText(cmdline).Contains("mono-service") ? pid : 0;
		}
	}
}
