using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using log4net;

using BeldeLor.VisualizationServices.BLL.KeyImages;
using BeldeLor.VisualizationServices.Model.KeyImages;

namespace BeldeLor.VisualizationServices.CAL.KeyImages
{					
	/// <summary>
	/// Key image operations. Incoming XML is validated against the key images schema, then
	/// deserialized into Root and handed to the BLL. Outgoing XML is produced by serializing Root.
	/// </summary>
	public class KIAccessLayer
	{
		#region private fields
		private const string _KInamespace = "urn:schemas-beldelor-com:keyimages";

		private readonly ILog _log;
		private XmlSchemaSet _SchemaCollection;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the KIAccessLayer class.
		/// </summary>
		public KIAccessLayer(ILog thelog, string SchemaPath)
		{
			this._log = thelog;

			// initialize schema collection
			this._SchemaCollection = new XmlSchemaSet();
			this._SchemaCollection.Add(_KInamespace, SchemaPath);
		}
		#endregion

		#region SaveKeyImages
		public void SaveKeyImages(string keyImageData)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  XmlReader validator = null;

		  try
		  {
		      // Validate the keyImages data.
		      XmlReaderSettings settings = new XmlReaderSettings();
		      settings.ValidationType = ValidationType.Schema;
		      settings.Schemas = _SchemaCollection;
		      // An element outside the schema's namespace is only a warning: it is refused as well.
		      settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
		      settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) { throw e.Exception; };
		      StringReader stream = new StringReader(keyImageData);		
		      validator = XmlReader.Create(stream, settings);
		      // The loop reads only to drive validation. Any schema error or warning throws before
		      // deserialization starts.
		      while (validator.Read()){}
		  
		      // Now deserialize the KeyImages into objects
		      XmlSerializer s = new XmlSerializer(typeof(Root));
		      Root root = new Root();
		      // This second reader parses the same string for the serializer. Namespaces are off,
		      // so element names are matched by their literal text.
		      XmlTextReader reader = new XmlTextReader(keyImageData, XmlNodeType.Document, null);
		      reader.XmlResolver = null;
		      reader.Namespaces = false;
		      root = (Root)s.Deserialize(reader);

		      // Save each of the key images (this is going to update the existing ones in the DB)
		      KeyImagesBLL.UpdateAllObjects(root);
			}
		    catch(Exception ex) 
		    {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		    }
		    finally
		    {
		      if (validator!=null)
		          validator.Close();
		    }
    	}
		#endregion

		#region LoadKeyImages
		public void LoadKeyImages(string strStudyUID, out string keyImages)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

   	      keyImages = "";
		  try 
		  {
		      // Get all the key images for that study..
		      Root root = KeyImagesBLL.GetKeyImagesByStudyUID(strStudyUID);
		      // An empty string is returned when the BLL finds nothing for the study.
		      if (root==null)
		        return;

		      // and translate the collection to XML, which will be read by the client
		      XmlSerializer s = new XmlSerializer(typeof(Root));
		      StringWriter t = new StringWriter();
		      s.Serialize(t, root);

		      keyImages = t.ToString();
		      // Trailing NUL characters are trimmed from the text written by the serializer.
		      keyImages = keyImages.TrimEnd('\0');

		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion

		#region LoadKeyImages with filtering
		public void LoadKeyImages(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate, out string keyImages)
		{
   	      if (this._log.IsDebugEnabled)
    	    this._log.Debug(MethodBase.GetCurrentMethod().Name);

   	      keyImages = "";
		  try 
		  {
		      // Get all the key images for that study..
		      Root root = KeyImagesBLL.GetKeyImagesByStudyUID(strStudyUID, strSeriesUserID, strFromDate, strToDate);
		      if (root==null)
		        return;

		      // and translate the collection to XML, which will be read by the client
		      XmlSerializer s = new XmlSerializer(typeof(Root));
		      MemoryStream msKeyImages = new MemoryStream();
		      s.Serialize(msKeyImages, root);

		      // GetBuffer returns the whole internal buffer, including unused capacity past the
		      // written length. Those extra bytes are zero and decode as '\0', which the next line
		      // trims off.
		      keyImages = System.Text.Encoding.UTF8.GetString(msKeyImages.GetBuffer());
		      keyImages = keyImages.TrimEnd('\0');

		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion		

		#region GetKIVisualizationServiceVersion
		public void GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision)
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

	}
}
