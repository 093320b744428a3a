using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	/// <summary>
	/// The calls of the KeyImages web service that COM clients use.
	/// </summary>
	[Guid("1B68520E-CCD4-427F-ABFC-67155538D31A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IKiSoapComm
	{
		bool Initialize(string strUrl, out string strEx);

		bool Load(string strStudyUID, out string strKeyImages, out string strEx);

		bool Save(string strKeyImages, out string strEx);
	}

	/// <summary>
	/// Later addition: the service version.
	/// </summary>
	[Guid("1A66F6B7-42F1-42B7-ACF0-89123DB2D597"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IKiSoapComm2
	{
		bool GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx);
	}

	/// <summary>
	/// Later addition: the key images of a study filtered by series user and dates.
	/// </summary>
	[Guid("D0A19F04-6F20-4F44-A096-92835DC2D30D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IKiSoapComm3
	{
		bool LoadBySeriesID(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate, out string strKeyImages, out string strEx);
	}
}
