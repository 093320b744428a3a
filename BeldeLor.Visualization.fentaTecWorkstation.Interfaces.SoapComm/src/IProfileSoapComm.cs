using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	/// <summary>
	/// The calls of the Profiles web service that COM clients use.
	/// </summary>
	[Guid("F335B022-43A2-4AA3-898C-69C84930087A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IProfileSoapComm
	{
		bool Initialize(string strUrl, out string strEx);

		bool GetUserProfile(string strUsername, out string strProfile, out string strEx, out string strExNum);

		bool SaveUserProfile(string strUsername, string strProfile, out string strEx);
	}

	/// <summary>
	/// Later addition: the service version.
	/// </summary>
	[Guid("638EDEBF-59AD-4E6C-8E96-55640C1D762E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IProfileSoapComm2
	{
		bool GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx);
	}

	/// <summary>
	/// Later addition: the date of the user's last profile update.
	/// </summary>
	[Guid("F2C40EE6-0AC5-458B-A6BE-F536498881FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IProfileSoapComm3
	{
		bool GetLastUpdatedDate(string strUsername, out string strLastUpdatedDate, out string strEx, out string strExNum);
	}
}
