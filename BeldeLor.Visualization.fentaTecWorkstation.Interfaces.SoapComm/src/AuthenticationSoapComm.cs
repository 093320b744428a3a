/*
 * Wraps the generated Authentication SOAP proxy so that every call reports failure as a false
 * return plus a message in strEx instead of an exception. Initialize must run first: it builds the
 * proxy that each other method uses, and until it succeeds the proxy field is null, so those
 * methods catch the resulting NullReferenceException and return false.
 */
using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	[Guid("D6C70EA5-8D66-405a-B951-E8B8BA3F7D38")]
	public class AuthenticationSoapComm : IAuthenticationSoapComm, IAuthenticationSoapComm2
	{
		private BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.AuthenticationServiceRef.Authentication authentication;
		
		public AuthenticationSoapComm()
		{
		}

		public bool Initialize(string strUrl, out string strEx)
		{
			strEx = null;
			try
			{
				authentication = new BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.AuthenticationServiceRef.Authentication();
				authentication.Url = strUrl;
				// Timeout is in milliseconds, so each call waits up to 25 seconds before failing
				// through the catch below.
				authentication.Timeout = 25000;
				return true;
			}
			catch(Exception ex)
			{
				strEx = "AuthenticationSoapComm.Initialize --> " + ex.Message;
				return false;
			}
		}

		public bool AuthenticateUser(string strUsername, string strPassword, out string strToken, out string strEx)
		{
			strToken = null;
			strEx = null;
			try
			{
				// A false result here is either the service's own false answer with strEx left
				// null, or a failed call with strEx set; strToken stays null in the failed case.
				return authentication.AuthenticateUser(strUsername,
													  strPassword,
													  out strToken);
			}
			catch(Exception ex)
			{
				strEx = "AuthenticationSoapComm.AuthenticateUser --> " + ex.Message;
				return false;	
			}
			
		}

		public bool AuthenticateUserByToken(string strUsername, string strToken, out string strEx)
		{
			strEx = null;
			try
			{
				return authentication.AuthenticateUserByToken(strUsername,
															 strToken);

			}
			catch(Exception ex)
			{
				strEx = "AuthenticationSoapComm.AuthenticateUserByToken --> " + ex.Message;
				return false;
			}

		}

		public bool GetAuthenticationVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx)
		{
			strEx = null;
			// Zeroed first so a failed call reports version 0.0.0.0.
			Major = 0;
			Minor = 0;
			Build = 0;
			Revision = 0;
			try
			{						
				Major = authentication.GetAuthenticationVisualizationServiceVersion(out Minor,
																		   out Build,
																		   out Revision);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "AuthenticationSoapComm.GetAuthenticationVisualizationServiceVersion --> " + ex.Message;
				return false;
			}
		}
	}
}
