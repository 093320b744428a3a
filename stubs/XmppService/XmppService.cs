// Stand-in for the native XMPP service fentaTecXmppService.exe, the peer of belriNix (001).
// Run with -i it registers itself with the service control manager stand-in (stubs/ServiceController),
// with -u it removes itself; otherwise it is a ServiceBase run by mono-service. Running, it reads
// one message per connection on \\.\pipe\fentaTecXmppService and answers on \\.\pipe\fentaTecXmppGUI:
// Ping, Roster, PatientAccess, Deregister, UpdateAccountInfo, Shutdown and Register. There is no
// XMPP network here: a contact whose ID request this service has accepted is online while the
// service runs, any other contact is offline; Register is accepted at once.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;

namespace fentaTecXmppService
{
	public class XmppService : ServiceBase
	{
		public const string Name = "fentaTec FusionXMP service";
		private const string ServicePipeName = @"\\.\pipe\fentaTecXmppService";
		private const string GuiPipeName = @"\\.\pipe\fentaTecXmppGUI";
		private const string JidDomain = "chat.example";
		private const int SIGTERM = 15;

		[DllImport("libc")]
		private static extern int kill(int pid, int signal);

		private IntPtr pipe = PipeCalls.INVALID_HANDLE_VALUE;
		private volatile bool stopping;
		private readonly List<string> onlineContacts = new List<string>();

		public XmppService()
		{
			ServiceName = Name;
		}

		public static int Main(string[] args)
		{
			if (args.Length == 1 && args[0] == "-i")
			{
				// Started through a Windows-style path (MONO_IOMAP), the location can hold backslashes.
				string executable = Assembly.GetExecutingAssembly().Location.Replace('\\', Path.DirectorySeparatorChar);
				ServiceRegistrations.Register(Name, executable);
				Console.WriteLine("The service \"" + Name + "\" was installed (" + executable + ").");
				return 0;
			}
			if (args.Length == 1 && args[0] == "-u")
			{
				if (ServiceRegistrations.Unregister(Name))
					Console.WriteLine("The service \"" + Name + "\" was removed.");
				else
					Console.WriteLine("The service \"" + Name + "\" is not installed.");
				return 0;
			}
			ServiceBase.Run(new XmppService());
			return 0;
		}

		protected override void OnStart(string[] args)
		{
			pipe = PipeCalls.CreateNamedPipe(ServicePipeName, PipeCalls.PIPE_ACCESS_INBOUND,
				PipeCalls.PIPE_TYPE_MESSAGE | PipeCalls.PIPE_READMODE_MESSAGE, PipeCalls.PIPE_UNLIMITED_INSTANCES,
				4096, 4096, 1000, IntPtr.Zero);
			if (pipe == PipeCalls.INVALID_HANDLE_VALUE)
				throw new IOException("Unable to create " + ServicePipeName + ", error " + PipeCalls.GetLastError());
			Thread listener = new Thread(Listen);
			listener.IsBackground = true;
			listener.Start();
			Log("Started.");
		}

		protected override void OnStop()
		{
			stopping = true;
			PipeCalls.CloseHandle(pipe);
			Log("Stopped.");
		}

		private void Listen()
		{
			byte[] buffer = new byte[4096];
			while (!stopping)
			{
				if (PipeCalls.ConnectNamedPipe(pipe, IntPtr.Zero) == 0)
					continue;
				MemoryStream received = new MemoryStream();
				uint read;
				bool more;
				do
				{
					more = !PipeCalls.ReadFile(pipe, buffer, (uint)buffer.Length, out read, IntPtr.Zero)
						&& PipeCalls.GetLastError() == PipeCalls.ERROR_MORE_DATA;
					received.Write(buffer, 0, (int)read);
				}
				while (more);
				PipeCalls.DisconnectNamedPipe(pipe);
				try
				{
					Handle(Encoding.UTF8.GetString(received.ToArray()));
				}
				catch (Exception e)
				{
					// A Shutdown ends the service while this thread is still handling it.
					if (!stopping)
						Log("Error: " + e.Message);
				}
			}
		}

		private void Handle(string text)
		{
			Log("Received: " + text);
			XmlDocument message = new XmlDocument();
			message.XmlResolver = null;
			message.LoadXml(text);
			XmlElement request = message.DocumentElement.FirstChild as XmlElement;
			if (request == null)
				return;
			string id = message.DocumentElement.GetAttribute("id");
			switch (request.Name)
			{
				case "Ping":
					Reply("Ping", id, "online");
					break;
				case "Roster":
					foreach (string userGuid in RosterGuids())
						SendPresence(userGuid, ContactStatus(userGuid), null);
					break;
				case "PatientAccess":
					Log("Access of " + ChildText(request, "UserGUID") + " is now " + ChildText(request, "AccessLevel") + ".");
					break;
				case "Deregister":
					string jid = ChildText(request, "JID");
					lock (onlineContacts)
						onlineContacts.Remove(jid.Split('@')[0]);
					Log("Removed contact " + jid + ".");
					break;
				case "UpdateAccountInfo":
					SaveAccount(request);
					Reply("UpdateAccountInfo", id, "success");
					break;
				case "Shutdown":
					// Ends like a stop from the service controller: mono-service runs OnStop on SIGTERM.
					kill(System.Diagnostics.Process.GetCurrentProcess().Id, SIGTERM);
					break;
				case "Register":
					Register(ChildText(request, "id"), ChildText(request, "Nick"), ChildText(request, "AccessLevel"));
					break;
				default:
					Log("Unknown message " + request.Name + ".");
					break;
			}
		}

