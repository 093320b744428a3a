/*
 * Holds one hanging protocol: identity, name, description, its XML definition as a string, level,
 * author, timestamps and a criteria collection. A new Protocol gets a fresh Guid, empty strings,
 * DateTime.MinValue timestamps and the Detached state. Initialize then loads stored values and
 * marks it Unchanged.
 */
using System;
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.HangingProtocols
{
	public class Protocol : BusinessObjectBase
	{
		private Guid _id;
		private string _sopInstanceUID = string.Empty;
		private string _name = string.Empty;
		private string _description = string.Empty;
		private string _xmlData = string.Empty;
		private string _level = string.Empty;
		private string _createdBy = string.Empty;
		private DateTime _insertedOn = DateTime.MinValue;
		private DateTime _lastUpdatedOn = DateTime.MinValue;
		/// <summary>
		/// Created once in the constructor and exposed read-only, so callers add criteria to this
		/// instance rather than replacing it.
		/// </summary>
		private CriterionCollection _criteria;			

		public Protocol()
		{
			_id = Guid.NewGuid();
			_criteria = new CriterionCollection();            
		}			

		/// <summary>
		/// Overwrites every scalar field, including the ID, and sets the state to Unchanged through
		/// the field. The criteria collection is left as it is.
		/// </summary>
		public void Initialize(Guid id, string sopInstanceUID, string name, string description, string xmlData,
			string level, string createdBy, DateTime insertedOn, DateTime lastUpdatedOn)
		{
			_id = id;
			_sopInstanceUID = sopInstanceUID;
			_name = name;
			_description = description;
			_xmlData = xmlData;
			_level = level;
			_createdBy = createdBy;
			_insertedOn = insertedOn;
			_lastUpdatedOn = lastUpdatedOn;
			_objectState = BusinessObjectStateEnum.Unchanged;
		}
		
		/// <summary>
		/// Read-only; only Initialize can replace the Guid generated in the constructor.
		/// </summary>
		public Guid ID
		{
			get { return _id; }
		}

		public string SOPInstanceUID
		{
			get { return _sopInstanceUID; }
			set { _sopInstanceUID = value; }
		}
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public string XmlData
		{
			get { return _xmlData; }
			set { _xmlData = value; }
		}

		public string Level
		{
			get { return _level; }
			set { _level = value; }
		}

		public string CreatedBy
		{
			get { return _createdBy; }
			set { _createdBy = value; }
		}

		public DateTime InsertedOn
		{
			get { return _insertedOn; }
			set { _insertedOn = value; }
		}

		public DateTime LastUpdatedOn
		{
			get { return _lastUpdatedOn; }
			set { _lastUpdatedOn = value; }
		}

		public CriterionCollection Criteria
		{
			get { return _criteria; }
		}
	}
}
