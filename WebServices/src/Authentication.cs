using System;
using System.Web.Services;
using System.Xml.Serialization;
using log4net;

using BeldeLor.VisualizationServices.BLL.Authentication;

namespace BeldeLor.VisualizationServices.WebServices
{
	/// <summary>
	/// Authentication web service: passes users and tokens on to AuthenticationBLL, which asks the
	/// configured authentication server.
	/// </summary>
	[WebService(Namespace="http://visualization-services.example/visualizationservices/authentication")]
	public class Authentication : WebService
	{
		private static readonly ILog _log = LogManager.GetLogger("Authentication.WebService");

		[WebMethod]
		public bool AuthenticateUser(string userID, string password, out string token)
		{
			return AuthenticationBLL.AuthenticateUser(userID, password, out token);
		}

		[WebMethod]
		public bool AuthenticateUserByToken(string userID, string token)
		{
			return AuthenticationBLL.AuthenticateUserByToken(userID, token);
		}

		/// <summary>
		/// The version that the other services report too: that of the access layer assembly (009).
		/// </summary>
		[WebMethod]
		[return: XmlElement("Major")]
		public int GetAuthenticationVisualizationServiceVersion(out int Minor, out int Build, out int Revision)
		{
			Version versionInfo = typeof(BeldeLor.VisualizationServices.CAL.Profiles.ProfileAccessLayer).Assembly.GetName().Version;
			Minor = versionInfo.Minor;
			Build = versionInfo.Build;
			Revision = versionInfo.Revision;
			return versionInfo.Major;
		}
	}
}
