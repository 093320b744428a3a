/*
 * Declares the hanging-protocol calls that COM clients make. Each method returns a bool and gives
 * back error text in strEx, with any result in a further out string. Because these are
 * InterfaceIsIUnknown interfaces, the order of the methods fixes the vtable slots that COM clients
 * call. Members must therefore not be reordered or inserted, which is why the version call sits in
 * a separate interface with its own Guid.
 */
using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	/// <summary>
	/// The calls of the HangingProtocols web service that COM clients use.
	/// </summary>
	[Guid("3258F4FC-056A-45A0-9F97-172F6861BDC3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHpSoapComm
	{
		bool Initialize(string strUrl, out string strEx);

		bool GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML, out string strEx);

		bool DeleteProtocolByUID(string strProtocolUID, out string strEx);

		bool SaveProtocols(string strProtocolListXML, out string strEx);

		bool AssociateUserWithProtocol(string strUserName, string strProtocolUID, out string strEx);

		bool DissociateUserFromProtocol(string strUserName, string strProtocolUID, out string strEx);

		bool UpdateMRUProtocolByUser(string strUserName, string strProtocolUID, out string strEx);

		bool InsertProtocols(string strProtocolListXML, out string strEx);

		bool GetAliasTable(out string strAliasTableXML, out string strEx);
	}

	/// <summary>
	/// Later addition: the service version.
	/// </summary>
	[Guid("DAF793B3-1CBE-4D7C-B707-FDF1FAA967B6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHpSoapComm2
	{
		/// <summary>
		/// Major comes back here as an out parameter, whereas the web method returns it as its
		/// value under the element name Major.
		/// </summary>
		bool GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx);
	}
}
