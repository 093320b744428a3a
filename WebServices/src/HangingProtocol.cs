/*
 * Exposes hanging-protocol operations as ASMX web methods, each forwarding its arguments to an
 * HPAccessLayer and returning that layer's out parameters as SOAP results. The access layer is
 * built in the constructor from five file paths under the assembly's directory. Every web method
 * relies on that layer existing.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Xml.Serialization;
using log4net;

using BeldeLor.VisualizationServices.CAL.HangingProtocols;

namespace BeldeLor.VisualizationServices.WebServices
{
	/// <summary>
	/// Hanging protocols web service over HPAccessLayer.
	/// </summary>
	[WebService(Namespace="http://visualization-services.example/visualizationservices/hangingprotocols")]
	public class HangingProtocol : WebService
	{
		private static readonly ILog _log = LogManager.GetLogger("HangingProtocols.WebService");
		private HPAccessLayer mHPAccessLayer;

		public HangingProtocol()
		{
			// As in HPRemoteObject: the schema, alias table and transformation files lie beside
			// this assembly (bin/).
			string Schemadir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// ASP.NET creates a new instance of this class for each request, so this access layer
			// is set up again on every call. The paths must resolve to the Schema, AliasTable and
			// transformations folders next to the assembly.
			mHPAccessLayer = new HPAccessLayer(_log,
				Schemadir + "\\Schema\\HP-CMOVE.xsd",
				Schemadir + "\\Schema\\HP-ProtocolList.xsd",
				Schemadir + "\\Schema\\HP-AliasTable.xsd",
				Schemadir + "\\AliasTable\\AliasTable.xml",
				Schemadir + "\\transformations\\hp1.xslt");
		}

		[WebMethod]
		public string GetProtocolsByCriteria(string strCMOVEXML)
		{
			string strProtocolListXML;
			// Exceptions from the access layer are not caught here, so ASP.NET returns them to the
			// caller as SOAP faults.
			mHPAccessLayer.GetProtocolsByCriteria(strCMOVEXML, out strProtocolListXML);
			return strProtocolListXML;
		}

		[WebMethod]
		public void DeleteProtocolByUID(string strProtocolUID)
		{
			mHPAccessLayer.DeleteProtocolByUID(strProtocolUID);
		}

		[WebMethod]
		public void SaveProtocols(string strProtocolListXML)
		{
			mHPAccessLayer.SaveProtocols(strProtocolListXML);
		}

		[WebMethod]
		public void AssociateUserWithProtocol(string strUserName, string strProtocolUID)
		{
			mHPAccessLayer.AssociateUserWithProtocol(strUserName, strProtocolUID);
		}

		[WebMethod]
		public void DissociateUserFromProtocol(string strUserName, string strProtocolUID)
		{
			mHPAccessLayer.DissociateUserFromProtocol(strUserName, strProtocolUID);
		}

		[WebMethod]
		public void UpdateMRUProtocolByUser(string strUserName, string strProtocolUID)
		{
			mHPAccessLayer.UpdateMRUProtocolByUser(strUserName, strProtocolUID);
		}

		[WebMethod]
		[return: XmlElement("Major")]
		public int GetHPVisualizationServiceVersion(out int Minor, out int Build, out int Revision)
		{
			int Major;
			// The access layer fills all four parts. Major is returned so that the XmlElement
			// attribute sends it as the element Major, beside Minor, Build and Revision.
			mHPAccessLayer.GetHPVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
			return Major;
		}

		[WebMethod]
		public void InsertProtocols(string strProtocolListXML)
		{
			mHPAccessLayer.InsertProtocols(strProtocolListXML);
		}

		[WebMethod]
		public string GetAliasTable()
		{
			string strAliasTableXML;
			// The alias table comes back from the access layer as an out string and goes out
			// unchanged as the response.
			mHPAccessLayer.GetAliasTable(out strAliasTableXML);
			return strAliasTableXML;
		}
	}
}
