/*
 * One patient in the key-image tree, with studies serialized as StudyList; ID and PatientID are
 * XML-ignored, so only the studies and the Command state are written.
 */
using System;
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class Patient : BusinessObjectBase
	{
		public Patient()
		{
		}

		Guid _ID;
		string _patientID;
		StudyCollection _studies;

		[XmlIgnore]
		public Guid ID
		{
			get { return _ID;}
			set { _ID = value; }
		}

		[XmlIgnore]
		public string PatientID
		{
			get { return _patientID;}
			set { _patientID = value; }
		}

		[XmlArrayItem("Study", typeof(Study))]
		[XmlArray("StudyList")]
		public StudyCollection Studies
		{
			get { return _studies; }
			set { _studies = value; }
		}
	}
}
