/*
 * Holds one key image: study, series, instance and class UIDs, a presentation-state XML node, a
 * sequence index and timestamps. Most properties map to XML attributes, and ObjectState is written
 * as the inherited Command attribute. The default constructor leaves Guid.Empty, null references,
 * zero and DateTime.MinValue. Initialize fills every field from stored values and marks the image
 * Unchanged.
 */
using System;
using BeldeLor.VisualizationServices.Model;
using System.Xml;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class Image : BusinessObjectBase
	{
		private Guid _id;
		private string _referencedStudyUID;
		private string _referencedSeriesUID;
		private string _referencedSOPUID;
		private string _referencedClassUID;
		/// <summary>
		/// Stored as an XmlNode and serialized as the PresentationState element, so its XML content
		/// travels with the image.
		/// </summary>
		private XmlNode _presentationState;
		private int _sequenceIndex;
		private DateTime _createdOn;
		private DateTime _lastModifiedOn;

		public Image()
		{
		}

		#region Methods
		public void Initialize(Guid id, string referencedStudyUID, string referencedSeriesUID, string referencedSOPUID, 
			string referencedClassUID, XmlNode presentationState, int sequenceIndex, DateTime createdOn, DateTime lastModifiedOn)
		{
			_id = id;
			_referencedStudyUID = referencedStudyUID;
			_referencedSeriesUID = referencedSeriesUID;
			_referencedSOPUID = referencedSOPUID;
			_referencedClassUID = referencedClassUID;
			_presentationState = presentationState;
			_sequenceIndex = sequenceIndex;
			_createdOn = createdOn;
			_lastModifiedOn = lastModifiedOn;
			// Sets the state directly, so an image loaded this way stays Unchanged until a caller
			// marks it Added, Modified or Deleted.
			_objectState = BusinessObjectStateEnum.Unchanged;
		}
		#endregion

		#region Properties
		[XmlAttribute(AttributeName = "KOImageID")]
		public Guid ID
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlAttribute(AttributeName = "ReferencedStudyUID")]
		public string ReferencedStudyUID
		{
			get { return _referencedStudyUID; }
			set { _referencedStudyUID = value; }
		}

		[XmlAttribute(AttributeName = "ReferencedSeriesUID")]
		public string ReferencedSeriesUID
		{
			get { return _referencedSeriesUID; }
			set { _referencedSeriesUID = value; }
		}

		[XmlAttribute(AttributeName = "ReferencedSOPUID")]
		public string ReferencedSOPUID
		{
			get { return _referencedSOPUID; }
			set { _referencedSOPUID = value; }
		}

		[XmlAttribute(AttributeName = "ReferencedClassUID")]
		public string ReferencedClassUID
		{
			get { return _referencedClassUID; }
			set { _referencedClassUID = value; }
		}

		[XmlAttribute(AttributeName = "SequenceIndex")]
		public int SequenceIndex
		{
			get { return _sequenceIndex; }
			set { _sequenceIndex = value; }
		}

		[XmlElement(ElementName = "PresentationState")]
		public XmlNode PresentationState
		{
			get	{ return _presentationState; }
			set	{ _presentationState = value; }
		}

		/// <summary>
		/// Not serialized, so after deserialization CreatedOn is DateTime.MinValue while
		/// LastModifiedOn keeps its value.
		/// </summary>
		[XmlIgnore]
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
		#endregion
	}
}
