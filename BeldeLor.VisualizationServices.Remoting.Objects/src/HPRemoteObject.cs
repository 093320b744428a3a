using System;
using System.IO;
using System.Reflection;
using log4net;

using BeldeLor.VisualizationServices.CAL.HangingProtocols;

namespace BeldeLor.VisualizationServices.Remoting.Objects
{
	/// <summary>
	/// Summary description for HPRemoteObject.
	/// </summary>
	public class HPRemoteObject : MarshalByRefObject, IHPRemoteObject
	{
		/// <summary>
		/// One logger is shared by every instance of this class, so all hanging protocol remoting
		/// calls log under the same name.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger("HangingProtocols.RemotingService");       
		private HPAccessLayer mHPAccessLayer;

		public HPRemoteObject()
		{
			string Schemadir;
			string MappingPath;
            
            // All schema, alias table and transformation paths are resolved from the folder
            // holding this assembly, so those files must be deployed beside it and not in the
            // working directory of the host process.
            Schemadir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			MappingPath = Schemadir + "\\Schema\\HP-CMOVE.xsd";
			string Deploy_MappingPath = Schemadir + "\\Schema\\HP-ProtocolList.xsd";
			string AliasMappingPath = Schemadir + "\\Schema\\HP-AliasTable.xsd";
			string HPAliasTablePath = Schemadir + "\\AliasTable\\AliasTable.xml";
			string XSLTPath = Schemadir + "\\transformations\\hp1.xslt";


			// Each construction builds a new access layer with these five paths, so the files are
			// located again for every new instance the remoting host creates.
			mHPAccessLayer = new HPAccessLayer(_log,  MappingPath, Deploy_MappingPath, AliasMappingPath, HPAliasTablePath, XSLTPath);
			

		}

		/// <summary>
		/// Get the protocols matching the given CMOVE contents.
		/// </summary>
		/// <param name="strCMOVEXML">A CMOVE XML to match a protocol with.</param>
		/// <param name="strProtocolListXML">Transformed set of protocols.</param>
		public void GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML)
		{
			// The bare catch only rethrows the exception, so callers get the access layer's
			// exception unchanged; no logging or wrapping happens here.
			try
			{
                mHPAccessLayer.GetProtocolsByCriteria(strCMOVEXML, out strProtocolListXML);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Delete a particular protocol based on its Unique ID.
		/// </summary>
		/// <param name="strProtocolUID">The Unique ID of the protocol to delete.</param>
		public void DeleteProtocolByUID(string strProtocolUID)
		{
			try
			{
                mHPAccessLayer.DeleteProtocolByUID(strProtocolUID);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Save the Protocol set given a Protocol XML.
		/// </summary>
		/// <param name="strProtocolListXML">Protocol set given the Protocol XML to save.</param>
		public void SaveProtocols(string strProtocolListXML)
		{
			try
			{
                mHPAccessLayer.SaveProtocols(strProtocolListXML);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Associate a particular user with a given protocol.
		/// </summary>
		/// <param name="strUserName">User to associate.</param>
		/// <param name="strProtocolUID">Protocol to associate with.</param>
		public void AssociateUserWithProtocol(string strUserName, string strProtocolUID)
		{
			try
			{
                mHPAccessLayer.AssociateUserWithProtocol(strUserName, strProtocolUID);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Dissociate a particular user from a given protocol.
		/// </summary>
		/// <param name="strUserName">User to dissociate.</param>
		/// <param name="strProtocolUID">Protocol to dissociate from.</param>
		public void DissociateUserFromProtocol(string strUserName, string strProtocolUID)
		{
			try
			{
                mHPAccessLayer.DissociateUserFromProtocol(strUserName, strProtocolUID);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Update the most recently used protocols list based on a given user.
		/// </summary>
		/// <param name="strUserName">User whose MRU list is to be updated.</param>
		/// <param name="strProtocolUID">Protocol to be added to MRU list.</param>
		public void UpdateMRUProtocolByUser(string strUserName, string strProtocolUID)
		{
			try
			{
                mHPAccessLayer.UpdateMRUProtocolByUser(strUserName, strProtocolUID);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// To get Hanging protocols Service Version number.
		/// </summary>
		public void GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision)
		{
			try
			{	
				// The four version parts come from the access layer, not from this assembly, so
				// they report whatever that layer returns.
				mHPAccessLayer.GetHPVisualizationServiceVersion (out Major, out Minor, out Build, out Revision);
			}
			catch
			{
				throw;
			}
		}
        /// <summary>
        /// Insert new Hanging Protocols to the Database
        /// </summary>
        /// <param name="strProtocolListXML">Hanging Protocols in the XML.</param>
        public void InsertProtocols(string strProtocolListXML)
        {
            try
            {
                mHPAccessLayer.InsertProtocols(strProtocolListXML);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get Alias Table for the rules in Hanging Protocols
        /// </summary>
        public void GetAliasTable(out string strAliasTableXML)
        {
            try
            {
                mHPAccessLayer.GetAliasTable(out strAliasTableXML);
            }
            catch
            {
                throw;
            }
        }
	}
}
