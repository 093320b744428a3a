using System;
using System.IO;
using System.Reflection; 
using log4net;

using BeldeLor.VisualizationServices.CAL.KeyImages;

namespace BeldeLor.VisualizationServices.Remoting.Objects
{
	/// <summary>
	/// Summary description for KIRemoteObject.
	/// </summary>
	public class KIRemoteObject : MarshalByRefObject, IKIRemoteObject
	{
		private static readonly ILog _log = LogManager.GetLogger("KeyImages.RemotingService");       
		private KIAccessLayer mKIAccessLayer;

		public KIRemoteObject()
		{
			string Schemadir;
			// Like the hanging protocol service, the key image schema path is built from the
			// folder of this assembly.
			Schemadir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			string MappingPath = Schemadir + "\\Schema\\KeyImages.xsd";
            mKIAccessLayer = new KIAccessLayer(_log, MappingPath);
		}

		/// <summary>
		/// Loads the Key Images for a given Study UID.
		/// </summary>
		/// <param name="strStudyUID">Study UID</param>
		/// <param name="strKeyImages">Output Key Images XML contents.</param>
		public void Load(string strStudyUID, out string strKeyImages)
		{
			// Exceptions pass straight through the bare catch, so a failed load leaves the caller
			// with no key images XML.
			try
			{
                mKIAccessLayer.LoadKeyImages(strStudyUID, out strKeyImages);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Saves the Key Images XML.
		/// </summary>
		/// <param name="strKeyImages">Key Images XML</param>
		public void Save (string strKeyImages) 
		{
			try
			{
                mKIAccessLayer.SaveKeyImages(strKeyImages);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// To get KeyImages service version number.
		/// </summary>
		public void GetKIVisualizationServiceVersion(out int Major, out int Minor, 
													 out int Build, out int Revision)
		{
			try
			{	
                mKIAccessLayer.GetKIVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Loads the selected Key Images.
		/// </summary>
		public void Load (string strStudyUID, string strSeriesUserID, string strFromDate,
			string strToDate, out string keyImages)
		{
			try
			{	
                // The study, series user and date strings are handed on unchanged; any parsing or
                // checking of the date strings happens in the access layer.
                mKIAccessLayer.LoadKeyImages (strStudyUID, strSeriesUserID, strFromDate,
                    strToDate, out keyImages);
			}
			catch
			{
				throw;
			}
		}
	}
}
