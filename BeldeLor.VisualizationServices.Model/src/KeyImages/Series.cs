/*
 * One key-image series with a name, user ID, timestamps and an ImageList. Every property except
 * the image list is written as an XML attribute, with ID as KOSeriesID. Initialize loads stored
 * values, marks it Unchanged and clears the image list, so images are assigned afterwards.
 */
using System;
using BeldeLor.VisualizationServices.Model;
using System.Xml;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class Series : BusinessObjectBase
	{
		public Series()
		{
		}

		#region Methods
		public void Initialize(Guid id, string name, string userID, DateTime createdOn, DateTime lastModifiedOn)
		{
			_id = id;
			_name = name;
			_userID = userID;
			_createdOn = createdOn;
			_lastModifiedOn = lastModifiedOn;
			// Drops any previously assigned images, so a loader has to set Images after this call,
			// not before.
			_images = null;
			_objectState = BusinessObjectStateEnum.Unchanged;
		}
		#endregion

		#region  Properties
		Guid _id;
		string _name;
		string _userID;
		DateTime _createdOn;
		DateTime _lastModifiedOn;
		/// <summary>
		/// Null after construction and after Initialize until Images is assigned.
		/// </summary>
		ImageCollection _images;

		[XmlAttribute(AttributeName = "KOSeriesID")]
		public Guid ID
		{
			get { return _id; }
			set { _id = value; }
		}

		[XmlAttribute(AttributeName = "Name")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlAttribute(AttributeName = "UserID")]
		public string UserID
		{
			get { return _userID; }
			set { _userID = value; }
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

		[XmlArray("ImageList")]
		[XmlArrayItem("Image", typeof(Image))]
		public ImageCollection Images
		{
			get { return _images; }
			set { _images = value; }
		}
		#endregion
	}
}
