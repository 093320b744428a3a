using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace BeldeLor.VisualizationServices.Model
{
	/// <summary>
	/// Base class for business objects.
	/// </summary>
	public abstract class BusinessObjectBase
	{
		/// <summary>
		/// Set by BusinessObjectCollectionBase.Add; null until the object is added to a collection,
		/// so AcceptChanges on a deleted object throws until then.
		/// </summary>
		internal BusinessObjectCollectionBase _parentCollection = null;
		protected BusinessObjectStateEnum _objectState;

		#region Constructor
		public BusinessObjectBase()
		{
			_objectState = BusinessObjectStateEnum.Detached;
		}
		#endregion

		#region Properties
		[XmlAttribute(AttributeName = "Command")]
		public BusinessObjectStateEnum ObjectState
		{
			get { return _objectState; }
			set { _objectState = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Commits the pending state: Added and Modified become Unchanged, Deleted removes the
		/// object from its parent collection, and Detached or Unchanged are left as they are.
		/// </summary>
		public void AcceptChanges()	
		{
			switch (ObjectState)
			{
				case BusinessObjectStateEnum.Added:
				case BusinessObjectStateEnum.Modified:
					ObjectState = BusinessObjectStateEnum.Unchanged;
					break;
				case BusinessObjectStateEnum.Deleted:
					_parentCollection.Remove(this);
					break;
			}
		}
		#endregion
	}

	/// <summary>
	/// Possible values for the <see cref="BusinessObjectBase.ObjectState"/> property.
	/// </summary>
	public enum BusinessObjectStateEnum
	{
		/// <summary>
		/// Business object not attached to any business object collection.
		/// </summary>
		[XmlEnum(Name = "Detached")] Detached = 1,

		/// <summary>
		/// Business object is unchanged and  is attached to a business object collection.
		/// </summary>
		[XmlEnum(Name = "Unchanged")] Unchanged = 2,

		/// <summary>
		/// Business object is new and must be saved to the database.
		/// </summary>
		[XmlEnum(Name = "Create")] Added = 4,
  
		/// <summary>
		/// Business object must be deleted from the database.
		/// </summary>
		[XmlEnum(Name = "Delete")] Deleted = 8,
  
		/// <summary>
		/// Business object was modified and must be updated in the database.
		/// </summary>
		[XmlEnum(Name = "Update")] Modified = 16,
	}

	/// <summary>
	/// Typed collections derive from this and expose a typed Add that routes here, so each added
	/// object learns its parent collection.
	/// </summary>
	public class BusinessObjectCollectionBase : ArrayList
	{
		private ArrayList _deletedObjects = null;

		#region Constructor
		public BusinessObjectCollectionBase()
		{
			_deletedObjects = new ArrayList();
		}
		#endregion

		#region Indexers
		#endregion

		#region Methods
		public virtual int Add(BusinessObjectBase businessObject)	
		{
			int i = base.Add(businessObject);
			// Without this link, a Deleted object could not remove itself when AcceptChanges runs.
			businessObject._parentCollection = this;
			return i;
		}

		public void AcceptChanges()
		{
			// Walks backwards because a Deleted item removes itself during the loop; a forward
			// walk would skip the element that slides into the freed slot.
			for (int i = this.Count - 1; i >= 0; i--)
				((BusinessObjectBase)this[i]).AcceptChanges();
		}		
		#endregion
	}
}
