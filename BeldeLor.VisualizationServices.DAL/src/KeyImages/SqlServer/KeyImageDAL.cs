using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;

using BeldeLor.VisualizationServices.DAL.SqlServer;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.KeyImages;

using Microsoft.ApplicationBlocks.Data;

namespace BeldeLor.VisualizationServices.DAL.KeyImages.SqlServer
{
	/// <summary>
	/// Data access for key image patients, studies, series and images.
	/// </summary>
	public class KeyImageDAL
	{
		// Define a local logger.
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("KeyImages.DAL");

		#region Patient data loading and saving functions

		// Update a PatientCollection.
		public static void UpdatePatients(SqlTransactionContext tranContext, PatientCollection patients)
		{
			// The debug check avoids the reflection cost of GetCurrentMethod when debug logging is
			// off.
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			foreach (Patient patient in patients)
				UpdatePatientInstance(tranContext, patient);
		}

		// Update a Patient.
		public static void UpdatePatientInstance(SqlTransactionContext tranContext, Patient patient)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Only new patients are written here; deleted and changed patients fall through with
			// no database call.
			switch (patient.ObjectState)
			{
				case BusinessObjectStateEnum.Added:
					AddPatientRecord(tranContext, patient);
					break;

				case BusinessObjectStateEnum.Deleted:
					break;

				case BusinessObjectStateEnum.Modified:
					break;
			} // switch
		}

		// Add a Patient record.
		private static void AddPatientRecord(SqlTransactionContext tranContext, Patient patient)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@PatientPatientID", SqlDbType.NVarChar, 64);
			parm.Value= patient.PatientID;

			SqlParameter parm1 = new SqlParameter("@PatientID", SqlDbType.UniqueIdentifier);
			parm1.Direction = ParameterDirection.Output;

			SqlParameter parm2 = new SqlParameter("@InsertedOn", SqlDbType.DateTime);
			parm2.Direction = ParameterDirection.Output;

