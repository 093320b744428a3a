using System;

namespace BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService
{
	/// <summary>
	/// The auditor's remote interface: AuditorMarshalByRefObject implements it in the service and
	/// AuditorClient calls it through remoting.
	/// </summary>
	public interface IAuditor
	{
		/// <summary>
		/// Writes one audit message (an XML document) into the day's log file; false when the
		/// message does not pass the schema validator.
		/// </summary>
		bool WriteLogEntry(string messageXML);
	}
}
