/*
 * Reads and inserts user profile rows through SQL Server stored procedures, taking the connection
 * or transaction from a SqlTransactionContext. The reads run on the context's connection, which
 * they expect to be open already. They use only the first row and throw a not-found exception when
 * no row comes back. The public write path is UpdateUserProfileInstance, which picks an action
 * from the object's state. Only the Added state reaches the database, through an insert on the
 * context's transaction, which is started if none is active and left for the caller to commit.
 * Every database call logs its failure and rethrows it.
 */
#region Using Directives
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;

using Microsoft.ApplicationBlocks.Data;

using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.Profiles;
using BeldeLor.VisualizationServices.DAL.SqlServer;
#endregion

namespace BeldeLor.VisualizationServices.DAL.Profiles.SqlServer
{
    /// <summary>
    /// Data Access Library for manipulating Profiles data with SQL Server.
    /// </summary>
    public class ProfilesDAL
    {
        #region Private Fields
        /// <summary>
        /// One logger shared by all methods: method names are logged at debug level, outcomes at
        /// info and failures at error.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Profiles.DAL");
        #endregion

        /// <summary>
        /// Loads one user's profile by calling PR_GetUserProfileByUserID on the context's
        /// connection. GetConnection does not open the connection, so the caller must have opened
        /// it first, for example through OpenConnection or BeginTransaction. Returns a UserProfile
        /// built from the first row, or throws MEProfileNotFoundException when the procedure
        /// returns no rows.
        /// </summary>
        public static UserProfile GetUserProfileByUserID(SqlTransactionContext tranContext, string userID)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // Constructing return object
            UserProfile userProfile = null;

            // The parameter is sized to 32 characters, so a longer user ID is cut to that length
            // when it is sent.
            SqlParameter parameterUserID = new SqlParameter("@UserID", SqlDbType.NVarChar, 32);
            parameterUserID.Value = userID;

            SqlDataReader reader = null;
            try {
                // Retrieving data for existing profile
                reader = SqlHelper.ExecuteReader(
                    (SqlConnection)tranContext.GetConnection(),
                    CommandType.StoredProcedure,
                    "PR_GetUserProfileByUserID",
                    parameterUserID);

                if (_log.IsInfoEnabled) {
                    _log.Info("User profile loaded from database, UserID=" + userID);
                }

                // HasRows is checked before Read so that an empty result is reported as a missing
                // profile instead of being returned as null.
                if (reader.HasRows) {
                    // Constructing return object
                    userProfile = new UserProfile();

                    if (reader.Read()) {
                        // Column 0 holds the profile ID and column 2 the profile value. Column 1
                        // is skipped, and the userID argument is used instead. Only the first row
                        // is used, even if the procedure returns more.
                        System.Guid userProfileID = reader.GetGuid(0);
                        string profileValue = reader.GetString(2);

                        // Building return object from loaded data
                        userProfile.Initialize(userProfileID, userID, profileValue);
                    }
                } else {
                    // Thrown before Close; the catch below closes the reader.
                    throw new MEProfileNotFoundException("No profile found for user [" + userID + "]");
                }

                // The reader is closed here on success so that the shared connection is free for
                // the next command.
                reader.Close();
            }
            catch (System.Exception ex) {
                // reader is still null when ExecuteReader itself threw, so this check keeps Close
                // from raising a second exception that would hide the first.
                if (reader != null) {
                    reader.Close();
                }

                if (_log.IsErrorEnabled) {
                    _log.Error(ex.Message, ex);
                }

                throw ex;
            }

            // Return loaded object (no need for cloning)
            return userProfile;
        }

        /// <summary>
        /// Calls PR_GetLastUpdatedDateByUserID in the same way as GetUserProfileByUserID and
        /// returns column 2 of the first row. Because GetString is used, the procedure must return
        /// that column as a non-null string type, or the read throws and the catch logs and
        /// rethrows it.
        /// </summary>
        public static string GetLastUpdatedDateByUserID(SqlTransactionContext tranContext, string userID)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // Constructing return object
            string result = null;

            SqlParameter parameterUserID = new SqlParameter("@UserID", SqlDbType.NVarChar, 32);
            parameterUserID.Value = userID;

