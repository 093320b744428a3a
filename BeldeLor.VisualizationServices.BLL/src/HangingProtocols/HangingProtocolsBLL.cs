using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using BeldeLor.VisualizationServices.DAL.HangingProtocols.SqlServer;
using BeldeLor.VisualizationServices.DAL.SqlServer;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.HangingProtocols;
using log4net;

namespace BeldeLor.VisualizationServices.BLL.HangingProtocols
{
	/// <summary>
	/// The HangingProtocolBLL class is the business logic layer class for managing hanging protocol objects.  This BLL provides access to both the standard hanging protocol parameters contained within a protocol objects (such as the UID, Name, FieldsOfView, Definitions,
	/// ImageBoxes, ImageSets, etc), and the DICOM standard - defined protocol criteria.
	/// </summary>
	public class HangingProtocolsBLL
	{
		private static readonly ILog _log = LogManager.GetLogger("HangingProtocols.BLL");

		public static ProtocolCollection GetProtocolsByCriteria(CriterionCollection criteria)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			ProtocolCollection protocols = null;

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					
					protocols = HangingProtocolsDAL.GetProtocolsByRules(transactionContext, criteria);

				}
				catch(Exception err)
				{
					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}

			return protocols;
		}
	
		public static ArrayList GetProtocolIDsAssocWithUserName(string userName)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug( MethodInfo.GetCurrentMethod().Name );
			#endregion

			ArrayList protocolIDs = null;

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					
					protocolIDs = HangingProtocolsDAL.GetProtocolIDsAssocToUserName(transactionContext,userName);

				}
				catch(Exception err)
				{
					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}

			return protocolIDs;
		}
	
		public static void UpdateProtocols(BeldeLor.VisualizationServices.Model.HangingProtocols.ProtocolCollection protocols)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					transactionContext.BeginTransaction("UpdateProtocols");
					
					HangingProtocolsDAL.UpdateProtocols(transactionContext, protocols);

					transactionContext.CommitTransaction();
				}
				catch(Exception err)
				{
					transactionContext.RollbackTransaction();

					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}

			protocols.AcceptChanges();
		}

		public static void AssociateUserWithProtocol(string userName, Guid protocolID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					transactionContext.BeginTransaction("AssociateUser");
					
					HangingProtocolsDAL.AssociateUserWithProtocol(transactionContext, userName, protocolID);

					transactionContext.CommitTransaction();
				}
				catch(Exception err)
				{
					transactionContext.RollbackTransaction();

					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}
		}

		public static void DissociateUserWithProtocol(string userName, Guid protocolID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					transactionContext.BeginTransaction("DissociateUser");
					
					HangingProtocolsDAL.DisssociateUserWithProtocol(transactionContext, userName, protocolID);

					transactionContext.CommitTransaction();
				}
				catch(Exception err)
				{
					transactionContext.RollbackTransaction();

					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}
		}
		public static void UpdateMRUProtocolByUser(string userName, Guid protocolID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			using(SqlTransactionContext transactionContext = new SqlTransactionContext(_log.Logger.Name))
			{
				transactionContext.OpenConnection();

				try
				{
					transactionContext.BeginTransaction("UpdateMRUProtocolByUser");
					
					HangingProtocolsDAL.UpdateMRUProtocolByUser(transactionContext, userName, protocolID);

					transactionContext.CommitTransaction();
				}
				catch(Exception err)
				{
					transactionContext.RollbackTransaction();

					throw err;
				}
				finally
				{
					transactionContext.CloseConnection();
				}
			}
		}


		/// <summary>
		/// The GenerateProtocolObject method provides a convenient method for generating a valid protocol object from an XML node that came from a protocol file.  The GenerateProtocolObject method
		/// performs the following:
		/// 
		/// 1. Generates the UID, name, and description from the UID, Name, and Description attributes on the 
		///		protocol element.
		/// 2. If the UID or creation date and time were not preset the method will set the UID of the protocol
		///		element to the corresponding protocol object Guid and set the object's state to New.  Otherwise,
		///		the objectState is set to Updated.
		/// 3. The xmlData member is set to the complete string generated from the protocol XML node.
		/// 4. The GenerateProtocolObject method calls the FillCriteriaByProtocolXml method, which fills
		///		the various criteria within the protocol object.
		/// </summary>
		/// <param name="protocolNode">The protocolNode parameter contains a valid protocol XML contained within an XmlNode object.  TypicallyThis XML contains the entire protocol XML structure for a given protocol.</param>
		/// <param name="nsm">The nsm parameter contains the XmlNamespaceManager object that contains any namespaces and prefixes that exist within the XmlNode object.</param>
		/// <returns>A Protocol object that contains the XML and parsed criteria.</returns>
		public static Protocol GenerateProtocolObject(XmlNode protocolNode, XmlNamespaceManager nsm)
		{
			//Contains the protocol ID
			Guid protocolUID;

			//Gets the protocol UID from the protocol element
			XmlAttribute xmlUIDAttribute = protocolNode.Attributes["UID"];

			//Contains a value of true if the protocol object's state should be set to New.
			bool isNew = false;

			//If the UID attribute was set; however, had no value, sets the UID attribute to a new Guid.
			if(xmlUIDAttribute != null && xmlUIDAttribute.Value.Length > 0)
				protocolUID = new Guid(xmlUIDAttribute.Value);
			else
			{
				protocolUID = Guid.NewGuid();
				isNew = true;
			}	

			//Gets the creation date and time from the protocol element
			XmlAttribute xmlCreationDateAndTimeAttribute = protocolNode.Attributes["CreationDateAndTime"];

			//If the Creation Date and Time attribute did not exist, the protocol is being saved as a new protocol and the state of the protocol is New,
			//which adds it instead of updates it
			if(xmlCreationDateAndTimeAttribute == null || xmlCreationDateAndTimeAttribute.Value.Length == 0)
				isNew = true;


			//Instantiates the protocol object
			Protocol protocol = new Protocol();

			//Initializes the protocol object
			protocol.Initialize(protocolUID, 
				protocolUID.ToString(), 
				protocolNode.Attributes["Name"].Value, 
				protocolNode.Attributes["Description"].Value, 
				protocolNode.OuterXml,
				protocolNode.Attributes["Level"].Value,
				protocolNode.Attributes["CreatedBy"].Value,
				DateTime.MinValue,
				DateTime.MinValue);

			//If the protocol is new, sets the ObjectState to New and adds the UID and creation date and time XML attributes if they don't exist.
			if(isNew)
			{
				protocol.ObjectState = BusinessObjectStateEnum.Added;
				

				if(xmlUIDAttribute == null)
				{
					xmlUIDAttribute = protocolNode.OwnerDocument.CreateAttribute("UID");
					protocolNode.Attributes.Append(xmlUIDAttribute);
				}

				xmlUIDAttribute.Value = protocol.ID.ToString();
				

				if(xmlCreationDateAndTimeAttribute == null)
				{
					xmlCreationDateAndTimeAttribute = protocolNode.OwnerDocument.CreateAttribute("CreationDateAndTime");
					protocolNode.Attributes.Append(xmlCreationDateAndTimeAttribute);
				}

				xmlCreationDateAndTimeAttribute.Value = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssZ");


			}
			else //The ObjectState is Updated if everything exists that should exist for it to go to the database
				protocol.ObjectState = BusinessObjectStateEnum.Modified;

			//Gets the modified date and time from the protocol element
			XmlAttribute xmlModifiedDateAndTimeAttribute = protocolNode.Attributes["ModifiedDateAndTime"];

			if(xmlModifiedDateAndTimeAttribute == null)
			{
				xmlModifiedDateAndTimeAttribute = protocolNode.OwnerDocument.CreateAttribute("ModifiedDateAndTime");
				protocolNode.Attributes.Append(xmlModifiedDateAndTimeAttribute);
			}
			xmlModifiedDateAndTimeAttribute.Value = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");

			//Gets the protocol XML and sets the "dirtied" protocol attributes as part of the XML, including the UIDs, DateAndTime and other automatic attributes
			//that were placed when initially building the protocol
			protocol.XmlData = protocolNode.OuterXml;

			
		
			//Uses the protocol XML to generate all the criteria for the protocol object.
			FillCriteriaByProtocolXml(protocolNode, nsm, protocol);

			//Returns the protocol object to the caller.
			return protocol;
		}

		/// <summary>
		/// The FillCriteriaByProtocolXml method parses all of the Dicom standard criteria contained within a protocol XML
		/// and generates a criterion for each one.
		/// </summary>
		/// <param name="xmlProtocol">The xmlProtocol parameter contains the XmlNode object containing a valid protocol XML structure, which is typically the entire root structure of a protocol XML.</param>
		/// <param name="nsm">The nsm parameter contains the XmlNamespaceManager object which resolves any namespaces, prefix, and local aliases that exist within the XmlNode parameter.</param>
		/// <param name="protocol">The protocol parameter contains the protocol object to populate with the criteria parsed from the protocol XML.</param>
		private static void FillCriteriaByProtocolXml(XmlNode xmlProtocol, XmlNamespaceManager nsm, Protocol protocol)
		{
			
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion
				
			//Contains a temporary reference to a criterion generated while parsing the Dicom standard criteria.
			Criterion criterion = null;

			#region CreatingCriteriaFromXmlProtocolAttributes
			//Fills the list of the protocol attributes for easy filling of the protocol attributes into the criterion collection.
			foreach(XmlAttribute att in xmlProtocol.Attributes)
			{
				//Skips building criteria for attributes that are blank, or for xmlns attributes
				if(att.Value.Length > 0 && !att.Name.ToLower().StartsWith("xmlns"))
				{
					criterion = new Criterion(att.LocalName, att.Value, HPCriterionOperatorEnum.Equal);
					protocol.Criteria.Add(criterion);
				}
			}
			#endregion								

			//Contains an xml node list containing attribute nodes.
			XmlNodeList xmlAttributesNodeList;						

			#region CreatingCriteriaFromDefinitionSequenceAttributesInXmlProtocol
			//Selects the definitions attribute nodes from the protocol and adds them to the criterion list.
			xmlAttributesNodeList = xmlProtocol.SelectNodes("./hp:DefinitionSequence//@*[.!='']", nsm);
			
			foreach(XmlNode xmlAttributeNode in xmlAttributesNodeList)
			{
				criterion = new Criterion(xmlAttributeNode.LocalName, xmlAttributeNode.Value, HPCriterionOperatorEnum.Equal);
				protocol.Criteria.Add(criterion);
			}
			#endregion

			#region CreatingNumberCriteriaFromTimeBasedImageSetsSequenceInProtocol
			//Creates the NumberOfPriors criteria based on the number of time based image sets in the protocol.
			XmlNodeList priorsList = xmlProtocol.SelectNodes(".//hp:ImageSetsSequence/hp:ImageSet/hp:TimeBasedImageSetsSequence/hp:TimeBasedImageSet", nsm);
			int priorsCnt = 0;
			if(priorsList != null)
				priorsCnt = priorsList.Count;
			criterion = new Criterion("NumberOfPriors", priorsCnt.ToString(), HPCriterionOperatorEnum.Equal);
			protocol.Criteria.Add(criterion);
			#endregion
		}
	}
}