		/// <summary>The contact accepts the ID at once: it joins the roster with its access, online.</summary>
		private void Register(string id, string nick, string accessLevel)
		{
			string userGuid = Guid.NewGuid().ToString();
			XmlDocument response = new XmlDocument();
			XmlElement register = (XmlElement)response.AppendChild(response.CreateElement("message")).AppendChild(response.CreateElement("Register"));
			try
			{
				if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(nick))
					throw new ArgumentException("An ID request needs an id and a Nick.");
				Execute("INSERT INTO XMPPRoster (UserGUID, Nick) VALUES (?, ?)", userGuid, nick);
				Execute("INSERT INTO XMPPAccess (UserGUID, AccessType) VALUES (?, ?)", userGuid, accessLevel);
				lock (onlineContacts)
					onlineContacts.Add(userGuid);
				register.AppendChild(response.CreateElement("id")).InnerText = id;
				register.AppendChild(response.CreateElement("JID")).InnerText = userGuid + "@" + JidDomain;
			}
			catch (Exception e)
			{
				register.SetAttribute("status", "FAILURE");
				register.InnerText = e.Message;
				userGuid = null;
			}
			SendToGui(response.OuterXml);
			if (userGuid != null)
				SendPresence(userGuid, ContactStatus(userGuid), nick);
		}

		private string ContactStatus(string userGuid)
		{
			lock (onlineContacts)
				return onlineContacts.Contains(userGuid) ? "Online" : "Offline";
		}

		private void SendPresence(string userGuid, string status, string nick)
		{
			XmlDocument presence = new XmlDocument();
			XmlNode node = presence.AppendChild(presence.CreateElement("message")).AppendChild(presence.CreateElement("Presence"));
			node.AppendChild(presence.CreateElement("UserGUID")).InnerText = userGuid;
			node.AppendChild(presence.CreateElement("Status")).InnerText = status;
			if (nick != null)
				node.AppendChild(presence.CreateElement("Nick")).InnerText = nick;
			SendToGui(presence.OuterXml);
		}

		/// <summary>A reply to a request: the request's id goes on the first child, as the program reads it.</summary>
		private void Reply(string name, string id, string text)
		{
			XmlDocument reply = new XmlDocument();
			XmlElement node = (XmlElement)reply.AppendChild(reply.CreateElement("message")).AppendChild(reply.CreateElement(name));
			node.SetAttribute("id", id);
			node.InnerText = text;
			SendToGui(reply.OuterXml);
		}

		private void SendToGui(string text)
		{
			IntPtr gui = PipeCalls.CreateFile(GuiPipeName, PipeCalls.GENERIC_WRITE, 0, IntPtr.Zero, PipeCalls.OPEN_EXISTING, 0, IntPtr.Zero);
			if (gui == PipeCalls.INVALID_HANDLE_VALUE)
			{
				Log("The program's pipe is not there (error " + PipeCalls.GetLastError() + "), dropped: " + text);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			uint written;
			PipeCalls.WriteFile(gui, bytes, (uint)bytes.Length, out written, IntPtr.Zero);
			PipeCalls.CloseHandle(gui);
			Log("Sent: " + text);
		}

		/// <summary>The account the program got from the account server, kept beside the service's registration.</summary>
		private static void SaveAccount(XmlElement account)
		{
			Directory.CreateDirectory(ServiceRegistrations.Folder);
			File.WriteAllText(Path.Combine(ServiceRegistrations.Folder, "fentaTecXmppService.account.xml"), account.OuterXml);
			Log("Account " + ChildText(account, "Username") + " on " + ChildText(account, "XmppServer") + " saved.");
		}

		private static List<string> RosterGuids()
		{
			List<string> guids = new List<string>();
			using (OdbcConnection connection = new OdbcConnection(ConnectionString()))
			{
				connection.Open();
				using (OdbcDataReader reader = new OdbcCommand("SELECT UserGUID FROM XMPPRoster", connection).ExecuteReader())
					while (reader.Read())
						guids.Add(reader.GetString(0));
			}
			return guids;
		}

		private static void Execute(string sql, params string[] values)
		{
			using (OdbcConnection connection = new OdbcConnection(ConnectionString()))
			{
				OdbcCommand command = new OdbcCommand(sql, connection);
				foreach (string value in values)
					command.Parameters.AddWithValue("?", value);
				connection.Open();
				command.ExecuteNonQuery();
			}
		}

		/// <summary>The DICOM server's database, as the installer recorded it for the program.</summary>
		private static string ConnectionString()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\fentaTec Medical\fentaTec\Settings"))
			{
				string value = key == null ? null : key.GetValue("Secondary Database Connection String") as string;
				if (string.IsNullOrEmpty(value))
					return "DSN=DICOMServer";
				return value.StartsWith("ODBC;") ? value.Substring(5) : value;
			}
		}

		private static string ChildText(XmlElement element, string name)
		{
			XmlNode child = element.SelectSingleNode(name);
			return child == null ? "" : child.InnerText;
		}

		private static void Log(string line)
		{
			PipeCalls.FentaTecLogManaged("(Service) " + line, 0x10);
		}
	}
}
