using System;
using System.IO;
using System.Xml;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients;
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    /// <summary>
    /// The clients of 015, initialized against the remoting service that 013's start.sh runs, at the
    /// channel and object URIs of 013's RemotingConfig.config (copied beside the tests).
    /// </summary>
    public static class Service
    {
        public const string HPNamespace = "urn:schemas-beldelor-com:hanging-protocol";

        public static string Uri(string type)
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemotingConfig.config"));
            XmlElement channel = (XmlElement)config.SelectSingleNode("//channels/channel[@ref='tcp']");
            XmlElement wellknown = (XmlElement)config.SelectSingleNode("//service/wellknown[starts-with(@type, 'BeldeLor.VisualizationServices.Remoting.Objects." + type + ",')]");
            return "tcp://" + channel.GetAttribute("bindTo") + ":" + channel.GetAttribute("port") + "/" + wellknown.GetAttribute("objectUri");
        }

        public static HPRemoteClient HP()
        {
            string strEx;
            HPRemoteClient client = new HPRemoteClient();
            Assert.True(client.Initialize(Uri("HPRemoteObject"), out strEx), strEx);
            return client;
        }

        public static KIRemoteClient KI()
        {
            string strEx;
            KIRemoteClient client = new KIRemoteClient();
            Assert.True(client.Initialize(Uri("KIRemoteObject"), out strEx), strEx);
            return client;
        }

        public static ProfileRemoteClient Profiles()
        {
            string strEx;
            ProfileRemoteClient client = new ProfileRemoteClient();
            Assert.True(client.Initialize(Uri("ProfileRemoteObject"), out strEx), strEx);
            return client;
        }

        /// <summary>A value of its own for each test run, so reruns do not meet the rows of earlier ones.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 20);
        }
    }
}
