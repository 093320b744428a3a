/*
 * One key-image study, identified by its owner study UID and a KOStudyID, with timestamps and a
 * SeriesList. Initialize loads stored values, marks it Unchanged and resets the series collection
 * to null.
 */
using System;
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class Study : BusinessObjectBase
	{
		public Study()
		{
		}

		#region Methods
		public void Initialize(Guid id, string ownerStudyUID, DateTime createdOn, DateTime lastModifiedOn)
		{
			_id = id;
			_ownerStudyUID = ownerStudyUID;
			_createdOn = createdOn;
			_lastModifiedOn = lastModifiedOn;
			// Any series assigned earlier are discarded, so a loader must set Series after
			// Initialize.
			_series = null;	
			_objectState = BusinessObjectStateEnum.Unchanged;
		}
		#endregion

		#region Properties
		Guid _id;
		string _ownerStudyUID;
		DateTime _createdOn;
		DateTime _lastModifiedOn;
		/// <summary>
		/// Null after construction and after Initialize until Series is assigned, so readers of
		/// Series must allow for null.
		/// </summary>
		SeriesCollection _series;

		[XmlAttribute(AttributeName = "OwnerStudyUID")]
		public string OwnerStudyUID
		{
			get { return _ownerStudyUID; }
			set { _ownerStudyUID = value; }
		}

		[XmlAttribute(AttributeName = "KOStudyID")]
		public Guid ID
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlAttribute(AttributeName = "CreatedOn")]
		public DateTime CreatedOn
		{
			get { return _createdOn; }
			set { _createdOn = value; }
		}

		[XmlAttribute(AttributeName = "LastModifiedOn")]
		public DateTime LastModifiedOn
		{
			get { return _lastModifiedOn; }
			set { _lastModifiedOn = value; }
		}

		[XmlArray("SeriesList")]
		[XmlArrayItem("Series", typeof(Series))]
		public SeriesCollection Series
		{
			get { return _series; }
			set	{ _series = value; }
		}
		#endregion
	}
}
