/*
 * Typed list of Series objects for a study's SeriesList; the typed Add records this collection as
 * each series' parent for AcceptChanges.
 */
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class SeriesCollection : BusinessObjectCollectionBase
	{
		public SeriesCollection()
		{
		}

		#region Public Methods
		public int Add(Series series)
		{
			return base.Add(series);
		}
		#endregion

		#region Indexes
		public Series this[int index]
		{
			get { return (Series)base[index]; }
		}
		#endregion
	}
}
