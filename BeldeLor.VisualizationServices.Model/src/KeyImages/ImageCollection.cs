/*
 * Typed list of Image objects; the typed Add sets each image's parent collection, which lets a
 * Deleted image remove itself on AcceptChanges.
 */
using BeldeLor.VisualizationServices.Model;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model.KeyImages
{
	public class ImageCollection : BusinessObjectCollectionBase
	{
		public ImageCollection()
		{
		}

		#region Methods
		public int Add(Image image)
		{
			return base.Add(image);
		}
		#endregion

		#region Properties
		public Image this[int index]
		{
			get	{ return (Image)base[index]; }
		}
		#endregion
	}
}
