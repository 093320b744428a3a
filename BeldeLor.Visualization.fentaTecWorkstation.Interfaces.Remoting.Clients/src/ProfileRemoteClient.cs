using System;

using BeldeLor.VisualizationServices.Remoting.Objects;

using System.Runtime.InteropServices;

namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients
{
    /// <summary>
    /// This interface serves as the publicly exposed methods for managing the remote ProfileVisSrv object
    /// </summary>
    [Guid("98788CCF-FECD-40ea-B9C8-3E9EE4CBC2C1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProfileRemoteClient
    {   
        /// <summary>
        /// initializes the remote object
        /// </summary>
        /// <param name="strUrl">uri for the remote object</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool Initialize(string strUrl, out string strEx);

        /// <summary>
        /// Gets the user profile xml string corresponding to the specified user name
        /// </summary>
        /// <param name="strUsername">input user name</param>
        /// <param name="strProfile">profile xml string</param>
        /// <param name="bProfileExists">indicates if the profile exists</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetUserProfile(string strUsername, out string strProfile, out bool bProfileExists, out string strEx);

        /// <summary>
        /// Saves the user profile corresponding to the specified user name
        /// </summary>
        /// <param name="strUsername">input user name</param>
        /// <param name="strProfile">profile xml string to be saved</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool SaveUserProfile(string strUsername, string strProfile, out string strEx);

        /// <summary>
        /// Gets the ProfileVisSrv version information
        /// </summary>
        /// <param name="Major">major version number</param>
        /// <param name="Minor">minor version number</param>
        /// <param name="Build">build number</param>
        /// <param name="Revision">revision number</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx);
        
        // Last updated data on profile
        bool GetLastUpdatedDate(string strUsername, out string strProfile, out bool bProfileExists, out string strEx);
    }

    /// <summary>
    /// COM class identity for ProfileRemoteClient. This GUID must stay stable for existing COM
    /// callers.
    /// </summary>
    [Guid("14D4CB16-801E-4df9-B140-710EEF30EF6F")]


    /// <summary>
    /// This class wraps the remote ProfileVisSrv object and servers as the manager class
    /// </summary>
    public class ProfileRemoteClient : IProfileRemoteClient
    {
        #region -----------------------------------Constructor-----------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        public ProfileRemoteClient()
        {
        }
        #endregion -------------------------------------------------------------------------------------------

        #region -----------------------------------IProfileRemoteClient Implementation----------------------------
        /// <summary>
        /// initializes the remote object
        /// </summary>
        /// <param name="strUri">uri for the remote object</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool Initialize(string strUri, out string strEx)
        {
            strEx = String.Empty;
            try
            {
                this.mRemoteObject = null;
                // GetObject only creates a proxy, so a missing profile service is reported by the
                // first real call, not here.
                this.mRemoteObject = (IProfileRemoteObject)Activator.GetObject(typeof(IProfileRemoteObject), strUri);

                if (this.mRemoteObject == null)
                {
                    // A null proxy is turned into an exception so the caller receives a message
                    // with the URI through the usual catch path.
                    throw new Exception("Unable to create remote object: " + strUri);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The message is prefixed with class and method and carries the full inner
                // exception text when there is one.
                strEx = "ProfileRemoteClient::Initialize --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Gets the user profile xml string corresponding to the specified user name
        /// </summary>
        /// <param name="strUsername">input user name</param>
        /// <param name="strProfile">profile xml string</param>
        /// <param name="bProfileExists">indicates if the profile exists</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool GetUserProfile(string strUsername, out string strProfile, out bool bProfileExists, out string strEx)
        {
            strProfile = String.Empty;
            strEx = String.Empty;
            // bProfileExists starts as true and is overwritten only by a successful remote call.
            // If the call fails, it still reads true, so callers must check the return value
            // before trusting this flag.
            bProfileExists = true;
            try
            {
                // The profile and the existence flag are both passed as out, so the server fills
                // both in a single round trip.
                this.mRemoteObject.GetUserProfile(strUsername, out strProfile, out bProfileExists);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "ProfileRemoteClient::GetUserProfile --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Saves the user profile corresponding to the specified user name
        /// </summary>
        /// <param name="strUsername">input user name</param>
        /// <param name="strProfile">profile xml string to be saved</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool SaveUserProfile(string strUsername, string strProfile, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                // The user name and profile XML are forwarded as given. Empty or null values are
                // left for the server to accept or reject.
                this.mRemoteObject.SaveUserProfile(strUsername, strProfile);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "ProfileRemoteClient::SaveUserProfile --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false; 
        }

        /// <summary>
        /// Gets the ProfileVisSrv version information
        /// </summary>
        /// <param name="Major">major version number</param>
        /// <param name="Minor">minor version number</param>
        /// <param name="Build">build number</param>
        /// <param name="Revision">revision number</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx)
        {
            Major = 0;
            Minor = 0;
            Build = 0;
            Revision = 0;
            strEx = String.Empty;
            try
            {
                this.mRemoteObject.GetProfilesVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "ProfileRemoteClient::GetProfilesVisualizationServiceVersion --> " + ex.Message + "\nInner: " + ex.InnerException;
            }
            return false;
        }

        // Last updated data on profile
        public bool GetLastUpdatedDate(string strUsername, out string strProfile, out bool bProfileExists,  out string strEx)
        {
            strProfile = String.Empty;
            strEx = String.Empty;
            // As in GetUserProfile, the flag defaults to true and keeps that value on failure.
            // strProfile receives whatever the server returns for the last update, as a string.
            bProfileExists = true;

            try
            {
                // Initialize must have succeeded before this call. A null proxy causes a caught
                // exception and a false return.
                this.mRemoteObject.GetLastUpdatedDate(strUsername, out strProfile, out bProfileExists);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "ProfileRemoteClient::GetLastUpdatedDate --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }
        #endregion -------------------------------------------------------------------------------------------

        #region Private Data
        /// <summary>
        /// Set only by Initialize. Every method on this instance uses the same proxy, and calling
        /// Initialize again replaces it.
        /// </summary>
        private IProfileRemoteObject mRemoteObject;
        #endregion
    }
}
