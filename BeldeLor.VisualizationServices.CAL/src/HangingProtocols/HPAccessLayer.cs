/*
 * Turns XML requests from a client into calls on the hanging-protocol business layer and turns the
 * results back into XML strings. Caller XML is checked against one of three schema sets, which the
 * constructor builds once from the given paths. Failures while parsing caller XML or UID strings
 * are logged and rethrown as MEClientFaultException; later failures are logged and rethrown
 * unchanged. A query passes the CMOVE document through PrepareCriteria, then wraps the matching
 * protocols and the user's associated IDs in one document and runs it through an XSLT file. Saves
 * and inserts validate with LoadProtocolsXML, build one Protocol per element, store them, then
 * update each creator's MRU entry.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.IO;
using System.Reflection;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.HangingProtocols;
using BeldeLor.VisualizationServices.BLL.HangingProtocols;
using log4net;

namespace BeldeLor.VisualizationServices.CAL.HangingProtocols
{					
	public class HPAccessLayer
	{
		#region private fileds
		/// <summary>
		/// Namespace shared by the CMOVE and protocol-list schemas, by the hp prefix in every XPath
		/// query here, and by the elements built for query responses.
		/// </summary>
		private const string _protocolSchemaNS = "urn:schemas-beldelor-com:hanging-protocol";
		private readonly ILog _log;
		/// <summary>
		/// The stylesheet is loaded and compiled again on every GetProtocolsByCriteria call, so
		/// changes to the file apply without rebuilding this object.
		/// </summary>
		private readonly string _transformXsltPath;
		private XmlSchemaSet _cmoveSchema;
		private XmlSchemaSet _protocolListSchema;
		private XmlSchemaSet _aliasTableSchema;
		/// <summary>
		/// Read from disk on each GetAliasTable call; nothing is cached.
		/// </summary>
		private string _aliasTableFileName;
		#endregion

		/// <summary>
		/// Initializes a new instance of the HPAccessLayer class.
		/// </summary>
	    public HPAccessLayer(ILog thelog, string CMoveSchemaPath, string ProtocolListSchemaPath, string AliasTableSchemaPath, string AliasTableFileName, string TransformXSLTPath)
		{
			this._log = thelog;

			// initialize schema collection
			this._cmoveSchema = new XmlSchemaSet();
			// XmlSchemaSet.Add reads the schema at once, so a bad path or invalid schema throws
			// while the object is being constructed.
			this._cmoveSchema.Add(_protocolSchemaNS, CMoveSchemaPath);

			this._protocolListSchema = new XmlSchemaSet();
			this._protocolListSchema.Add(_protocolSchemaNS, ProtocolListSchemaPath);

			this._aliasTableSchema = new XmlSchemaSet();
			// With a null namespace, the set uses the target namespace declared in the schema file
			// itself.
			this._aliasTableSchema.Add(null, AliasTableSchemaPath);

			this._aliasTableFileName = AliasTableFileName;

			this._transformXsltPath = TransformXSLTPath;
		}

		#region Alias Table
		/// <summary>
		/// Returns the alias table file as XML with the text of every Alias element lower-cased, or
		/// null when the file does not exist. The file is validated in a separate pass before it is
		/// loaded, so content that breaks the schema never reaches the caller.
		/// </summary>
		public void GetAliasTable(out string strAliasTableXml)
		{
			// Null is the result the caller sees when the file is missing.
			strAliasTableXml = null;

			if (this._log.IsDebugEnabled)
    			this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  try 
		  {
		      if (!File.Exists(this._aliasTableFileName))
              {
                  if (this._log.IsDebugEnabled)
                      this._log.Debug("Alias table not found.");

		          return;
              }

	          // validate XML document against schema file
	          XmlTextReader tr = null;
	          XmlReader validator = null;
	          try 
	          {	
	              tr = new XmlTextReader(this._aliasTableFileName);
	              XmlReaderSettings settings = new XmlReaderSettings();
	              settings.ValidationType = ValidationType.Schema;
	              settings.Schemas = this._aliasTableSchema;
                  validator = XmlReader.Create(tr, settings);
	              // The empty loop reads the whole file only to drive validation; no
	              // ValidationEventHandler is set, so a schema error throws here.
	              do 
	              {
	              } while (validator.Read());
	          }
	          catch(Exception ex) 
	          {
	              if (this._log.IsErrorEnabled)
                      this._log.Error(ex.Message, ex);
                  throw;
	          }
	          finally
	          {
	              if (tr != null)
		              tr.Close();
	              if (validator != null)
		              validator.Close();					
	          }

	          // load
	          XmlDocument data = new XmlDocument();
	          // The file is read a second time, without validation, to build the DOM that is
	          // edited and returned.
	          data.Load(this._aliasTableFileName);

			  if (this._log.IsDebugEnabled)
			    this._log.Debug(data);

	          // normalize all aliases to lower case
	          XmlNodeList aliases = data.GetElementsByTagName("Alias");
	          // Matches elements named exactly Alias at any depth; for example, an Alias element
	          // containing "CT Chest" becomes "ct chest", using the current culture's
	          // lower-casing.
	          for (int j=0; j<aliases.Count; j++) 
	          {
	              XmlElement el = (XmlElement)aliases[j];
		          if (el != null) 
		          {
		              string innerText = el.InnerText;
		              if (innerText != null) 
		              {
		                  el.InnerText = innerText.ToLower();
		              }
		          }
	          }

	          // Serializes the edited DOM, so the lower-cased values are what the caller receives.
	          strAliasTableXml = data.OuterXml;
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
	    }
		#endregion

		#region GetProtocolsByCriteria
		/// <summary>
		/// Answers a CMOVE query. The result is a ProtocolList root in the hp namespace that holds
		/// a copy of each matching protocol's stored XML, followed by an AssociatedList of
		/// ProtocolUID elements. The whole tree then goes through the XSLT, and the transform's
		/// output is returned.
		/// </summary>
		public void GetProtocolsByCriteria(string cmoveXml, out string protocolsXml)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);
	
		  // validate CMOVE against schema
		  protocolsXml = "";
		  XmlDocument data = new XmlDocument();
		  // With no resolver, external resources the document refers to are not fetched.
		  data.XmlResolver = null;
		  XmlReader validator=null;
		  try 
		  {
		      if (this._log.IsDebugEnabled)
		        this._log.Debug(cmoveXml);

		      // LoadXml parses the text first; the later Load through the validating reader
		      // replaces that content with the same text, so any schema error throws inside this
		      // try.
		      data.LoadXml(cmoveXml);
		      XmlReaderSettings settings = new XmlReaderSettings();
		      settings.ValidationType = ValidationType.Schema;
		      settings.Schemas = this._cmoveSchema;
		      StringReader stream = new StringReader(cmoveXml);		
		      validator = XmlReader.Create(stream, settings);
		      data.Load(validator);

		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                this._log.Error(ex.Message, ex);
              // The new fault carries the message and ex.InnerException, not ex itself.
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }
		  finally
		  {
		      if (validator!=null)
		          validator.Close();
		  }

		  ProtocolCollection pcol=null;
		  try 
		  {
		      // prepare criteria
		      CriterionCollection criteria = this.PrepareCriteria(data);
			  pcol = HangingProtocolsBLL.GetProtocolsByCriteria(criteria);

			  XmlDocument newdoc = new XmlDocument();
			  XmlElement newroot = newdoc.CreateElement("ProtocolList", _protocolSchemaNS);
			  newdoc.AppendChild(newroot);
			  for (int i=0; i<pcol.Count; i++)
			  {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(pcol[i].XmlData);
				// ImportNode deep-copies the first child node of each stored document into newdoc,
				// which is required before it can be appended there.
				XmlNode node = newdoc.ImportNode(doc.ChildNodes[0], true);
				newroot.AppendChild(node);
			  }
			  // The newroot variable is reused for the AssociatedList element, which is appended
			  // as the last child of the ProtocolList root.
			  newroot = newdoc.CreateElement("AssociatedList", _protocolSchemaNS);

			  // PrepareCriteria leaves CurrentUser as "" unless the CMOVE has a non-empty
			  // CurrentUser; in that case AssociatedList is still emitted, but empty.
			  if (criteria.CurrentUser.Length > 0)
			  {
			      // list the protocols associated with the current user
			      ArrayList associatedList = HangingProtocolsBLL.GetProtocolIDsAssocWithUserName(criteria.CurrentUser);
			      for (int i=0; i<associatedList.Count; i++) 
			      {
			          XmlElement uid = newdoc.CreateElement("ProtocolUID", _protocolSchemaNS);
			          uid.InnerText = associatedList[i].ToString();
			          newroot.AppendChild(uid);
			      }
			  }
			  newdoc.ChildNodes[0].AppendChild(newroot);

			  // apply XSL and send out
			  XslCompiledTransform transform = new XslCompiledTransform();
			  transform.Load(this._transformXsltPath);
			  StringWriter writer = new StringWriter();
			  // A null argument list means the stylesheet receives no parameters.
			  transform.Transform(newdoc, null, writer); 
			  protocolsXml = writer.ToString();
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;		      
		  }
		}
		#endregion

		#region SaveProtocols
		/// <summary>
		/// Validates the list, turns each hp:Protocol element into an object through the BLL,
		/// stores the whole collection in one UpdateProtocols call, then updates the MRU entry of
		/// each protocol's creator. An empty list still calls UpdateProtocols with an empty
		/// collection.
		/// </summary>
		public void SaveProtocols(string protocolsXml)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  try 
		  {
		      XmlDocument root = null;
		      XmlNamespaceManager nsm = null;
		      this.LoadProtocolsXML(ref root, ref nsm, protocolsXml);

      		  // unpack protocols
  		      ProtocolCollection pcol = new ProtocolCollection();
      		  // The path is absolute, so only Protocol elements directly under the ProtocolList
      		  // root are taken.
      		  XmlNodeList nodes = root.SelectNodes("/hp:ProtocolList/hp:Protocol", nsm);
      		  foreach (XmlNode node in nodes) 
      		  {
                  Protocol protocol = HangingProtocolsBLL.GenerateProtocolObject(node, nsm);
                  pcol.Add(protocol);
      		  }

	          // save protocols
	          HangingProtocolsBLL.UpdateProtocols(pcol);
	          // The MRU updates run only after UpdateProtocols returns; if it throws, none of them
	          // happen.
	          foreach (Protocol protocol in pcol) 
	          {
	              HangingProtocolsBLL.UpdateMRUProtocolByUser(protocol.CreatedBy, protocol.ID);
	          }
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region InsertProtocols
		/// <summary>
		/// Same flow as SaveProtocols, except that each Protocol element loses its
		/// CreationDateAndTime attribute before GenerateProtocolObject reads it, so an incoming
		/// creation time is never passed on.
		/// </summary>
		public void InsertProtocols(string protocolsXml)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  try 
		  {
		      XmlDocument root = null;
		      XmlNamespaceManager nsm = null;
		      this.LoadProtocolsXML(ref root, ref nsm, protocolsXml);

      		  // unpack protocols
  		      ProtocolCollection pcol = new ProtocolCollection();
      		  XmlNodeList nodes = root.SelectNodes("/hp:ProtocolList/hp:Protocol", nsm);
      		  foreach (XmlNode node in nodes) 
      		  {
      		      // remove existing CreationDateAndTime attribute
      		      XmlAttribute attr = node.Attributes["CreationDateAndTime"];
      		      if (attr!=null) 
      		      {
      		          node.Attributes.Remove(attr);
      		      }
      		      
                  Protocol protocol = HangingProtocolsBLL.GenerateProtocolObject(node, nsm);
                  pcol.Add(protocol);
      		  }

	          // save protocols
	          HangingProtocolsBLL.UpdateProtocols(pcol);
	          foreach (Protocol protocol in pcol) 
	          {
	              HangingProtocolsBLL.UpdateMRUProtocolByUser(protocol.CreatedBy, protocol.ID);
	          }
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region common function
		/// <summary>
		/// Returns the validated document and a namespace manager through its ref parameters.
		/// Callers need both, because their hp: XPath queries resolve the prefix through nsm.
		/// </summary>
		private void LoadProtocolsXML(ref XmlDocument data, ref XmlNamespaceManager nsm, string protocolsXml)
		{
		  XmlReader validator=null;
		  try 
		  {
		      // validate against schema
		      data = new XmlDocument();
		      data.XmlResolver = null;
		      // The manager is tied to the document's name table before loading, so both share the
		      // same atomized names.
		      nsm = new XmlNamespaceManager(data.NameTable);
		      nsm.AddNamespace("hp", _protocolSchemaNS);
		      // Whitespace nodes are kept for both loads, so the objects built from these nodes
		      // see the text as sent.
		      data.PreserveWhitespace = true;
		      data.LoadXml(protocolsXml);
		      XmlReaderSettings settings = new XmlReaderSettings();
		      settings.ValidationType = ValidationType.Schema;
		      settings.Schemas = this._protocolListSchema;
		      StringReader stream = new StringReader(protocolsXml);		
		      validator = XmlReader.Create(stream, settings);
		      // Replaces the LoadXml content with the same text read through the validating
		      // reader; a schema error throws here and becomes a client fault.
		      data.Load(validator);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                this._log.Error(ex.Message, ex);
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }
		  finally
		  {
		      if (validator!=null)
		          validator.Close();
		  }		
		}
		#endregion
		
		#region DeleteProtocolByUID
		/// <summary>
		/// Builds a one-item collection holding a Protocol with only the parsed GUID set, empty
		/// strings, DateTime.MinValue and the Deleted state. It then passes it to UpdateProtocols,
		/// the same call that saves use.
		/// </summary>
		public void DeleteProtocolByUID(string protocolUID)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  if (this._log.IsDebugEnabled)
    		this._log.Debug("Protocol UID sent to be deleted: " + protocolUID);

		  ProtocolCollection pcol = new ProtocolCollection();
		  Protocol protocol = new Protocol();
		  pcol.Add(protocol);
		  Guid guid = Guid.Empty;
		  try 
		  {
		      // new Guid throws on a null or malformed string, for example "abc"; that is reported
		      // to the caller as a client fault.
		      guid = new Guid(protocolUID);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }

		  try 
		  {
              protocol.Initialize(guid, string.Empty, string.Empty, string.Empty,
                          string.Empty, string.Empty, string.Empty, DateTime.MinValue, DateTime.MinValue);
              protocol.ObjectState = BusinessObjectStateEnum.Deleted;

		      HangingProtocolsBLL.UpdateProtocols(pcol);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region AssociateUserWithProtocol
		/// <summary>
		/// The UID is parsed first, so a malformed ID becomes a client fault before the BLL is
		/// called; BLL errors are rethrown unchanged.
		/// </summary>
		public void AssociateUserWithProtocol(string userName, string protocolUID)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);
	
		  Guid guid = Guid.Empty;
		  try 
		  {
		      guid = new Guid(protocolUID);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }
	
		  try 
		  {
		      HangingProtocolsBLL.AssociateUserWithProtocol(userName, guid);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region DissociateUserFromProtocol
		/// <summary>
		/// Same pattern as AssociateUserWithProtocol, ending in DissociateUserWithProtocol.
		/// </summary>
		public void DissociateUserFromProtocol(string userName, string protocolUID)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);
	
		  Guid guid = Guid.Empty;
		  try 
		  {
		      guid = new Guid(protocolUID);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }
	
		  try 
		  {
		      HangingProtocolsBLL.DissociateUserWithProtocol(userName, guid);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }		
		}
		#endregion

		#region UpdateMRUProtocolByUser
		/// <summary>
		/// Same pattern: parse the UID as a client fault, then pass the name and GUID to the BLL.
		/// </summary>
		public void UpdateMRUProtocolByUser(string userName, string protocolUID)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  Guid guid = Guid.Empty;
		  try 
		  {
		      guid = new Guid(protocolUID);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              MEClientFaultException fault = new MEClientFaultException(ex.Message, ex.InnerException);
              throw fault;		      
		  }
		 
		  try 
		  {
			  HangingProtocolsBLL.UpdateMRUProtocolByUser(userName, guid);
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
	    }
		#endregion

		#region GetHPVisualizationServiceVersion
		/// <summary>
		/// Reports the version of the executing assembly, which is the one containing this class,
		/// not the caller's.
		/// </summary>
		public void GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  try 
		  {
			// Get Assembly version.
			System.Version versionInfo = Assembly.GetExecutingAssembly().GetName().Version;

			// Delegate version information.
			Major = versionInfo.Major;
			Minor = versionInfo.Minor;
			Build = versionInfo.Build;
			Revision = versionInfo.Revision;
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region PrepareCriteria
		/// <summary>
		/// Reads CurrentUser and AssociatedProtocolsOnly from ApplicationFilter, defaulting to ""
		/// and false. It then turns each non-empty hp element under ProtocolFilter into a criterion
		/// named by the element's local name.
		/// </summary>
		private CriterionCollection PrepareCriteria(XmlDocument xmlCMove)
		{
   		  if (this._log.IsDebugEnabled)
		    this._log.Debug(MethodBase.GetCurrentMethod().Name);

      	  CriterionCollection col = new CriterionCollection();
      	  XmlNamespaceManager nsm = new XmlNamespaceManager(xmlCMove.NameTable);
      	  nsm.AddNamespace("hp", _protocolSchemaNS);

      	  XmlNode currentUser = xmlCMove.SelectSingleNode("/hp:CMOVE/hp:ApplicationFilter/hp:CurrentUser", nsm);
      	  XmlNode associatedOnly = xmlCMove.SelectSingleNode("/hp:CMOVE/hp:ApplicationFilter/hp:AssociatedProtocolsOnly", nsm);
      	
      	  col.CurrentUser = "";
      	  col.AssociatedProtocolsOnly = false;
      	
      	  if (currentUser != null && currentUser.InnerText.Length > 0) 
      	  {
      		col.CurrentUser = currentUser.InnerText;
      	  }
      	  if (associatedOnly != null && associatedOnly.InnerText.Length > 0) 
      	  {
      		// Convert.ToBoolean accepts "true" or "false" in any case; a value such as "1" throws
      		// FormatException, which leaves GetProtocolsByCriteria as a plain exception.
      		col.AssociatedProtocolsOnly = Convert.ToBoolean(associatedOnly.InnerText);
      	  }

      	  // Selects hp elements at any depth below ProtocolFilter that have a non-empty text
      	  // child, so elements holding only child elements are skipped.
      	  XmlNodeList nodes = xmlCMove.SelectNodes("/hp:CMOVE/hp:ProtocolFilter//hp:*[text()!='']", nsm);
      	  foreach (XmlNode node in nodes) 
      	  {
      		string propertyName = node.LocalName;
      		string propertyValue = node.InnerText;
      		XmlNode opnode = node.Attributes["Operator"];
      		HPCriterionOperatorEnum oper = HPCriterionOperatorEnum.Equal;
      		// A missing or empty Operator attribute keeps the Equal default.
      		if (opnode!=null && opnode.Value.Length>0) 
      		{
      		    oper = this.TranslateCMoveOperator(opnode.Value);
      		}

      		// Both bounds map to one property name, so the two criteria differ only by their
      		// Operator attributes.
      		if (propertyName.Equals("CreationDateAndTimeFrom") || propertyName.Equals("CreationDateAndTimeTo"))
      		    propertyName = "CreationDateAndTime";

      		// CMove datetime values are transmitted in local timezone, convert to UTC
      		if (propertyName.Equals("CreationDateAndTime")) 
      		{
      		    // Convert.ToDateTime parses with the current culture; a value without an offset is
      		    // treated as local by ToUniversalTime. For example, 10:00 on a server at UTC+2
      		    // becomes 08:00 followed by Z.
      		    DateTime dt = Convert.ToDateTime(propertyValue);
      		    // Quoted separators keep the output format fixed whatever the culture is.
      		    propertyValue = dt.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
      		}

            Criterion c = new Criterion(propertyName, propertyValue, oper);
      		col.Add(c);
      	  }
      	
      	  return col;
		}
		#endregion
		
		#region TranslateCMoveOperator
		/// <summary>
		/// Matching is exact and case-sensitive; any other string, such as "less_than", falls back
		/// to Equal without an error.
		/// </summary>
		private HPCriterionOperatorEnum TranslateCMoveOperator(string op)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  switch (op)
		  {
			case "EQUAL":
				return HPCriterionOperatorEnum.Equal;
			case "NOT_EQUAL":
				return HPCriterionOperatorEnum.NotEqual;
			case "LESS_THAN":
				return HPCriterionOperatorEnum.Less;
			case "GREATER_THAN":
				return HPCriterionOperatorEnum.Greater;
			case "LESS_OR_EQUAL":
				return HPCriterionOperatorEnum.LessOrEqual;
			case "GREATER_OR_EQUAL":
				return HPCriterionOperatorEnum.GreaterOrEqual;
			case "CONTAINS":
				return HPCriterionOperatorEnum.Contains;
			default:
				return HPCriterionOperatorEnum.Equal;
		  }
		}
		#endregion

	}
}
