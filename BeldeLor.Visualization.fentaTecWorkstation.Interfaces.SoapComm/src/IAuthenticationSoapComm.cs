using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	/// <summary>
	/// The calls of the Authentication web service that COM clients use.
	/// </summary>
	[Guid("35F02B50-6DA3-43E8-A425-2877DD6D7F50"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAuthenticationSoapComm
	{
		bool Initialize(string strUrl, out string strEx);

		bool AuthenticateUser(string strUsername, string strPassword, out string strToken, out string strEx);

		bool AuthenticateUserByToken(string strUsername, string strToken, out string strEx);
	}

	/// <summary>
	/// Later addition: the service version.
	/// </summary>
	[Guid("941F8016-750F-4F83-9E61-D5136A41BC11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAuthenticationSoapComm2
	{
		bool GetAuthenticationVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx);
	}
}
