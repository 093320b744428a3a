/*
 * Typed list of Study objects; Add goes through the base Add, so each study records this
 * collection as its parent.
 */
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class StudyCollection : BusinessObjectCollectionBase
	{
		public StudyCollection()
		{
		}

		public int Add(Study study)
		{
			return base.Add(study);
		}

		public Study this[int index]
		{
			get	{ return (Study)base[index]; }
		}
	}
}
