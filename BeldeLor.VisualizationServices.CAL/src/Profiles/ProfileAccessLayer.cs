/*
 * Passes user-profile requests straight to ProfilesBLL. A save wraps the user ID and profile text
 * in a new UserProfile marked Added; reads return the stored ProfileValue or the last-updated
 * string, and one method reports the assembly version. BLL exceptions reach the caller unchanged,
 * and only the version method logs them.
 */
using System;
using BeldeLor.VisualizationServices.BLL.Profiles;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.Profiles;
using System.Reflection;
using log4net;

namespace BeldeLor.VisualizationServices.CAL.Profiles
{

	public class ProfileAccessLayer
	{
		#region private variables
       	/// <summary>
       	/// Used for debug traces on entry to each method and for error logging in the version
       	/// method.
       	/// </summary>
       	private readonly ILog _log;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the ProfileAccessLayer class.
		/// </summary>
		public ProfileAccessLayer(ILog thelog)
		{
			this._log = thelog;
		}
		#endregion

		#region SaveUserProfile
		public void SaveUserProfile(string userID, string profile)
		{
            if (this._log.IsDebugEnabled)
                this._log.Debug(MethodBase.GetCurrentMethod().Name);

			try 
			{
			    UserProfile userProfile = new UserProfile();		    
			    // Guid.Empty together with the Added state tells the BLL that this object carries
			    // no existing record ID. Only the user ID and the profile text come from the
			    // caller.
			    userProfile.Initialize(Guid.Empty, userID, profile);
                userProfile.ObjectState = BusinessObjectStateEnum.Added;

				// One BLL call stores the object built above.
				ProfilesBLL.UpdateUserProfile(userProfile);
			}
			catch 
			{
				throw;
			}
		}
		#endregion

		#region GetUserProfile
		public void GetUserProfile(string userID, out string strProfile)
		{
            if (this._log.IsDebugEnabled)
                this._log.Debug(MethodBase.GetCurrentMethod().Name);
 
			// The out parameter gets an empty default, which is replaced once the lookup returns.
			strProfile = "";

            UserProfile profile = null;
			try 
			{
			    profile = ProfilesBLL.GetUserProfileByUserID(userID);
			}
			catch 
			{
				throw;
			}

			// Read after the try, so the result is whatever ProfileValue the returned object
			// holds.
			strProfile = profile.ProfileValue;
		}
		#endregion

        #region GetLastUpdatedDate
        public void GetLastUpdatedDate(string userID, out string strLastUpdatedDate)
        {
            if (this._log.IsDebugEnabled)
                this._log.Debug(MethodBase.GetCurrentMethod().Name);

            strLastUpdatedDate = "";
            try
            {
                // The BLL's string is handed back as it is, without parsing.
                strLastUpdatedDate = ProfilesBLL.GetLastUpdatedDateByUserID(userID);
            }
            catch
            {
                throw;
            }
        }
        #endregion

		#region GetProfilesVisualizationServiceVersion
		/// <summary>
		/// Reports the version of the assembly containing this class.
		/// </summary>
		public void GetProfilesVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision)
		{
            if (this._log.IsDebugEnabled)
                this._log.Debug(MethodBase.GetCurrentMethod().Name);

		  try 
		  {
			// Get Assembly version.
			System.Version versionInfo = Assembly.GetExecutingAssembly().GetName().Version;

			// Delegate version information.
			Major = versionInfo.Major;
			Minor = versionInfo.Minor;
			Build = versionInfo.Build;
			Revision = versionInfo.Revision;
		  }
		  catch(Exception ex) 
		  {
		      if (this._log.IsErrorEnabled)
                  this._log.Error(ex.Message, ex);
              throw;
		  }
		}
		#endregion
	}
}