            SqlDataReader reader = null;
            try {
                // Retrieving data for existing profile
                reader = SqlHelper.ExecuteReader(
                    (SqlConnection)tranContext.GetConnection(),
                    CommandType.StoredProcedure,
                    "PR_GetLastUpdatedDateByUserID",
                    parameterUserID);

                if (_log.IsInfoEnabled) {
                    _log.Info("User profile loaded from database, UserID=" + userID);
                }

                // An empty result throws inside the try, so the catch below closes the reader,
                // logs the error and rethrows it as MEProfileNotFoundException.
                if (reader.HasRows) {
                    if (reader.Read()) {
                        result = reader.GetString(2);
                    }
                } else {
                    throw new MEProfileNotFoundException("No profile found for user [" + userID + "]");
                }

                reader.Close();
            }
            catch (System.Exception ex) {
                if (reader != null) {
                    reader.Close();
                }

                if (_log.IsErrorEnabled) {
                    _log.Error(ex.Message, ex);
                }

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Persists a profile according to its ObjectState. Only Added does any work. Modified and
        /// Deleted are accepted and ignored, and any other state matches no case and also does
        /// nothing. A null profile throws NullReferenceException at the switch.
        /// </summary>
        public static void UpdateUserProfileInstance(SqlTransactionContext tranContext, UserProfile userProfile)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodBase.GetCurrentMethod().Name);
            }

            switch (userProfile.ObjectState) {
                case BusinessObjectStateEnum.Added:
                    // Inserting new user profile
                    AddUserProfileRecord(tranContext, userProfile);
                    break;

                case BusinessObjectStateEnum.Modified:
                    // UserProfile is an ADD-ONLY class
                    break;

                case BusinessObjectStateEnum.Deleted:
                    // UserProfile is an ADD-ONLY class
                    break;
            }
        }

        /// <summary>
        /// Inserts the profile with PR_InsertUserProfile and writes the generated ID back to
        /// userProfile.ID. It runs on GetTransaction, which begins a transaction named "Auto" when
        /// none is active, opening a closed connection first. The row stays uncommitted until the
        /// caller commits the context.
        /// </summary>
        private static void AddUserProfileRecord(SqlTransactionContext tranContext, UserProfile userProfile)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // ID is an output parameter, all others must be passed
            SqlParameter parameterID = new SqlParameter("@UserProfileID", SqlDbType.UniqueIdentifier);
            // Output direction means no value is sent; the procedure fills it, and it is read back
            // after the call.
            parameterID.Direction = ParameterDirection.Output;
            SqlParameter parameterUserID = new SqlParameter("@UserProfileUserID", SqlDbType.NVarChar, 32);
            parameterUserID.Value = userProfile.UserID;
            // SqlDbType.Text carries the profile value without the 32-character size used for the
            // user ID.
            SqlParameter parameterProfileValue = new SqlParameter("@UserProfileValue", SqlDbType.Text);
            parameterProfileValue.Value = userProfile.ProfileValue;

            try {
                // If the procedure leaves the output parameter unset, its Value is DBNull and the
                // Guid cast after the call throws InvalidCastException, which the catch logs and
                // rethrows.
                SqlHelper.ExecuteNonQuery(
                    (SqlTransaction)tranContext.GetTransaction(),
                    CommandType.StoredProcedure,
                    "PR_InsertUserProfile",
                    parameterID,
                    parameterUserID,
                    parameterProfileValue);

                // Storing new generated ID in the business object
                userProfile.ID = (System.Guid)parameterID.Value;

                if (_log.IsInfoEnabled) {
                    _log.Info("User profile added to database, UserProfileID=" + userProfile.ID);
                }
            }
            catch (System.Exception ex) {
                if (_log.IsErrorEnabled) {
                    // The first entry ties the failure to the user ID, because the new profile has
                    // no ID yet; the second logs the bare message.
                    _log.Error("Error inserting user profile in database, UserID=" + userProfile.UserID, ex);
                    _log.Error(ex.Message, ex);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Calls PR_UpdateUserProfile with the ID, user ID and profile value on the context's
        /// transaction, starting one named "Auto" if none is active.
        /// </summary>
        private static void UpdateUserProfileRecord(SqlTransactionContext tranContext, UserProfile userProfile)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            SqlParameter parameterID = new SqlParameter("@UserProfileID", SqlDbType.UniqueIdentifier);
            parameterID.Value = userProfile.ID;
            SqlParameter parameterUserID = new SqlParameter("@UserProfileUserID", SqlDbType.NVarChar, 32);
            parameterUserID.Value = userProfile.UserID;
            SqlParameter parameterProfileValue = new SqlParameter("@UserProfileValue", SqlDbType.Binary);
            parameterProfileValue.Value = userProfile.ProfileValue;

            try {
                SqlHelper.ExecuteNonQuery(
                    (SqlTransaction)tranContext.GetTransaction(),
                    CommandType.StoredProcedure,
                    "PR_UpdateUserProfile",
                    parameterID,
                    parameterUserID,
                    parameterProfileValue);

                if (_log.IsInfoEnabled) {
                    _log.Info("User profile updated in database, UserProfileID=" + userProfile.ID);
                }
            }
            catch (System.Exception ex) {
                if (_log.IsErrorEnabled) {
                    _log.Error("Error updating user profile in database, UserProfileID=" + userProfile.ID, ex);
                    _log.Error(ex.Message, ex);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Calls PR_DeleteUserProfile for the given ID on a transaction passed in directly rather
        /// than on a context, so the caller owns its commit or rollback.
        /// </summary>
        private static void DeleteUserProfileRecord(SqlTransaction transaction, System.Guid UserProfileID)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            SqlParameter parameterID = new SqlParameter("@UserProfileID", SqlDbType.UniqueIdentifier);
            parameterID.Value = UserProfileID;

            try {
                SqlHelper.ExecuteNonQuery(
                    transaction,
                    CommandType.StoredProcedure,
                    "PR_DeleteUserProfile",
                    parameterID);

                if (_log.IsInfoEnabled) {
                    _log.Info("User profile removed from database, UserProfileID=" + UserProfileID.ToString());
                }
            } catch (System.Exception ex) {
                if (_log.IsErrorEnabled) {
                    _log.Error("Error deleting user profile from database, UserProfileID=" + UserProfileID.ToString(), ex);
                    _log.Error(ex.Message, ex);
                }

                throw ex;
            }
        }
    }
}
