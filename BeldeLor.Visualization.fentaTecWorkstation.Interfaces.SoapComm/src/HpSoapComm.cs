/*
 * Exposes the HangingProtocol SOAP proxy through one wrapper method per service operation, each
 * returning true when the proxy call completes and false with a prefixed message in strEx when it
 * throws. Initialize creates the proxy held in hp, points it at the given URL and sets its
 * timeout. Every later call goes through that single proxy, so calling anything before a
 * successful Initialize fails with a null-reference message. Calling Initialize again replaces the
 * proxy.
 */
using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	/// <summary>
	/// The fixed Guid gives the class a stable COM class identifier; changing it means clients
	/// registered against the old value no longer find it.
	/// </summary>
	[Guid("6D6AA9E1-42D9-4150-8585-D7CC5549DD04")]
	public class HpSoapComm : IHpSoapComm, IHpSoapComm2
	{
		private BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.HpServiceRef.HangingProtocol hp;
		
		/// <summary>
		/// Leaves hp null; the proxy exists only after Initialize.
		/// </summary>
		public HpSoapComm()
		{
		}

		public bool Initialize(string strUrl, out string strEx)
		{
			strEx = null;
			try
			{
				hp = new BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.HpServiceRef.HangingProtocol();
				hp.Url = strUrl;
				hp.Timeout = 25000;
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.Initialize --> " + ex.Message;
				return false;
			}
		}

		public bool GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML, out string strEx)
		{
			strProtocolListXML = null;
			strEx = null;			
			try
			{
				// The protocol list comes back as the raw XML string from the service; it is not
				// parsed here, and stays null if the call throws.
				strProtocolListXML = hp.GetProtocolsByCriteria(strCMOVEXML);							
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.GetProtocolsByCriteria --> " + ex.Message;
				return false;
			}			
		}

		public bool DeleteProtocolByUID(string strProtocolUID, out string strEx)
		{
			strEx = null;			
			try
			{
				// This and the later void operations get nothing back from the service, so true
				// only means the call finished without an exception.
				hp.DeleteProtocolByUID(strProtocolUID);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.DeleteProtocolByUID --> " + ex.Message;
				return false;
			}	
		}

		public bool SaveProtocols(string strProtocolListXML, out string strEx)
		{
			strEx = null;			
			try
			{
				hp.SaveProtocols(strProtocolListXML);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.SaveProtocols --> " + ex.Message;
				return false;
			}				
		}

		public bool AssociateUserWithProtocol(string strUserName, string strProtocolUID, out string strEx)
		{
			strEx = null;			
			try
			{
				hp.AssociateUserWithProtocol(strUserName, strProtocolUID);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.AssociateUserWithProtocol --> " + ex.Message;
				return false;
			}				
		}

		public bool DissociateUserFromProtocol(string strUserName, string strProtocolUID, out string strEx)
		{
			strEx = null;			
			try
			{
				hp.DissociateUserFromProtocol(strUserName, strProtocolUID);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.DissociateUserFromProtocol --> " + ex.Message;
				return false;
			}				
		}

		public bool UpdateMRUProtocolByUser(string strUserName, string strProtocolUID, out string strEx)
		{
			strEx = null;			
			try
			{
				hp.UpdateMRUProtocolByUser(strUserName, strProtocolUID);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.UpdateMRUProtocolByUser --> " + ex.Message;
				return false;
			}				
		}

		public bool GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx)
		{
			strEx = null;
			Major = 0;
			Minor = 0;
			Build = 0;
			Revision = 0;
			try
			{						
				Major = hp.GetHPVisualizationServiceVersion(out Minor,
															out Build,
															out Revision);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.GetHPVisualizationServiceVersion --> " + ex.Message;
				return false;
			}
		}

		public bool InsertProtocols(string strProtocolListXML, out string strEx)
		{
			strEx = null;			
			try
			{
				hp.InsertProtocols(strProtocolListXML);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.InsertProtocols --> " + ex.Message;
				return false;
			}
		}

		public bool GetAliasTable(out string strAliasTableXML, out string strEx)
		{
			strAliasTableXML = null;
			strEx = null;			
			try
			{
				strAliasTableXML = hp.GetAliasTable();							
				return true;
			}
			catch(Exception ex)
			{
				strEx = "HpSoapComm.GetAliasTable --> " + ex.Message;
				return false;
			}			
		}
	}
}
