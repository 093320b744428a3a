using System;
using System.Runtime.InteropServices;

namespace BeldeLor.VisualizationServices.Remoting.Objects
{
	/// <summary>
	/// Summary description for IRemoteObject.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3AF2BDF7-B6E3-422e-98BC-9F9846DAA69E")] 
	public interface IHPRemoteObject
	{
		/// <summary>
		/// Gets the Protocols by given set of criteria.
		/// Creates a Protocol Object and returns it.
		/// </summary>
		void GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML);
		/// <summary>
		/// Delete a particular protocol based on its Unique ID.
		/// </summary>
		/// <param name="strProtocolUID">The Unique ID of the protocol to delete.</param>
		void DeleteProtocolByUID(string strProtocolUID);
		/// <summary>
		/// Save the Protocol set given a Protocol XML.
		/// </summary>
		/// <param name="strProtocolListXML">Protocol set given the Protocol XML to save.</param>
		void SaveProtocols(string strProtocolListXML);
		/// <summary>
		/// Associate a particular user with a given protocol.
		/// </summary>
		/// <param name="strUserName">User to associate.</param>
		/// <param name="strProtocolUID">Protocol to associate with.</param>
		void AssociateUserWithProtocol(string strUserName, string strProtocolUID);
		/// <summary>
		/// Dissociate a particular user from a given protocol.
		/// </summary>
		/// <param name="strUserName">User to dissociate.</param>
		/// <param name="strProtocolUID">Protocol to dissociate from.</param>
		void DissociateUserFromProtocol(string strUserName, string strProtocolUID);
		/// <summary>
		/// Update the most recently used protocols list based on a given user.
		/// </summary>
		/// <param name="strUserName">User whose MRU list is to be updated.</param>
		/// <param name="strProtocolUID">Protocol to be added to MRU list.</param>
		void UpdateMRUProtocolByUser(string strUserName, string strProtocolUID);

		/// <summary>
		/// To get Hanging protocols Service Version number.
		/// </summary>
		void GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision);
       
		/// <summary>
		/// Insert new Hanging Protocols to the Database
		/// </summary>
        /// <param name="strProtocolListXML">Hanging Protocols in the XML.</param>
		void InsertProtocols(string strProtocolListXML);

		/// <summary>
		/// Get Alias Table for the rules in Hanging Protocols
		/// </summary>
		void GetAliasTable(out string strAliasTableXML);

	}

	/// <summary>
	/// Summary description for IRemoteObject.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("06992449-E3AC-4334-9440-FD8C8FC84139")] 
	public interface IKIRemoteObject
	{
		/// <summary>
		/// Both Load overloads write the key images XML to the out parameter; this one selects by
		/// study UID only.
		/// </summary>
		void Load (string strStudyUID, out string strKeyImages);
		void Save (string strKeyImages);

		/// <summary>
		/// To get KeyImages service version number.
		/// </summary>
		void GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision);

		/// <summary>
		/// Overloaded Load Method to load selected key images from DB
		/// </summary>
		void Load (string strStudyUID, string strSeriesUserID, string strFromDate, 
				   string strToDate, out string keyImages);
	}
    /// <summary>
    /// The fixed GUID and IUnknown interface type set this interface's COM identity; changing the
    /// GUID or the member order breaks clients built against it.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B8F12A5A-EEFE-477d-8CEB-F746B3375F3F")] 
    public interface IProfileRemoteObject
    {
        /// <summary>
        /// bProfileExists is false when the service found no profile for the user; strProfile is
        /// then empty, not null.
        /// </summary>
        void GetUserProfile(string strUsername, out string strProfile, out bool bProfileExists);
        /// <summary>
        /// Save the user profile.
        /// </summary>
        /// <param name="strUsername">User to save profile for.</param>
        /// <param name="strProfile">Profile to be saved.</param>
        void SaveUserProfile(string strUsername, string strProfile);

        /// <summary>
        /// To get Profile service version number.
        /// </summary>
        void GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, 
            out int Revision);

        /// <summary>
        /// To get the last updated date for the given user
        /// </summary>
        void GetLastUpdatedDate (string strUsername, out string strProfile, out bool bProfileExists);
    }
}
