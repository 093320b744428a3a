using System;
using log4net;

using BeldeLor.VisualizationServices.CAL.Profiles;

namespace BeldeLor.VisualizationServices.Remoting.Objects
{
	/// <summary>
	/// Summary description for ProfileRemoteObject.
	/// </summary>
	public class ProfileRemoteObject : MarshalByRefObject, IProfileRemoteObject
	{
		private static readonly ILog _log = LogManager.GetLogger("Profiles.RemotingService");       
		private ProfileAccessLayer mProfileAccessLayer;

		public ProfileRemoteObject()
		{
			mProfileAccessLayer = new ProfileAccessLayer(_log);
		}

        public void GetUserProfile(string strUsername, out string strProfile, out bool bProfileExists)
        {
		    // The out values are set before the call, so the caller always receives something: an
		    // empty profile and false when no profile is found.
		    strProfile="";
            bProfileExists=true;
            try
            {
                mProfileAccessLayer.GetUserProfile (strUsername, out strProfile);
            } 
            catch (MEProfileNotFoundException)
            {
                bProfileExists=false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Save a given user's profile.
        /// </summary>
        /// <param name="strUsername">User whose profile is to be saved.</param>
        /// <param name="strProfile">Profile to be saved.</param>
        public void SaveUserProfile(string strUsername, string strProfile)
        {
            try
            {
                mProfileAccessLayer.SaveUserProfile(strUsername, strProfile);
            }
            catch
            {
                throw;
            }
        }

		/// <summary>
		/// To get Profile service version number.
		/// </summary>
		public void GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision)
		{
			try
			{	
				mProfileAccessLayer.GetProfilesVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
			}
			catch
			{
				throw;
			}
        } 

        /// <summary>
        /// To get the last updated date for the given user
        /// </summary>
        public void GetLastUpdatedDate(string strUsername, out string strProfile, out bool bProfileExists)
        {
            // Same pattern as GetUserProfile: strProfile carries the last updated date here, and a
            // missing profile gives an empty string with bProfileExists false.
            strProfile = "";
            bProfileExists = true;
            try
            {
                mProfileAccessLayer.GetLastUpdatedDate(strUsername, out strProfile);
            }
            catch (MEProfileNotFoundException)
            {
                bProfileExists = false;
            }
            catch
            {
                throw;
            }
        }
	}
}
