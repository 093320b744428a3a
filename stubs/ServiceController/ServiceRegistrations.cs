// Stand-in for the Windows service control manager's database of installed services: one file
// per service name, <folder>/<name>.service, holding the path of the service's executable; the
// service's mono-service lock file is <folder>/<name>.lock. The folder is $BELDELOR_SERVICES,
// or /tmp/beldelor-services. Shared (as source) by the ServiceController stand-in and the XMPP
// service stand-in, which registers itself here on -i and removes itself on -u.
using System;
using System.IO;
using System.Text;

namespace System.ServiceProcess
{
	internal static class ServiceRegistrations
	{
		public static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("BELDELOR_SERVICES");
				return string.IsNullOrEmpty(folder) ? "/tmp/beldelor-services" : folder;
			}
		}

		// Service names hold spaces; mono-service's script splits its arguments at spaces.
		private static string FileName(string serviceName)
		{
			StringBuilder name = new StringBuilder();
			foreach (char c in serviceName)
				name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
			return Path.Combine(Folder, name.ToString());
		}

		public static string LockFile(string serviceName)
		{
			return FileName(serviceName) + ".lock";
		}

		/// <summary>The registered executable, or null when no service has this name.</summary>
		public static string Executable(string serviceName)
		{
			string file = FileName(serviceName) + ".service";
			return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		}

		public static void Register(string serviceName, string executable)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FileName(serviceName) + ".service", executable + "\n");
		}

		/// <summary>Returns false when no service had this name.</summary>
		public static bool Unregister(string serviceName)
		{
			string file = FileName(serviceName) + ".service";
			if (!File.Exists(file))
				return false;
			File.Delete(file);
			return true;
		}
	}
}
