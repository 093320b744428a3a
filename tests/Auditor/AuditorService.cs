using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using BeldeLor.Visualization.fentaTecWorkstation.AuditorRemoteClient;

namespace BeldeLor.Tests.Auditor
{
    /// <summary>
    /// The auditor service as efAuditorService/start.sh runs it from build/efAuditorService/: its URI and
    /// log settings from its shipped efAuditorService.exe.config, and the day's log files.
    /// </summary>
    public static class AuditorService
    {
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "efAuditorService"));

        private static readonly Configuration Config = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Folder, "efAuditorService.exe.config") }, ConfigurationUserLevel.None);

        public static string Uri
        {
            get
            {
                XmlDocument config = new XmlDocument();
                config.Load(Config.FilePath);
                XmlElement channel = (XmlElement)config.SelectSingleNode("//channels/channel[@ref='tcp']");
                XmlElement wellknown = (XmlElement)config.SelectSingleNode("//service/wellknown");
                return "tcp://" + channel.GetAttribute("bindTo") + ":" + channel.GetAttribute("port") + "/" + wellknown.GetAttribute("objectUri");
            }
        }

        /// <summary>The day's log files (the first and its numbered successors), as XML documents.</summary>
        public static XmlDocument[] DaysFiles()
        {
            string folder = Path.Combine(Folder, Config.AppSettings.Settings["SubFolderName"].Value);
            string[] paths = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Config.AppSettings.Settings["FileStartName"].Value + DateTime.Now.ToString("yyyy_MM_dd") + "*.xml")
                : new string[0];
            XmlDocument[] files = new XmlDocument[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                files[i] = new XmlDocument();
                using (FileStream stream = new FileStream(paths[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    files[i].Load(stream);
            }
            return files;
        }
    }

    /// <summary>
    /// An AuditorClient in an application domain of its own, as in a program of its own: the client
    /// registers a channel named "tcp", which a domain that has already used tcp:// URIs holds.
    /// </summary>
    public class AuditorClientHost : MarshalByRefObject
    {
        private readonly AuditorClient mClient = new AuditorClient();

        public static AuditorClientHost Create(out AppDomain domain)
        {
            domain = AppDomain.CreateDomain("AuditorClient", null, AppDomain.CurrentDomain.SetupInformation);
            return (AuditorClientHost)domain.CreateInstanceAndUnwrap(typeof(AuditorClientHost).Assembly.FullName, typeof(AuditorClientHost).FullName);
        }

        public bool Initialize(string strURI, out string strEx)
        {
            return mClient.Initialize(strURI, out strEx);
        }

        public bool WriteLogEntry(string strMessageXML, out string strEx)
        {
            return mClient.WriteLogEntry(strMessageXML, out strEx);
        }

        /// <summary>Waits until WriteLogEntryCB has recorded a failure in the client, and returns its text.</summary>
        public string WaitForAsyncFailure()
        {
            FieldInfo failure = typeof(AuditorClient).GetField("mstrAsyncFailure", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < 100 && ((string)failure.GetValue(mClient)).Length == 0; i++)
                Thread.Sleep(100);
            return (string)failure.GetValue(mClient);
        }
    }
}
