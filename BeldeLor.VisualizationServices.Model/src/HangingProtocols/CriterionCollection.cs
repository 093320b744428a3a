/*
 * Typed list of Criterion objects that also carries a current user string and an
 * AssociatedProtocolsOnly flag, defaulting to empty and false.
 */
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.HangingProtocols
{
	public class CriterionCollection : BusinessObjectCollectionBase
	{
		private string _currentUser;
		private bool _associatedProtocolsOnly;

		public CriterionCollection()
		{
			_currentUser = string.Empty;
			_associatedProtocolsOnly = false;
		}

		/// <summary>
		/// Goes through the base Add, which records this collection as the criterion's parent.
		/// </summary>
		public int Add(Criterion criterion)
		{
			return base.Add(criterion);
		}

		public Criterion this[int index]
		{
			// Casts the stored element, so an element of another type put in through the untyped
			// ArrayList methods makes this throw InvalidCastException.
			get	{ return (Criterion)base[index]; }
		}

		public string CurrentUser
		{
			get { return _currentUser; }
			set { _currentUser = value; }
		}

		public bool AssociatedProtocolsOnly
		{
			get { return _associatedProtocolsOnly; }
			set { _associatedProtocolsOnly = value; }
		}
	}
}
