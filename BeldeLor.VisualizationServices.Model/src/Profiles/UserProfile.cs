/*
 * Holds one profile value string for a user ID under a Guid. A new instance has Guid.Empty, null
 * strings and the Detached state. Initialize fills all three fields and marks it Unchanged.
 */
using System;
using System.Xml.Serialization;
using BeldeLor.VisualizationServices.Model;

namespace BeldeLor.VisualizationServices.Model.Profiles
{
	public class UserProfile : BusinessObjectBase
	{
		private Guid _id;
		private string _userID;
		private string _profileValue;

		#region Constructor
		public UserProfile()
		{
		}
		#endregion

		#region Methods
		public void Initialize(Guid id, string userID, string profileValue)
		{
			_id = id;
			_userID = userID;
			_profileValue = profileValue;
			// Sets the field directly, so a loaded profile counts as Unchanged until ObjectState
			// is changed.
			_objectState = BusinessObjectStateEnum.Unchanged;
		}
		#endregion

		#region Properties
		public Guid ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public string UserID
		{
			get { return _userID; }
			set { _userID = value; }
		}

		public string ProfileValue
		{
			get { return _profileValue; }
			set { _profileValue = value; }
		}
		#endregion
	}
}
