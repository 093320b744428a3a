/*
 * Declares the COM-visible, IUnknown-based contract for the auditor client: Initialize binds to a
 * remote auditor at a URI, and WriteLogEntry takes an XML message; both return a success flag plus
 * out error text.
 */
using BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace BeldeLor.Visualization.fentaTecWorkstation.AuditorRemoteClient
{
	/// <summary>
	/// Summary description for viewerAuditorClient.
	/// </summary>
	[Guid("DF0A595A-708E-42ff-9F3B-0EC98C627016")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAuditorClient
	{
		/// <summary>
		/// The TCP client channel is registered on the first call only, while the auditor proxy is
		/// replaced on each call; any exception yields false with strEx carrying its message.
		/// </summary>
		bool Initialize(string strURI, out string strEx);
		bool WriteLogEntry(string strMessageXML, out string strEx);
	}
}
