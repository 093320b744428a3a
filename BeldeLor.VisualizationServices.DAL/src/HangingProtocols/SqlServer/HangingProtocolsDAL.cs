/*
 * Reads and writes hanging protocol records in SQL Server through stored procedures, turning
 * result rows into Protocol objects and protocol objects into procedure parameters. Read methods
 * take the connection from a SqlTransactionContext, run SqlHelper.ExecuteReader, and pass each row
 * through InitProtocol. Write methods take the transaction from the same context and run
 * ExecuteNonQuery, then copy the timestamps the server returns back onto the protocol.
 * UpdateProtocols routes each protocol to insert, update or delete according to its ObjectState.
 * Criterion collections are flattened by CriteriaToString into one delimited string before they
 * are sent, and every database failure is logged and then rethrown to the caller.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using log4net;
using Microsoft.ApplicationBlocks.Data;
using System.Text;
using BeldeLor.VisualizationServices.Model.HangingProtocols;
using BeldeLor.VisualizationServices.DAL.SqlServer;

namespace BeldeLor.VisualizationServices.DAL.HangingProtocols.SqlServer
{
	public class HangingProtocolsDAL
	{
        /// <summary>
        /// One logger is shared by every static method. Each call site checks the level flag first,
        /// so the message strings are only built when that level is enabled.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("HangingProtocols.DAL");

		#region Data Retrieval
		/// <summary>
		/// Builds a Protocol from the reader's current row, so the caller must already have called
		/// Read. ProtocolID is the only required column: a missing column or a NULL value there
		/// throws out of this method. Every other column is read inside its own try with an empty
		/// catch, so a missing column or a wrong type leaves that field at its default and the row
		/// still loads.
		/// </summary>
		private static Model.HangingProtocols.Protocol InitProtocol(SqlDataReader reader)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			// These defaults are the values a protocol gets when a column is absent or NULL: empty
			// strings for the text fields and DateTime.MinValue for both timestamps.
			Guid protocolID;
			string protocolSOPInstanceUID = string.Empty;
			string protocolName = string.Empty;
			string protocolDescription = string.Empty;
			string protocolXmlData = string.Empty;
            string protocolLevel = string.Empty;
			string protocolCreatedBy = string.Empty;
			DateTime insertedOn = DateTime.MinValue;
			DateTime lastUpdatedOn = DateTime.MinValue;

			int ord = reader.GetOrdinal("ProtocolID");
			protocolID = reader.GetGuid(ord);

			// The same pattern repeats for each optional column. Any exception from GetOrdinal or
			// the typed getter is swallowed, and the IsDBNull check keeps NULL from replacing the
			// default.
			try
			{
				ord = reader.GetOrdinal("ProtocolName");
				if (!reader.IsDBNull(ord))
					protocolName = reader.GetString(ord);
			}
			catch{}

			try
			{
				ord = reader.GetOrdinal("ProtocolSOPInstanceUID");
				if (!reader.IsDBNull(ord))
					protocolSOPInstanceUID = reader.GetString(ord);
			}
			catch{}

			try
			{
				ord = reader.GetOrdinal("ProtocolDescription");
				if (!reader.IsDBNull(ord))
					protocolDescription = reader.GetString(ord);
			}
			catch{}

			try
			{
				ord = reader.GetOrdinal("ProtocolXmlData");
				if (!reader.IsDBNull(ord))
					protocolXmlData = reader.GetString(ord);
			}
			catch{}

            try
            {
                ord = reader.GetOrdinal("ProtocolLevel");
                if (!reader.IsDBNull(ord))
                {
                    protocolLevel = reader.GetString(ord);
                }
            }
            catch
            {
            }

			try
			{
				ord = reader.GetOrdinal("ProtocolCreatedBy");
				if (!reader.IsDBNull(ord))
					protocolCreatedBy = reader.GetString(ord);
			}
			catch{}

			// The timestamp columns use the Protocol prefix here, matching the output parameter
			// names of HP_InsertProtocol rather than those of HP_UpdateProtocol.
			try
			{
				ord = reader.GetOrdinal("ProtocolInsertedOn");
				if (!reader.IsDBNull(ord))
					insertedOn = reader.GetDateTime(ord);
			}
			catch{}

			try
			{
				ord = reader.GetOrdinal("ProtocolLastUpdatedOn");
				if (!reader.IsDBNull(ord))
					lastUpdatedOn = reader.GetDateTime(ord);
			}
			catch{}


			// All nine values go to Initialize in one call. Because of this, the order of the
			// arguments must match that method's parameter list, and every field is set even when
			// its column was missing.
			Model.HangingProtocols.Protocol protocol = new Model.HangingProtocols.Protocol();
            protocol.Initialize(protocolID, protocolSOPInstanceUID, protocolName, protocolDescription, protocolXmlData, protocolLevel,
				protocolCreatedBy, insertedOn, lastUpdatedOn);

			if (_log.IsDebugEnabled)
				_log.Debug("Protocol UID=" + protocolID.ToString() + " Initialized.");

			return protocol;
		}

        /// <summary>
        /// Returns the protocols that match the flattened criteria for the current user, optionally
        /// limited to protocols associated with that user. Unlike the lookups by ID or SOP UID,
        /// this method returns an empty collection, not null, when nothing matches.
        /// </summary>
        public static ProtocolCollection GetProtocolsByRules(SqlTransactionContext tranContext, CriterionCollection criteria)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			// criteria must not be null: it is enumerated here and read for CurrentUser and
			// AssociatedProtocolsOnly below, all before the try block.
			string rules = CriteriaToString(criteria);
			ProtocolCollection protocols = new ProtocolCollection();

			// Parameter Setup
			SqlParameter rulesParm = new SqlParameter("@rules", SqlDbType.NVarChar, 1024);
			rulesParm.Value = rules;

			SqlParameter userNameParm = new SqlParameter("@userName", SqlDbType.NVarChar, 50);
			userNameParm.Value = criteria.CurrentUser;

            SqlParameter associatedProtocolsOnly = new SqlParameter("@associatedProtocolsOnly", SqlDbType.Bit);
            associatedProtocolsOnly.Value = criteria.AssociatedProtocolsOnly;

			// Get protocols
			try
			{
				// Reads use the context's connection, not its transaction, and no transaction is
				// attached to the command.
				SqlConnection conn = (SqlConnection)tranContext.GetConnection();
                
				SqlDataReader reader = SqlHelper.ExecuteReader(conn, CommandType.StoredProcedure, "HP_GetProtocolsByRules", new SqlParameter[]{rulesParm, userNameParm, associatedProtocolsOnly});
				// HasRows only decides which debug message is written. Without it, the while loop
				// would still leave the collection empty when there are no rows.
				if (reader.HasRows)
				{
					if (_log.IsDebugEnabled)
						_log.Debug("A list of hanging protocols fetched from database, rules=" + rules);

					while (reader.Read())
					{
						Model.HangingProtocols.Protocol protocol = InitProtocol(reader);

						// Add to collection
						protocols.Add(protocol);
					}
				}
				else
				{
					if (_log.IsDebugEnabled)
						_log.Debug("No hanging protocol fetched from database, rules=" + rules);
				}

				reader.Close();
			}
			catch (Exception e)
			{
				if (_log.IsErrorEnabled)
					_log.Error(e.Message, e);
				// The exception is logged here and thrown again, so callers still see the failure.
				throw e;
			}

			return protocols;
		}

        /// <summary>
        /// Looks protocols up by a single ids string, passed as one nvarchar(1024) parameter; its
        /// format is whatever HP_GetProtocolsByIDs parses. Returns null rather than an empty
        /// collection when no rows come back, so callers must check for null.
        /// </summary>
        public static ProtocolCollection GetProtocolsByIDs(SqlTransactionContext tranContext, string ids)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            ProtocolCollection protocols = null;

            // Parameter Setup
            SqlParameter idParm = new SqlParameter("@protocolIDs", SqlDbType.NVarChar, 1024);
            idParm.Value = ids;

            // Get protocols
            try
            {
                SqlConnection conn = (SqlConnection)tranContext.GetConnection();

                SqlDataReader reader = SqlHelper.ExecuteReader(conn, CommandType.StoredProcedure, "HP_GetProtocolsByIDs", 
                    new SqlParameter[] { idParm });

                // This info line is written as soon as the reader opens, before any row is read
                // and whether or not any rows exist.
                if (_log.IsInfoEnabled)
                    _log.Info("Hanging protocols loaded from database, IDs=" + ids);

                if (reader.HasRows)
                {
                    // The collection is created only when rows exist, which is why the method
                    // returns null for an empty result.
                    protocols = new ProtocolCollection();

                    while (reader.Read())
                    {
                        Model.HangingProtocols.Protocol protocol = InitProtocol(reader);

                        // Add to collection
                        protocols.Add(protocol);
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }

            return protocols;
        }

        /// <summary>
        /// Same shape as GetProtocolsByIDs, keyed by a string of SOP instance UIDs, and also
        /// returns null when nothing matches.
        /// </summary>
        public static ProtocolCollection GetProtocolsBySOPInstanceUIDs(SqlTransactionContext tranContext, string sopUIDs)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            ProtocolCollection protocols = null;

            // Parameter Setup
            SqlParameter parm = new SqlParameter("@SOPUIDs", SqlDbType.NVarChar, 1024);
            parm.Value = sopUIDs;

            // Get protocols
            try
            {
                SqlConnection conn = (SqlConnection)tranContext.GetConnection();

                SqlDataReader reader = SqlHelper.ExecuteReader(conn, CommandType.StoredProcedure, "HP_GetProtocolsBySOPInstanceUIDs",
                    new SqlParameter[] { parm });

                if (_log.IsInfoEnabled)
                    _log.Info("Hanging protocols loaded from database, SOPInstanceUIDs=" + sopUIDs);

                if (reader.HasRows)
                {
                    protocols = new ProtocolCollection();

                    while (reader.Read())
                    {
                        Model.HangingProtocols.Protocol protocol = InitProtocol(reader);

                        // Add to collection
                        protocols.Add(protocol);
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }

            return protocols;
        }

        /// <summary>
        /// Returns the IDs of the protocols linked to a user as a list of boxed Guid values. The
        /// list is empty, never null, when the user has none.
        /// </summary>
        public static ArrayList GetProtocolIDsAssocToUserName(SqlTransactionContext tranContext, string userName)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            ArrayList result = new ArrayList();

            // Parameter Setup
            SqlParameter parm = new SqlParameter("@UserName", SqlDbType.NVarChar, 50);
            parm.Value = userName;

            // Get protocols
            try
            {
                SqlConnection conn = (SqlConnection)tranContext.GetConnection();

                SqlDataReader reader = SqlHelper.ExecuteReader(conn, CommandType.StoredProcedure, "HP_GetProtocolIDsAssocWithUserName",
                    new SqlParameter[] { parm });

                if (_log.IsInfoEnabled)
                    _log.Info("Hanging protocols IDs loaded from database, associated with user: " + userName);

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Reads by ordinal 0, so the procedure's first column must be a
                        // uniqueidentifier. Otherwise GetGuid throws and the error is logged and
                        // rethrown.
                        result.Add(reader.GetGuid(0));
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }

            return result;
        }
		#endregion

		#region Data Update
		/// <summary>
		/// Applies pending changes in collection order within the context's transaction. Added
		/// protocols are inserted, Modified ones updated and Deleted ones removed, and any other
		/// state falls through the switch untouched. ObjectState is not reset here. The first
		/// failure stops the loop, leaving later protocols unprocessed; committing or rolling back
		/// is left to whoever owns the context.
		/// </summary>
		public static void UpdateProtocols(SqlTransactionContext tranContext, ProtocolCollection protocols)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			foreach (Model.HangingProtocols.Protocol protocol in protocols)
			{
				switch (protocol.ObjectState)
				{
					case Model.BusinessObjectStateEnum.Added:
						AddProtocolRecord(tranContext, protocol);
						break;
					case Model.BusinessObjectStateEnum.Modified:
						UpdateProtocolRecord(tranContext, protocol);
						break;
                    case Model.BusinessObjectStateEnum.Deleted:
                        // A delete needs only the ID; none of the other protocol fields are sent.
                        DeleteProtocolRecord(tranContext, protocol.ID);
                        break;
				}
			}
		}

        /// <summary>
        /// Links a user to a protocol through HP_AssociateUserWithProtocol inside the context's
        /// transaction, so the link lasts only if that transaction is committed.
        /// </summary>
        public static void AssociateUserWithProtocol(SqlTransactionContext tranContext, string userName, Guid protocolID)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            //Setup Parameter
            SqlParameter userNameParm = new SqlParameter("@UserName", SqlDbType.NVarChar, 50);
            userNameParm.Value = userName;

            SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
            protocolIDParm.Value = protocolID;

            //Update Database
            try
            {
                SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_AssociateUserWithProtocol",
                    new SqlParameter[] { userNameParm, protocolIDParm });

                if (_log.IsInfoEnabled)
                    _log.Info(String.Format("User: {0} associated with hanging protocol: {1}", userName, protocolID));
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }
        }

        /// <summary>
        /// Reverses AssociateUserWithProtocol by calling HP_DissociateUserFromProtocol with the
        /// same two parameters, within the same transaction.
        /// </summary>
        public static void DisssociateUserWithProtocol(SqlTransactionContext tranContext, string userName, Guid protocolID)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            //Setup Parameter
            SqlParameter userNameParm = new SqlParameter("@UserName", SqlDbType.NVarChar, 50);
            userNameParm.Value = userName;

            SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
            protocolIDParm.Value = protocolID;

            //Update Database
            try
            {
                SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_DissociateUserFromProtocol",
                    new SqlParameter[] { userNameParm, protocolIDParm });

                if (_log.IsInfoEnabled)
                    _log.Info(String.Format("User: {0} dissociated from hanging protocol: {1}", userName, protocolID));
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }
        }

        /// <summary>
        /// Records the given protocol as the user's most recently used one through
        /// HP_UpdateMRUProtocolByUser, using the context's transaction like the other writes.
        /// </summary>
        public static void UpdateMRUProtocolByUser(SqlTransactionContext tranContext, string userName, Guid protocolID)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            //Setup Parameter
            SqlParameter userNameParm = new SqlParameter("@UserName", SqlDbType.NVarChar, 50);
            userNameParm.Value = userName;

            SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
            protocolIDParm.Value = protocolID;

            //Update Database
            try
            {
                SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_UpdateMRUProtocolByUser",
                    new SqlParameter[] { userNameParm, protocolIDParm });

                if (_log.IsInfoEnabled)
                    _log.Info(String.Format("Updated MRU protocol: {0} for user: {1}", protocolID, userName));
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);
                throw e;
            }
        }

        private static void AddProtocolRecord(SqlTransactionContext tranContext, Model.HangingProtocols.Protocol protocol)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			// Convert criteria to string
			string criteria = CriteriaToString(protocol.Criteria);

			// Setup parameters
			SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
			protocolIDParm.Value = protocol.ID;
			// InputOutput means the current ID is sent to the procedure and the parameter can also
			// receive a value back.
			protocolIDParm.Direction = ParameterDirection.InputOutput;

			SqlParameter sopInstanceUIDParm = new SqlParameter("@ProtocolSOPInstanceUID", SqlDbType.NVarChar, 64);
			sopInstanceUIDParm.Value = protocol.SOPInstanceUID;

			SqlParameter protocolNameParm = new SqlParameter("@ProtocolName", SqlDbType.NVarChar, 100);
			protocolNameParm.Value = protocol.Name;

			SqlParameter descParm = new SqlParameter("@ProtocolDescription", SqlDbType.NVarChar, 500);
			descParm.Value = protocol.Description;

			SqlParameter criteriaParm = new SqlParameter("@Criteria", SqlDbType.NVarChar, 2000);
			criteriaParm.Value = criteria;

			SqlParameter createdByParm = new SqlParameter("@CreatedBy", SqlDbType.NVarChar, 50);
			createdByParm.Value = protocol.CreatedBy;

			// NText has no size limit here, so the XML payload is not capped by the parameter the
			// way the nvarchar fields are.
			SqlParameter xmlDataParm = new SqlParameter("@ProtocolXmlData", SqlDbType.NText);
			xmlDataParm.Value = protocol.XmlData;

            SqlParameter levelParm = new SqlParameter("@ProtocolLevel", SqlDbType.NVarChar, 20);
            levelParm.Value = protocol.Level;

			// Both timestamps are output-only. The procedure sets them and they are read back
			// after the call.
			SqlParameter insertedOnParm = new SqlParameter("@ProtocolInsertedOn", SqlDbType.DateTime);
			insertedOnParm.Direction = ParameterDirection.Output;

			SqlParameter lastUpdatedOnParm = new SqlParameter("@ProtocolLastUpdatedOn", SqlDbType.DateTime);
			lastUpdatedOnParm.Direction = ParameterDirection.Output;


			//Update Database
			try
			{
				SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
				// Stored procedure parameters are matched by name, so the order in this array does
				// not need to follow the creation order above or the procedure's signature.
				SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_InsertProtocol", 
					new SqlParameter[] {protocolIDParm, sopInstanceUIDParm, protocolNameParm, descParm, levelParm, 
						criteriaParm, createdByParm, xmlDataParm, insertedOnParm, lastUpdatedOnParm});

				if (_log.IsInfoEnabled)
					_log.Info("Hanging protcol added to database, Protocol SOP UID="+protocol.SOPInstanceUID);

				// If the procedure leaves an output NULL, Value is DBNull and the cast throws
				// InvalidCastException. That exception reaches the catch below and is logged and
				// rethrown.
				protocol.InsertedOn = (DateTime)insertedOnParm.Value;
				protocol.LastUpdatedOn = (DateTime)lastUpdatedOnParm.Value;
			}
			catch (Exception e)
			{
				if (_log.IsErrorEnabled)
					_log.Error(e.Message, e);

				throw e;
			}
		}

        private static void UpdateProtocolRecord(SqlTransactionContext tranContext, Model.HangingProtocols.Protocol protocol)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			// Convert criteria to string
			string criteria = CriteriaToString(protocol.Criteria);

			// Setup parameters
			SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
			protocolIDParm.Value = protocol.ID;

			SqlParameter sopInstanceUIDParm = new SqlParameter("@SOPInstanceUID", SqlDbType.NVarChar, 64);
			sopInstanceUIDParm.Value = protocol.SOPInstanceUID;

			SqlParameter protocolNameParm = new SqlParameter("@Name", SqlDbType.NVarChar, 100);
			protocolNameParm.Value = protocol.Name;

			SqlParameter descParm = new SqlParameter("@Description", SqlDbType.NVarChar, 500);
			descParm.Value = protocol.Description;

            SqlParameter levelParm = new SqlParameter("@Level", SqlDbType.NVarChar, 20);
            levelParm.Value = protocol.Level;

			SqlParameter createdByParm = new SqlParameter("@CreatedBy", SqlDbType.NVarChar, 50);
			createdByParm.Value = protocol.CreatedBy;

			SqlParameter xmlDataParm = new SqlParameter("@XmlData", SqlDbType.NText);
			xmlDataParm.Value = protocol.XmlData;

			SqlParameter criteriaParm = new SqlParameter("@Criteria", SqlDbType.NVarChar, 2000);
			criteriaParm.Value = criteria;

			SqlParameter lastUpdatedOnParm = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			// Only the last-updated time comes back from the server; the protocol keeps the
			// insertion time it already has.
			lastUpdatedOnParm.Direction = ParameterDirection.Output;


			//Update Database
			try
			{
				SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
				SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_UpdateProtocol", 
					new SqlParameter[] {protocolIDParm, sopInstanceUIDParm,  protocolNameParm, descParm, levelParm, 
										createdByParm, xmlDataParm, criteriaParm, lastUpdatedOnParm});

				if (_log.IsInfoEnabled)
					_log.Info("Hanging protocol updated in database, Protocol SOP UID="+protocol.SOPInstanceUID);

				// The protocol's timestamp is refreshed from the server value, so it reflects the
				// database clock rather than the client's.
				protocol.LastUpdatedOn = (DateTime)lastUpdatedOnParm.Value;
			}
			catch (Exception e)
			{
				if (_log.IsErrorEnabled)
					_log.Error(e.Message, e);

				throw e;
			}
		}

        /// <summary>
        /// Removes a protocol row by ID only, within the context's transaction. UpdateProtocols
        /// calls it for protocols in the Deleted state.
        /// </summary>
        protected static void DeleteProtocolRecord(SqlTransactionContext tranContext, Guid id)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

            SqlParameter uidParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
			uidParm.Value = id;

			//Update Database
			try
			{
				SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
				SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "HP_DeleteProtocol", 
                    new SqlParameter[] { uidParm });

				if (_log.IsInfoEnabled)
					_log.Info("Hanging protocol deleted from database, ProtocolID="+id);
			}
			catch (Exception e)
			{
				if (_log.IsErrorEnabled)
					_log.Error(e.Message, e);

				throw e;
			}
		}

        /// <summary>
        /// Replaces a protocol's criteria with an already formatted string instead of a
        /// CriterionCollection. The caller must therefore supply the same separator format that
        /// CriteriaToString produces. This method calls the procedure UpdateProtocolCriteria, which
        /// has no HP_ prefix.
        /// </summary>
        public static void UpdateProtocolCriteria(SqlTransactionContext tranContext, Guid protocolID, string criteria)
        {
            if (_log.IsDebugEnabled)
                _log.Debug(MethodBase.GetCurrentMethod().Name);

            // Setup parameters
            SqlParameter protocolIDParm = new SqlParameter("@ProtocolID", SqlDbType.UniqueIdentifier);
            protocolIDParm.Value = protocolID;

            SqlParameter criteriaParm = new SqlParameter("@Criteria", SqlDbType.NVarChar, 2000);
            criteriaParm.Value = criteria;

            //Update Database
            try
            {
                SqlTransaction tran = (SqlTransaction)tranContext.GetTransaction();
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, "UpdateProtocolCriteria",
                    new SqlParameter[] { protocolIDParm, criteriaParm });

                if (_log.IsInfoEnabled)
                    _log.Info("Hanging protocol criteria updated in database, ProtocolID=" + protocolID + ", Criteria=" + criteria);
            }
            catch (Exception e)
            {
                if (_log.IsErrorEnabled)
                    _log.Error(e.Message, e);

                throw e;
            }
        }
		#endregion

		#region Helper
        /// <summary>
        /// Flattens criteria into LValue!operator!RValue entries joined by "##", with values
        /// appended as they are. For example, Modality Equal CT followed by BodyPart Contains HEAD
        /// becomes "Modality!=!CT##BodyPart!CONTAINS!HEAD". An empty collection gives an empty
        /// string.
        /// </summary>
        private static string CriteriaToString(CriterionCollection criteria)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			StringBuilder sb = new StringBuilder();

            foreach (Criterion criterion in criteria)
			{
				// Each entry is followed by "##", so after the loop the string always ends with
				// one extra separator whenever at least one criterion was written.
				sb.Append(criterion.LValue).Append("!")
					.Append(TranslateOperatorToString(criterion.Operator)).Append("!")
					.Append(criterion.RValue).Append("##");
			}

			// Trims the trailing "##". The length check keeps an empty builder from being given a
			// negative length.
			if (sb.Length > 0)
				sb.Length -= 2;

			return sb.ToString();
		}

        /// <summary>
        /// Maps each operator to the token used in the criteria string: comparison symbols for the
        /// six relational operators and the word CONTAINS for Contains.
        /// </summary>
        private static string TranslateOperatorToString(HPCriterionOperatorEnum op)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodBase.GetCurrentMethod().Name);

			string str;
			switch (op)
			{
                case HPCriterionOperatorEnum.Equal:
					str = "=";
					break;
                case HPCriterionOperatorEnum.NotEqual:
					str = "<>";
					break;
                case HPCriterionOperatorEnum.Less:
					str = "<";
					break;
                case HPCriterionOperatorEnum.Greater:
					str = ">";
					break;
                case HPCriterionOperatorEnum.LessOrEqual:
					str = "<=";
					break;
                case HPCriterionOperatorEnum.GreaterOrEqual:
					str = ">=";
					break;
                case HPCriterionOperatorEnum.Contains:
					str = "CONTAINS";
					break;
				// Any operator value not listed here is written as "=", so an unhandled operator
				// silently becomes an equality test rather than raising an error.
				default:
					str = "=";
					break;
			}

			return str;
		}
		#endregion
	}
}
