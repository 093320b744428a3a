using System;
using System.Xml;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm;
using Xunit;

namespace BeldeLor.Tests.Soap
{
    /// <summary>
    /// The SOAP clients of 016, initialized against the web services that WebServices/start.sh runs.
    /// </summary>
    public static class Service
    {
        public const string Url = "http://127.0.0.1:8087/";

        public static AuthenticationSoapComm Authentication()
        {
            string strEx;
            AuthenticationSoapComm client = new AuthenticationSoapComm();
            Assert.True(client.Initialize(Url + "Authentication.asmx", out strEx), strEx);
            return client;
        }

        public static HpSoapComm HP()
        {
            string strEx;
            HpSoapComm client = new HpSoapComm();
            Assert.True(client.Initialize(Url + "HangingProtocols.asmx", out strEx), strEx);
            return client;
        }

        public static KiSoapComm KI()
        {
            string strEx;
            KiSoapComm client = new KiSoapComm();
            Assert.True(client.Initialize(Url + "KeyImages.asmx", out strEx), strEx);
            return client;
        }

        public static ProfileSoapComm Profiles()
        {
            string strEx;
            ProfileSoapComm client = new ProfileSoapComm();
            Assert.True(client.Initialize(Url + "Profiles.asmx", out strEx), strEx);
            return client;
        }

        /// <summary>A value of its own for each test run, so reruns do not meet the rows of earlier ones.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 20);
        }

        /// <summary>The values of the nodes that an XPath over the document finds ("hp" and "ki" bound).</summary>
        public static string Values(string xml, string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlNamespaceManager nsm = new XmlNamespaceManager(document.NameTable);
            nsm.AddNamespace("hp", "urn:schemas-beldelor-com:hanging-protocol");
            string values = "";
            foreach (XmlNode node in document.SelectNodes(xpath, nsm))
                values += (values.Length > 0 ? "," : "") + node.Value;
            return values;
        }
    }
}
