/*
 * Wraps the KeyImages SOAP proxy so that loading, saving and version queries return a success flag
 * with any exception text in strEx instead of throwing. Initialize must succeed before the other
 * methods, which all use the proxy it stores in ki.
 */
using System;
using System.Runtime.InteropServices;


namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm
{
	[Guid("D4E3B2A2-D059-46b4-A48B-CB44E61D17BE")]
	public class KiSoapComm : IKiSoapComm, IKiSoapComm2, IKiSoapComm3
	{
		private BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.KiServiceRef.KeyImages ki;
		
		public KiSoapComm()
		{
		}

		public bool Initialize(string strUrl, out string strEx)
		{
			strEx = null;
			try
			{
				ki = new BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.KiServiceRef.KeyImages();
				ki.Url = strUrl;
				ki.Timeout = 25000;
				return true;
			}
			catch(Exception ex)
			{
				strEx = "KiSoapComm.Initialize --> " + ex.Message;
				return false;
			}
		}

		public bool Load(string strStudyUID, out string strKeyImages, out string strEx)
		{
			strKeyImages = null;
			strEx = null;			
			try
			{
				// The proxy fills strKeyImages through its out parameter; the string is passed on
				// unparsed, and stays null when the call throws.
				ki.GetKeyImagesByStudyUID(strStudyUID, out strKeyImages);							
				return true;
			}
			catch(Exception ex)
			{
				strEx = "KiSoapComm.Load --> " + ex.Message;
				return false;
			}			
		}

		public bool Save(string strKeyImages, out string strEx)
		{
			strEx = null;			
			try
			{
				ki.SaveKeyImages(strKeyImages);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "KiSoapComm.Save --> " + ex.Message;
				return false;
			}	
		}
		
		public bool GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision, out string strEx)
		{
			strEx = null;
			// Zeroed so a failure yields version 0.0.0.0.
			Major = 0;
			Minor = 0;
			Build = 0;
			Revision = 0;
			try
			{						
				Major = ki.GetKIVisualizationServiceVersion(out Minor,
															out Build,
															out Revision);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "KiSoapComm.GetKIVisualizationServiceVersion --> " + ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Also loads key images for a study, but through GetKeyImagesByStudyOwnerID, passing
		/// strSeriesUserID as its second argument and both dates as strings exactly as given, with
		/// no parsing or range check here.
		/// </summary>
		public bool LoadBySeriesID(string strStudyUID, 
								  string strSeriesUserID, 
								  string strFromDate, 
								  string strToDate, 
								  out string strKeyImages, 
								  out string strEx)
		{
			strKeyImages = null;
			strEx = null;			
			try
			{
				ki.GetKeyImagesByStudyOwnerID(strStudyUID, strSeriesUserID, strFromDate, strToDate, out strKeyImages);
				return true;
			}
			catch(Exception ex)
			{
				strEx = "KiSoapComm.Load --> " + ex.Message;
				return false;
			}			
		}
	}
}
