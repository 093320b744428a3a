/*
 * Exposes key-image loading, saving and version queries as web methods over a KIAccessLayer. That
 * layer is built per instance with this service's logger and the KeyImages.xsd schema path.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Xml.Serialization;
using log4net;

using BeldeLor.VisualizationServices.CAL.KeyImages;

namespace BeldeLor.VisualizationServices.WebServices
{
	/// <summary>
	/// Key images web service over KIAccessLayer.
	/// </summary>
	[WebService(Namespace="http://visualization-services.example/visualizationservices/keyimages")]
	public class KeyImages : WebService
	{
		private static readonly ILog _log = LogManager.GetLogger("KeyImages.WebService");
		private KIAccessLayer mKIAccessLayer;

		public KeyImages()
		{
			// As in KIRemoteObject: the schema lies beside this assembly (bin/).
			string Schemadir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			mKIAccessLayer = new KIAccessLayer(_log, Schemadir + "\\Schema\\KeyImages.xsd");
		}

		[WebMethod]
		public void GetKeyImagesByStudyUID(string strStudyUID, out string strKeyImages)
		{
			// Both lookup web methods call overloads of LoadKeyImages; this one passes only the
			// study UID.
			mKIAccessLayer.LoadKeyImages(strStudyUID, out strKeyImages);
		}

		[WebMethod]
		public void SaveKeyImages(string strKeyImages)
		{
			mKIAccessLayer.SaveKeyImages(strKeyImages);
		}

		[WebMethod]
		[return: XmlElement("Major")]
		public int GetKIVisualizationServiceVersion(out int Minor, out int Build, out int Revision)
		{
			int Major;
			// Major is returned as the value, so it is serialized under the element name Major set
			// on the method.
			mKIAccessLayer.GetKIVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
			return Major;
		}

		[WebMethod]
		public void GetKeyImagesByStudyOwnerID(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate, out string strKeyImages)
		{
			// The series user and the date bounds are passed through as strings unchanged; any
			// parsing of the dates is left to the access layer.
			mKIAccessLayer.LoadKeyImages(strStudyUID, strSeriesUserID, strFromDate, strToDate, out strKeyImages);
		}
	}
}
