/*
 * Exposes user-profile reads, saves, the service version and the last-update date as web methods
 * over a ProfileAccessLayer built with this service's logger. Both reads catch
 * MEProfileNotFoundException and rethrow it, through ProfileNotFound, as an MESoapException. Other
 * exceptions, including any from SaveUserProfile, pass through and reach the caller as ordinary
 * SOAP faults.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using log4net;

using BeldeLor.VisualizationServices.CAL.Profiles;

namespace BeldeLor.VisualizationServices.WebServices
{
	/// <summary>
	/// Profiles web service over ProfileAccessLayer. A user without a profile is reported as a
	/// client fault whose detail holds errorNumber 404 and errorDetail.
	/// </summary>
	[WebService(Namespace="http://visualization-services.example/visualizationservices/profiles")]
	public class Profiles : WebService
	{
		private static readonly ILog _log = LogManager.GetLogger("Profiles.WebService");
		private ProfileAccessLayer mProfileAccessLayer;

		public Profiles()
		{
			mProfileAccessLayer = new ProfileAccessLayer(_log);
		}

		[WebMethod]
		public string GetUserProfile(string strUsername)
		{
			string strProfile;
			try
			{
				mProfileAccessLayer.GetUserProfile(strUsername, out strProfile);
			}
			catch (MEProfileNotFoundException ex)
			{
				// The throw is needed here because ProfileNotFound only builds the exception and
				// does not raise it.
				throw ProfileNotFound(ex);
			}
			return strProfile;
		}

		[WebMethod]
		public void SaveUserProfile(string strUsername, string strProfile)
		{
			mProfileAccessLayer.SaveUserProfile(strUsername, strProfile);
		}

		[WebMethod]
		[return: XmlElement("Major")]
		public int GetProfilesVisualizationServiceVersion(out int Minor, out int Build, out int Revision)
		{
			int Major;
			mProfileAccessLayer.GetProfilesVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
			return Major;
		}

		[WebMethod]
		public string GetLastUpdatedDate(string strUsername)
		{
			string strLastUpdatedDate;
			try
			{
				mProfileAccessLayer.GetLastUpdatedDate(strUsername, out strLastUpdatedDate);
			}
			catch (MEProfileNotFoundException ex)
			{
				throw ProfileNotFound(ex);
			}
			// Reached only when the access layer set strLastUpdatedDate without throwing.
			return strLastUpdatedDate;
		}

		/// <summary>
		/// Builds the fault with the client fault code, the request's absolute URL, a detail made
		/// by CreateDetail from the message and the number 404, and the caught exception as the
		/// inner exception.
		/// </summary>
		private MESoapException ProfileNotFound(MEProfileNotFoundException ex)
		{
			return new MESoapException(ex.Message, SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri,
				MESoapException.CreateDetail(ex.Message, 404), ex);
		}
	}
}
