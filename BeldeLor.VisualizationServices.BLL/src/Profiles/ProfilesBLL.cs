/*
 * Exposes static user-profile operations. Each one creates its own SqlTransactionContext named
 * after this class's logger, opens a connection, passes the context to one ProfilesDAL call and
 * closes the connection before leaving the using block. Only the update begins an explicit
 * transaction. The two reads call the DAL on an open connection without one. Calls share no state
 * except the logger.
 */
using System;
using System.Reflection;
using log4net;
using BeldeLor.VisualizationServices.DAL.SqlServer;
using BeldeLor.VisualizationServices.DAL.Profiles.SqlServer;
using BeldeLor.VisualizationServices.Model.Profiles;
using BeldeLor.VisualizationServices.BLL;

namespace BeldeLor.VisualizationServices.BLL.Profiles
{
    public class ProfilesBLL
    {
        /// <summary>
        /// Logger named "Profiles.BLL". Its name is also passed to every context created in this
        /// class.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Profiles.BLL");

        public static void UpdateUserProfile(UserProfile userProfile)
        {
            if (_log.IsDebugEnabled) _log.Debug(MethodInfo.GetCurrentMethod().Name);

            using (SqlTransactionContext ctx 
                = new SqlTransactionContext(_log.Logger.Name))
            {
                ctx.OpenConnection();

                //start a transaction
                ctx.BeginTransaction("UserProfile");
                // If the DAL call throws, the transaction is rolled back and the connection closed
                // before the exception is rethrown. So the commit, close and AcceptChanges below
                // run only on success.
                try
                {
                    ProfilesDAL.UpdateUserProfileInstance(ctx, userProfile);
                }
                catch (Exception ex)
                {
                    //rollback transaction
                    ctx.RollbackTransaction();
                    ctx.CloseConnection();

                    if (_log.IsErrorEnabled)
                        _log.Error("Updating user profile(s) failed. Transaction is rolled back.", ex);
                    
                    throw ex;
                }

                //commit transaction
                ctx.CommitTransaction();
                ctx.CloseConnection();

                if (_log.IsInfoEnabled)
                    _log.Info("Updating profile(s) succeeded.");

                // Runs only after a successful commit, so a failed update leaves the profile's
                // pending changes untouched.
                userProfile.AcceptChanges();
            }


        }

        public static UserProfile GetUserProfileByUserID(string userID)
        {
            if (_log.IsDebugEnabled) _log.Debug(MethodInfo.GetCurrentMethod().Name);

            UserProfile value = null;

            using (SqlTransactionContext ctx 
                = new SqlTransactionContext(_log.Logger.Name))
            {
                ctx.OpenConnection();

                value = ProfilesDAL.GetUserProfileByUserID(ctx, userID);

                ctx.CloseConnection();
            }

            if (_log.IsDebugEnabled)
				_log.Debug("User profile for user [" + userID + "] has been retrieved.");
			
			return value;
        }

        /// <summary>
        /// Returns the DAL's string unchanged, with no date parsing here, so callers receive
        /// whatever text format the DAL produces.
        /// </summary>
        public static string GetLastUpdatedDateByUserID(string userID)
        {
            if (_log.IsDebugEnabled) _log.Debug(MethodInfo.GetCurrentMethod().Name);

            string value = null;

            using (SqlTransactionContext ctx
                = new SqlTransactionContext(_log.Logger.Name))
            {
                ctx.OpenConnection();

                value = ProfilesDAL.GetLastUpdatedDateByUserID(ctx, userID);

                ctx.CloseConnection();
            }

            // The message is identical to the one in GetUserProfileByUserID, so log lines alone
            // don't show which of the two reads ran.
            if (_log.IsDebugEnabled)
                _log.Debug("User profile for user [" + userID + "] has been retrieved.");
			
			return value;
        }

    }
}
