/*
 * Typed list of Patient objects under Root; Add goes through the base Add, so each patient records
 * this collection as its parent.
 */
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class PatientCollection : BusinessObjectCollectionBase
	{
		public PatientCollection()
		{
		}

		#region Public Methods
		public int Add(Patient patient)
		{
			return base.Add(patient);
		}
		#endregion

		#region Indexes
		public Patient this[int index]
		{
			get { return (Patient)base[index]; }
		}
		#endregion
	}
}
