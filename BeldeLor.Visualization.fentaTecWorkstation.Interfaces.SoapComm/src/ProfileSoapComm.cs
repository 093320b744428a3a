/*
 * Wraps the Profiles SOAP proxy for reading and saving a user's profile, reading its last update
 * date and querying the service version, turning exceptions into a false return plus a message.
 * Initialize must run first to create the proxy in profiles. GetUserProfile and GetLastUpdatedDate
 * treat SOAP faults specially: they read errorDetail and errorNumber elements from the fault
 * detail, so callers get the service's own text and an error number in strExNum. Other failures,
 * and the remaining methods, give only the exception message.
 */
using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	[Guid("44DA02F9-027D-4405-AAE2-CBA0766795BC")]
	public class ProfileSoapComm : IProfileSoapComm, IProfileSoapComm2, IProfileSoapComm3
	{
		private BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.ProfileServiceRef.Profiles profiles;

		public ProfileSoapComm()
		{
		}

		public bool Initialize(string strUrl, out string strEx)
		{
			strEx = null;
			try
			{
				profiles = new BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.ProfileServiceRef.Profiles();
				profiles.Url = strUrl;
				profiles.Timeout = 25000;
				return true;
			}
			catch(Exception ex)
			{
				strEx = "ProfileSoapComm.Initialize --> " + ex.Message;
				return false;
			}
		}

		public bool GetUserProfile(string strUsername, out string strProfile, out string strEx, out string strExNum)
		{
			strProfile = null;
			strEx = null;
			strExNum = null;
			System.Xml.XmlNode errorDetailNode, errorNumberNode;
			try
			{				
				strProfile = profiles.GetUserProfile(strUsername);
				return true;
			}
			catch(System.Web.Services.Protocols.SoapException ex)
			{
				// The service's own errorDetail text is used when present, and the generic fault
				// message when it is not or the fault carries no detail.
				errorDetailNode = ex.Detail == null ? null : ex.Detail.SelectSingleNode("./errorDetail");
				if(errorDetailNode != null)
					strEx = "ProfileSoapComm.GetUserProfile --> " + errorDetailNode.InnerText;
				else
					strEx = "ProfileSoapComm.GetUserProfile --> " + ex.Message;

				// The lookup is a relative path for a direct child named errorNumber of the detail
				// element; if it is absent, or there is no detail, strExNum stays null. For
				// example, a fault whose detail holds an errorNumber child with text 17 gives
				// strExNum "17" as a string, not parsed as a number.
				errorNumberNode = ex.Detail == null ? null : ex.Detail.SelectSingleNode("./errorNumber");
				if(errorNumberNode != null)
					strExNum = errorNumberNode.InnerText;
				return false;
			}	
			catch(Exception ex)
			{
				// Reached for anything that is not a SoapException, such as a network failure or a
				// missing proxy, and strExNum stays null. This catch must stay after the
				// SoapException one, since C# rejects a specific catch placed after a general one.
				strEx = "ProfileSoapComm.GetUserProfile --> " + ex.Message;
				return false;
			}	
		}

		public bool SaveUserProfile(string strUsername, string strProfile, out string strEx)
		{
			strEx = null;			
			try
			{				
				profiles.SaveUserProfile(strUsername, strProfile);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "ProfileSoapComm.SaveUserProfile --> " + ex.Message;
				return false;
			}
		}

		public bool GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx)
		{
			strEx = null;
			Major = 0;
			Minor = 0;
			Build = 0;
			Revision = 0;
			try
			{						
				Major = profiles.GetProfilesVisualizationServiceVersion(out Minor,
																		out Build,
																		out Revision);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "ProfileSoapComm.GetProfilesVisualizationServiceVersion --> " + ex.Message;
				return false;
			}
		}

		public bool GetLastUpdatedDate(string strUsername, out string strLastUpdatedDate, out string strEx, out string strExNum)
		{
			strLastUpdatedDate = null;
			strEx = null;
			strExNum = null;
			System.Xml.XmlNode errorDetailNode, errorNumberNode;
			try
			{				
				strLastUpdatedDate = profiles.GetLastUpdatedDate(strUsername);
				return true;
			}
			catch(System.Web.Services.Protocols.SoapException ex)
			{
				// Same fault handling as GetUserProfile, with this method's name in the message
				// prefix.
				errorDetailNode = ex.Detail == null ? null : ex.Detail.SelectSingleNode("./errorDetail");
				if(errorDetailNode != null)
					strEx = "ProfileSoapComm.GetLastUpdatedDate --> " + errorDetailNode.InnerText;
				else
					strEx = "ProfileSoapComm.GetLastUpdatedDate --> " + ex.Message;

				errorNumberNode = ex.Detail == null ? null : ex.Detail.SelectSingleNode("./errorNumber");
				if(errorNumberNode != null)
					strExNum = errorNumberNode.InnerText;
				return false;
			}	
			catch(Exception ex)
			{
				strEx = "ProfileSoapComm.GetLastUpdatedDate --> " + ex.Message;
				return false;
			}	
		}
	}
}
