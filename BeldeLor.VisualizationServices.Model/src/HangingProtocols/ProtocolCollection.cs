/*
 * Typed list of Protocol objects; Add goes through the base Add, so each protocol records this
 * collection as its parent.
 */
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.HangingProtocols
{
	public class ProtocolCollection : BusinessObjectCollectionBase
	{
		public int Add(Protocol hangingProtocol)
		{
			return base.Add(hangingProtocol);
		}

		public Protocol this[int index]
		{
			get	{ return (Protocol)base[index]; }
		}
	}
}