			SqlParameter parm3 = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm3.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				// The three output parameters are filled by the procedure and read only after it
				// returns.
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure,
					"KI_InsertPatient",  new SqlParameter[] { parm, parm1, parm2, parm3 });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			patient.ID= (Guid) parm1.Value;
		}

		// Update a Patient record.
		private static void UpdatePatientRecord(SqlTransactionContext tranContext, Patient patient)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			HybridDictionary coll = new HybridDictionary();

			// The parameter names added to this dictionary must match the keys used to read them
			// back below.
			SqlParameter parm = new SqlParameter("@PatientPatientID", SqlDbType.NVarChar, 64);
			parm.Value = patient.PatientID;
			coll.Add("@PatientPatientID", parm);

			parm = new SqlParameter("@PatientID", SqlDbType.UniqueIdentifier);
			parm.Value= patient.ID;
			coll.Add("@PatientID", parm);

			parm = new SqlParameter("@LastModifiedOn", SqlDbType.DateTime);
			parm.Direction = ParameterDirection.Output;
			coll.Add("@LastModifiedOn", parm);

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure,
					"KI_UpdatePatient",
					(SqlParameter) coll["@PatientPatientID"],
					(SqlParameter) coll["@PatientID"],
					(SqlParameter) coll["@LastModifiedOn"]);
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}
		}

		// Delete a Patient record.
		private static void DeletePatientRecord(SqlTransactionContext tranContext, Patient patient)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			HybridDictionary coll = new HybridDictionary();

			SqlParameter parm = new SqlParameter("@PatientID", SqlDbType.UniqueIdentifier);
			parm.Value= patient.ID;
			coll.Add("@PatientID", parm);

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure,
					"KI_DeletePatient",
					(SqlParameter) coll["@PatientID"]);
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}
		}

		#endregion Patient data loading and saving functions

		#region Study data loading and saving functions

		// Retrieve the Key Image Study identified by the OwnerStudyUID property.
		public static Study GetStudyByOwnerStudyUID(SqlTransactionContext tranContext, string studyUID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define the object to return.
			Study study= null;

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@OwnerStudyUID", SqlDbType.NVarChar, 64);
			parm.Value = studyUID;

			// Close any transactional operations.
			tranContext.CloseConnection();

			// Execute the stored procedure.
			SqlDataReader reader = null;
			try
			{
				reader = SqlHelper.ExecuteReader((SqlConnection) tranContext.GetConnection(), CommandType.StoredProcedure,
					"KI_GetStudyByOwnerStudyUID", new SqlParameter[] { parm });
				// When the procedure returns no rows this method returns null, not an empty Study;
				// callers must check for null.
				if (reader.HasRows)
				{
					study = new Study();
					// Only the first row is read, so if several rows share one owner study UID,
					// the rest are ignored.
					if (reader.Read())
					{
						// Set the study data fields.
						Guid studyID= reader.GetGuid(0);
						// Ordinal 2 is never read; these ordinals must match the column order of
						// the procedure's result set.
						string ownerStudyUID= reader.GetString(1);
						DateTime createdOn= reader.GetDateTime(3);
						DateTime lastUpdatedOn= reader.GetDateTime(4);

						// Set the data fields.
						study.Initialize(studyID, ownerStudyUID, createdOn, lastUpdatedOn);
					}
				}
				reader.Close();
			}
			catch (Exception ex)
			{
				if (reader != null)
					reader.Close();
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Return the result.
			return study;
		}

		// Update a StudyCollection.
		public static void UpdateStudies(SqlTransactionContext tranContext, StudyCollection studies, Guid patientID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			foreach (Study study in studies)
				UpdateStudyInstance(tranContext, study, patientID);
		}

		// Update a Study.
		public static void UpdateStudyInstance(SqlTransactionContext tranContext, Study study, Guid patientID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			switch (study.ObjectState)
			{
				case BusinessObjectStateEnum.Added:
					AddStudyRecord(tranContext, study, patientID);
					break;

				case BusinessObjectStateEnum.Deleted:
					string studyUID= study.OwnerStudyUID;
					// The stored ID is looked up by owner study UID before deleting, so the delete
					// does not depend on the in-memory object's ID.
					Study s= GetStudyByOwnerStudyUID(tranContext, studyUID);
					// A study that is not stored has nothing to delete.
					if (s != null)
						DeleteStudyRecord(tranContext, s.ID);
					break;

				case BusinessObjectStateEnum.Modified:
					break;

				// Any state other than the three listed is treated as a new study and inserted.
				default:
					AddStudyRecord(tranContext, study, patientID);
					break;
			} // switch
		}

		// Add the specified Study into the database.
		private static void AddStudyRecord(SqlTransactionContext tranContext, Study study, Guid patientID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@StudyOwnerStudyUID", SqlDbType.NVarChar, 64);
			parm.Value = study.OwnerStudyUID;

			SqlParameter parm1 = new SqlParameter("@FK_PatientID", SqlDbType.UniqueIdentifier);
			parm1.Value = patientID;

			SqlParameter parm2 = new SqlParameter("@StudyID", SqlDbType.UniqueIdentifier);
			parm2.Direction = ParameterDirection.Output;

			SqlParameter parm3 = new SqlParameter("@InsertedOn", SqlDbType.DateTime);
			parm3.Direction = ParameterDirection.Output;

			SqlParameter parm4 = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm4.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_InsertStudy",
					new SqlParameter[] { parm, parm1, parm2, parm3, parm4 });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			study.ID= (Guid) parm2.Value;
			study.CreatedOn= (DateTime) parm3.Value;
			study.LastModifiedOn= (DateTime) parm4.Value;
		}

		// Update the specified Study record in the database.
		private static void UpdateStudyRecord(SqlTransactionContext tranContext, Study study)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@StudyOwnerStudyUID", SqlDbType.NVarChar, 64);
			parm.Value = study.OwnerStudyUID;

			SqlParameter parm1 = new SqlParameter("@StudyID", SqlDbType.UniqueIdentifier);
			parm1.Value = study.ID;

			SqlParameter parm2 = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm2.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_UpdateStudy",
					new SqlParameter[] { parm, parm1, parm2});
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			study.LastModifiedOn= (DateTime) parm2.Value;
		}

		// Remove the specified Study record from the database.
		private static void DeleteStudyRecord(SqlTransactionContext tranContext, Guid studyID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@StudyID", SqlDbType.UniqueIdentifier);
			parm.Value = studyID;

			// A transaction named "KeyImages" is started on the context before the delete runs.
			tranContext.BeginTransaction("KeyImages");

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_DeleteStudy",
					new SqlParameter[] { parm });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}
		}

		#endregion Study data loading and saving functions

		#region Series data loading and saving functions

		// Retrieve the KI series collection identified by the study ID.
		public static SeriesCollection GetSeriesByStudyID(SqlTransactionContext tranContext, Guid studyID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define the object to return.
			SeriesCollection series= null;

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@StudyID", SqlDbType.UniqueIdentifier);
			parm.Value= studyID;

			// Execute the stored procedure.
			SqlDataReader reader= null;
			try
			{
				reader= SqlHelper.ExecuteReader((SqlConnection) tranContext.GetConnection(),CommandType.StoredProcedure, "KI_GetSeriesByStudyID", new SqlParameter[] { parm });
				// No rows gives a null collection, not an empty one.
				if (reader.HasRows)
				{
					series= new SeriesCollection();
					while (reader.Read())
					{
						// Set the series data fields.
						Guid seriesID= reader.GetGuid(0);
						// Ordinal 1 is skipped; these positions must match the result set of
						// KI_GetSeriesByStudyID.
						string seriesName= reader.GetString(2);
						string seriesUserID= reader.GetString(3);
						DateTime createdOn= reader.GetDateTime(4);
						DateTime lastUpdatedOn= reader.GetDateTime(5);

						// Set the data fields; add to collection.
						Series s= new Series();
						// Each series is added to the collection before it is initialized, so the
						// collection holds the same instance that gets filled.
						series.Add(s);
						s.Initialize(seriesID, seriesName, seriesUserID, createdOn, lastUpdatedOn);
					}
				}
				reader.Close();
			}
			catch (Exception ex)
			{
				if (reader != null)
					reader.Close();
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Return the result.
			return series;
		}

		// Retrieve the KI series collection identified by the study ID.
		public static SeriesCollection GetSeriesByStudyID(SqlTransactionContext tranContext, Guid studyID, string seriesUserID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define the object to return.
			SeriesCollection series= null;

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@StudyID", SqlDbType.UniqueIdentifier);
			// An empty study ID (no study given) is sent as a null value.
			if (studyID == Guid.Empty)
				parm.Value = null;
			else
				parm.Value = studyID;

			SqlParameter parm1= new SqlParameter("@UserID", SqlDbType.NVarChar);
			// An empty user ID is sent as a null value instead of an empty string.
			if (seriesUserID == "")
				parm1.Value = null;
			else
				parm1.Value=seriesUserID;

			// Execute the stored procedure.
			SqlDataReader reader= null;
			try
			{
				// This overload calls a different procedure from the one above and also filters by
				// user.
				reader= SqlHelper.ExecuteReader((SqlConnection) tranContext.GetConnection(),CommandType.StoredProcedure, "KI_GetKISeriesByStudyID", new SqlParameter[] { parm, parm1 });
				if (reader.HasRows)
				{
					series= new SeriesCollection();
					while (reader.Read())
					{
						// Set the series data fields.
						Guid seriesID= reader.GetGuid(0);
						string seriesName= reader.GetString(2);
						string sUserID= reader.GetString(3);
						DateTime createdOn= reader.GetDateTime(4);
						DateTime lastUpdatedOn= reader.GetDateTime(5);

						// Set the data fields; add to collection.
						Series s= new Series();
						series.Add(s);
						s.Initialize(seriesID, seriesName, sUserID, createdOn, lastUpdatedOn);
					}
				}
				reader.Close();
			}
			catch (Exception ex)
			{
				if (reader != null)
					reader.Close();
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Return the result.
			return series;
		}

		// Update a SeriesCollection.
		public static void UpdateSeries(SqlTransactionContext tranContext, SeriesCollection series, Guid studyID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			foreach (Series s in series)
				UpdateSeriesInstance(tranContext, s, studyID);
		}

		// Update a Series.
		public static void UpdateSeriesInstance(SqlTransactionContext tranContext, Series series, Guid studyID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// A series in any other state is skipped.
			switch (series.ObjectState)
			{
				case BusinessObjectStateEnum.Added:
					AddSeriesRecord(tranContext, series, studyID);
					break;

				case BusinessObjectStateEnum.Modified:
					UpdateSeriesRecord(tranContext, series);
					break;

				case BusinessObjectStateEnum.Deleted:
					DeleteSeriesRecord(tranContext, series.ID);
					break;
			} // switch
		}

		// Add a Series record into the database.
		private static void AddSeriesRecord(SqlTransactionContext tranContext, Series series, Guid studyID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@SeriesID", SqlDbType.UniqueIdentifier);
			parm.Direction = ParameterDirection.Output;

			SqlParameter parm1= new SqlParameter("@FK_StudyID", SqlDbType.UniqueIdentifier);
			parm1.Value = studyID;

			SqlParameter parm2 = new SqlParameter("@SeriesName", SqlDbType.NVarChar, 200);
			parm2.Value = series.Name;

			// The size limits the user ID to 32 characters and the name to 200, matching the
			// update below.
			SqlParameter parm5 = new SqlParameter("@SeriesUserID", SqlDbType.NVarChar, 32);
			parm5.Value = series.UserID;

			SqlParameter parm8 = new SqlParameter("@InsertedOn", SqlDbType.DateTime);
			parm8.Direction = ParameterDirection.Output;

			SqlParameter parm9 = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm9.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_InsertSeries",
					new SqlParameter[] { parm, parm1, parm2, parm5, parm8, parm9 });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			series.ID= (Guid) parm.Value;
			series.CreatedOn= (DateTime) parm8.Value;
			series.LastModifiedOn= (DateTime) parm9.Value;
		}

		// Update a Series record in the database.
		private static void UpdateSeriesRecord(SqlTransactionContext tranContext, Series series)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@SeriesID", SqlDbType.UniqueIdentifier);
			parm.Value = series.ID;

			SqlParameter parm1= new SqlParameter("@SeriesName", SqlDbType.NVarChar, 200);
			parm1.Value = series.Name;

			SqlParameter parm4= new SqlParameter("@SeriesUserID", SqlDbType.NVarChar, 32);
			parm4.Value = series.UserID;

			SqlParameter parm7= new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm7.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_UpdateSeries",
					new SqlParameter[] { parm, parm1, parm4, parm7 });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			series.LastModifiedOn= (DateTime) parm7.Value;
		}

		// Remove a Series record from the database.
		private static void DeleteSeriesRecord(SqlTransactionContext tranContext, Guid seriesID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm = new SqlParameter("@SeriesID", SqlDbType.UniqueIdentifier);
			parm.Value = seriesID;

			// Execute the stored procedure.
			try
			{
				// Only the series ID is passed; the procedure decides what happens to the series'
				// images.
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_DeleteSeries",
					new SqlParameter[] { parm });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}
		}

		#endregion Series data loading and saving functions

		#region Image data loading and saving functions

		// Retrieve the KI image collection identified by the series ID.
		public static ImageCollection GetImagesBySeriesID(SqlTransactionContext tranContext, Guid seriesID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define the object to return.
			ImageCollection images= null;

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@SeriesID", SqlDbType.UniqueIdentifier);
			parm.Value= seriesID;

			// Execute the stored procedure.
			SqlDataReader reader= null;
			try
			{
				reader= SqlHelper.ExecuteReader((SqlConnection) tranContext.GetConnection(), CommandType.StoredProcedure,
					"KI_GetImagesBySeriesID", new SqlParameter[] { parm });
				if (reader.HasRows)
				{
					images= new ImageCollection();
					while (reader.Read())
					{
						// Set the image data fields.
						Guid imageID= reader.GetGuid(0);
						string refStudyUID= reader.GetString(2);
						string refSeriesUID= reader.GetString(3);
						string refSOPUID= reader.GetString(4);
						string refClassUID= reader.GetString(5);
						// Ordinal 1 is skipped and 7 holds the presentation state; the order must
						// match the procedure's result set.
						int sequence= reader.GetInt32(6);
						DateTime createdOn= reader.GetDateTime(8);
						DateTime lastUpdatedOn= reader.GetDateTime(9);

						XmlDocument pstate= null;
						// The presentation state column may be NULL; then the image gets a null
						// XmlDocument.
						if (!reader.IsDBNull(7))
						{
							pstate = new XmlDocument();
							// LoadXml throws XmlException if the stored text is not well-formed
							// XML, and the catch below logs and rethrows it.
							pstate.LoadXml(reader.GetString(7));
						}

						Image image = new Image();
						images.Add(image);
						image.Initialize(imageID, refStudyUID, refSeriesUID, refSOPUID, refClassUID, pstate, sequence, createdOn, lastUpdatedOn);
					}
				}
				reader.Close();
			}
			catch (Exception ex)
			{
				if (reader != null)
					reader.Close();
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Return the result.
			return images;
		}

		/// <summary>
		/// This overload also filters by date range; an empty string for either bound is sent as a
		/// null value.
		/// </summary>
		public static ImageCollection GetImagesBySeriesID(SqlTransactionContext tranContext, Guid seriesID, string fromDate, string toDate)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define the object to return.
			ImageCollection images= null;

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@SeriesID", SqlDbType.UniqueIdentifier);
			parm.Value= seriesID;

			SqlParameter parm1= new SqlParameter("@FromDate", SqlDbType.DateTime);
			// The date strings are converted by SqlClient when the command runs, so text it cannot
			// parse as a DateTime fails the call.
			if(fromDate == "")
				parm1.Value = null;
			else
				parm1.Value = fromDate;

			SqlParameter parm2= new SqlParameter("@ToDate", SqlDbType.DateTime);
			if(toDate == "")
				parm2.Value = null;
			else
				parm2.Value = toDate;

			// Execute the stored procedure.
			SqlDataReader reader= null;
			try
			{
				reader= SqlHelper.ExecuteReader((SqlConnection) tranContext.GetConnection(), CommandType.StoredProcedure,
					"KI_GetKIImagesBySeriesID", new SqlParameter[] { parm, parm1, parm2 });
				if (reader.HasRows)
				{
					images= new ImageCollection();
					while (reader.Read())
					{
						// Set the image data fields.
						Guid imageID= reader.GetGuid(0);
						string refStudyUID= reader.GetString(2);
						string refSeriesUID= reader.GetString(3);
						string refSOPUID= reader.GetString(4);
						string refClassUID= reader.GetString(5);
						int sequence= reader.GetInt32(6);
						DateTime createdOn= reader.GetDateTime(8);
						DateTime lastUpdatedOn= reader.GetDateTime(9);

						XmlDocument pstate= null;
						if (!reader.IsDBNull(7))
						{
							pstate = new XmlDocument();
							pstate.LoadXml(reader.GetString(7));
						}

						Image image = new Image();
						images.Add(image);
						image.Initialize(imageID, refStudyUID, refSeriesUID, refSOPUID, refClassUID, pstate, sequence, createdOn, lastUpdatedOn);
					}
				}
				else
				{
					reader.Close();
					return null;
				}

				reader.Close();
			}
			catch (Exception ex)
			{
				if (reader != null)
					reader.Close();
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Return the result.
			return images;
		}

		// Update an ImageCollection.
		public static void UpdateImages(SqlTransactionContext tranContext, ImageCollection images, Guid seriesID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// The collection is enumerated while records are written, so it must not be modified
			// during this loop.
			foreach (Image image in images)
				UpdateImageInstance(tranContext, image, seriesID);
		}

		/// <summary>
		/// Writes one image according to its state; an image in any other state is skipped.
		/// </summary>
		public static void UpdateImageInstance (SqlTransactionContext tranContext, Image image, Guid seriesID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			switch (image.ObjectState)
			{
				case BusinessObjectStateEnum.Added:
					AddImageRecord(tranContext, image, seriesID);
					break;

				case BusinessObjectStateEnum.Modified:
					UpdateImageRecord(tranContext, image);
					break;

				case BusinessObjectStateEnum.Deleted:
					DeleteImageRecord(tranContext, image.ID);
					break;
			} // switch
		}

		// Add a Image record into the database.
		private static void AddImageRecord (SqlTransactionContext tranContext, Image image, Guid seriesID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@ImageID", SqlDbType.UniqueIdentifier);
			parm.Direction = ParameterDirection.Output;

			SqlParameter parm1= new SqlParameter("@FK_SeriesID", SqlDbType.UniqueIdentifier);
			parm1.Value= seriesID;

			SqlParameter parm2= new SqlParameter("@ImageRefStudyUID", SqlDbType.NVarChar, 64);
			parm2.Value= image.ReferencedStudyUID;

			SqlParameter parm3= new SqlParameter("@ImageRefSeriesUID", SqlDbType.NVarChar, 64);
			parm3.Value= image.ReferencedSeriesUID;

			SqlParameter parm4= new SqlParameter("@ImageRefSOPUID", SqlDbType.NVarChar, 64);
			parm4.Value= image.ReferencedSOPUID;

			SqlParameter parm5= new SqlParameter("@ImageRefClassUID", SqlDbType.NVarChar, 64);
			// A missing class UID is stored as an empty string on insert, so the column never
			// receives NULL from this path.
			if(image.ReferencedClassUID != null)
				parm5.Value= image.ReferencedClassUID;
			else
				parm5.Value= "";

			SqlParameter parm6= new SqlParameter("@ImageSequence", SqlDbType.Int);
			// The sequence index is stored as is and read back as an Int32 from ordinal 6.
			parm6.Value= image.SequenceIndex;

			SqlParameter parm7= new SqlParameter("@ImagePresentationState", SqlDbType.NText);
			// Without a presentation state, DBNull is sent so the column stores SQL NULL;
			// otherwise the XML is stored as its OuterXml text.
			if (image.PresentationState != null)
				parm7.Value= image.PresentationState.OuterXml;
			else
				parm7.Value= System.DBNull.Value;

			SqlParameter parm8 = new SqlParameter("@InsertedOn", SqlDbType.DateTime);
			parm8.Direction = ParameterDirection.Output;

			SqlParameter parm9 = new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm9.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_InsertImage",
					new SqlParameter[] { parm, parm1, parm2, parm3, parm4, parm5, parm6, parm7, parm8, parm9});
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			image.ID= (Guid) parm.Value;
			image.CreatedOn= (DateTime) parm8.Value;
			image.LastModifiedOn= (DateTime) parm9.Value;
		}

		// Update an Image record in the database.
		private static void UpdateImageRecord (SqlTransactionContext tranContext, Image image)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@ImageID", SqlDbType.UniqueIdentifier);
			parm.Value= image.ID;

			SqlParameter parm2= new SqlParameter("@ImageRefStudyUID", SqlDbType.NVarChar, 64);
			parm2.Value= image.ReferencedStudyUID;

			SqlParameter parm3= new SqlParameter("@ImageRefSeriesUID", SqlDbType.NVarChar, 64);
			parm3.Value= image.ReferencedSeriesUID;

			SqlParameter parm4= new SqlParameter("@ImageRefSOPUID", SqlDbType.NVarChar, 64);
			parm4.Value= image.ReferencedSOPUID;

			SqlParameter parm5= new SqlParameter("@ImageRefClassUID", SqlDbType.NVarChar, 64);
			// Unlike the insert, the class UID is passed through unchanged here, including null.
			parm5.Value= image.ReferencedClassUID;

			SqlParameter parm6= new SqlParameter("@ImageSequence", SqlDbType.Int);
			parm6.Value= image.SequenceIndex;

			SqlParameter parm7= new SqlParameter("@ImagePresentationState", SqlDbType.NText);
			// The presentation state is written as its OuterXml text, or as SQL NULL when absent.
			if (image.PresentationState != null)
				parm7.Value= image.PresentationState.OuterXml;
			else
				parm7.Value= System.DBNull.Value;

			SqlParameter parm8= new SqlParameter("@LastUpdatedOn", SqlDbType.DateTime);
			parm8.Direction = ParameterDirection.Output;

			// Execute the stored procedure.
			try
			{
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_UpdateImage",
					new SqlParameter[] { parm, parm2, parm3, parm4, parm5, parm6, parm7, parm8});
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}

			// Set the collection of output parameters.
			image.LastModifiedOn= (DateTime) parm8.Value;
		}

		// Remove a Image record from the database.
		private static void DeleteImageRecord(SqlTransactionContext tranContext, Guid imageID)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);

			// Define a collection of parameters.
			SqlParameter parm= new SqlParameter("@ImageID", SqlDbType.UniqueIdentifier);
			parm.Value= imageID;

			// Execute the stored procedure.
			try
			{
				// Only the image ID identifies the row to delete.
				SqlHelper.ExecuteNonQuery((SqlTransaction) tranContext.GetTransaction(), CommandType.StoredProcedure, "KI_DeleteImage",
					new SqlParameter[] { parm });
			}
			catch (Exception ex)
			{
				// Log the error and pass it up the stack.
				if (_log.IsErrorEnabled)
					_log.Error(ex.Message, ex);
				throw ex;
			}
		}

		#endregion Image data loading and saving functions
	}
}
