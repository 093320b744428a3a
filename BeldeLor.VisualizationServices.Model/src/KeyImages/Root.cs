/*
 * Top-level XML element Root, holding the patients as PatientList.
 */
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	[XmlRoot(ElementName = "Root")]
	public class Root
	{
		public Root()
		{
		}
		
		PatientCollection _patients;

		[XmlArray("PatientList")]
		[XmlArrayItem("Patient", typeof(Patient))]
		public PatientCollection Patients
		{
			get { return _patients; }
			set { _patients = value; }
		}

		/// <summary>
		/// Settles only each patient's own state; studies, series and images keep theirs, and
		/// Patients must not be null.
		/// </summary>
		public void AcceptChanges()
		{
			Patients.AcceptChanges();
		}
	}
}
