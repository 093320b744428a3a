using System;
using System.Reflection;

using BeldeLor.VisualizationServices.DAL.KeyImages.SqlServer;
using BeldeLor.VisualizationServices.DAL.SqlServer;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.KeyImages;
using log4net;

namespace BeldeLor.VisualizationServices.BLL.KeyImages
{
	public class KeyImagesBLL
	{
		private static readonly ILog _log = LogManager.GetLogger("KeyImages.BLL");

		public KeyImagesBLL()
		{

		}


		public static BeldeLor.VisualizationServices.Model.KeyImages.Root GetKeyImagesByStudyUID(string studyUID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Instantiates the SqlTransactionContext
			SqlTransactionContext tranContext = new SqlTransactionContext(_log.Logger.Name);


			//Opens the connection
			tranContext.OpenConnection();
			try
			{
						
				BeldeLor.VisualizationServices.Model.KeyImages.Root rootObject = new BeldeLor.VisualizationServices.Model.KeyImages.Root();
			
			

				//Creates a new patient, which will contain this study.
				rootObject.Patients = new PatientCollection();
				BeldeLor.VisualizationServices.Model.KeyImages.Patient patient = new BeldeLor.VisualizationServices.Model.KeyImages.Patient();
				rootObject.Patients.Add(patient);
				patient.ObjectState = BeldeLor.VisualizationServices.Model.BusinessObjectStateEnum.Unchanged;

				//Sets up the Studies collection to hold the requested study
				patient.Studies = new StudyCollection();

				//Gets the study from the database corresponding to the given study UID
				Study study = KeyImageDAL.GetStudyByOwnerStudyUID(tranContext, studyUID);

				//If the study doesn't exist in the database, closes the connection and returns a null root to the caller.
				if(study == null)
				{
					tranContext.CloseConnection();
					return null;
				}

				//Adds the study to the studies collection of the patient
				patient.Studies.Add(study);
				study.ObjectState = BeldeLor.VisualizationServices.Model.BusinessObjectStateEnum.Unchanged;
		
				//Gets all of the series the study contains
				study.Series = GetSeriesByStudyID(tranContext, study.ID);

				//Closes the database and returns the root object to the caller
				tranContext.CloseConnection();
				return rootObject;
			}
			finally
			{
				tranContext.CloseConnection();
			}
		}


		private static BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection GetSeriesByStudyID(SqlTransactionContext tranContext, Guid studyID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Gets the series collection from the database
			BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection series;
			series = KeyImageDAL.GetSeriesByStudyID(tranContext, studyID);

			if(series != null)
			{
				foreach(BeldeLor.VisualizationServices.Model.KeyImages.Series ser in series)
				{
					//Gets the images of the series from the database
					ser.Images = GetImagesBySeriesID(tranContext, ser.ID);
				}
			}

			//Returns the series in collection back to the caller
			return series;
		}

		private static ImageCollection GetImagesBySeriesID(SqlTransactionContext tranContext, Guid seriesID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Gets all of the images from the SQL Server database that belong to the series ID is given
			ImageCollection images;			
				
			images = KeyImageDAL.GetImagesBySeriesID(tranContext, seriesID);

			//Returns the image collection back to the caller
			return images;
		}

		public static BeldeLor.VisualizationServices.Model.KeyImages.Root GetKeyImagesByStudyUID(string studyUID, string seriesUserID, string fromDate, string toDate)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Instantiates the SqlTransactionContext
			SqlTransactionContext tranContext = new SqlTransactionContext(_log.Logger.Name);


			//Opens the connection
			tranContext.OpenConnection();
			try
			{
						
				BeldeLor.VisualizationServices.Model.KeyImages.Root rootObject = new BeldeLor.VisualizationServices.Model.KeyImages.Root();
			
			

				//Creates a new patient, which will contain this study.
				rootObject.Patients = new PatientCollection();
				BeldeLor.VisualizationServices.Model.KeyImages.Patient patient = new BeldeLor.VisualizationServices.Model.KeyImages.Patient();
			
			
				rootObject.Patients.Add(patient);
				patient.ObjectState = BeldeLor.VisualizationServices.Model.BusinessObjectStateEnum.Unchanged;

				//Sets up the Studies collection to hold the requested study
				patient.Studies = new StudyCollection();

				//Gets the study from the database corresponding to the given study UID
				Study study = new Study();
				if(studyUID != "")
				{
					study =  KeyImageDAL.GetStudyByOwnerStudyUID(tranContext, studyUID);

					//If the study doesn't exist in the database, adds an empty study, closes the connection and returns the root to the caller.
					if(study == null)
					{
						Study emptyStudy = new Study();
						patient.Studies.Add(emptyStudy);
						emptyStudy.ObjectState = BeldeLor.VisualizationServices.Model.BusinessObjectStateEnum.Unchanged;
						emptyStudy.Series = new SeriesCollection();

						tranContext.CloseConnection();
						return rootObject;
					}
				}
				//Adds the study to the studies collection of the patient
				patient.Studies.Add(study);
				study.ObjectState = BeldeLor.VisualizationServices.Model.BusinessObjectStateEnum.Unchanged;
		
				//Gets all of the series the study contains
				study.Series = GetSeriesByStudyID(tranContext, study.ID, seriesUserID, fromDate, toDate);

				//Closes the database and returns the root object to the caller
				tranContext.CloseConnection();
				return rootObject;
			}
			finally
			{
				tranContext.CloseConnection();
			}
		}

		private static BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection GetSeriesByStudyID(SqlTransactionContext tranContext, Guid studyID, string seriesUserID, string fromDate, string toDate)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion


			//Gets the series collection from the database
			BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection seriesInStudy;
			BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection series = new SeriesCollection();

			seriesInStudy = KeyImageDAL.GetSeriesByStudyID(tranContext, studyID,seriesUserID) ;

			if(seriesInStudy != null)
			{
				foreach(BeldeLor.VisualizationServices.Model.KeyImages.Series ser in seriesInStudy)
				{
					//Gets the images of the series from the database
					ImageCollection images = GetImagesBySeriesID(tranContext, ser.ID,fromDate,toDate);

					if(images!=null)
					{
						ser.Images = images;

						series.Add(ser);
					}
				}
			}

			//Returns the series in collection back to the caller
			return series;
		}

		private static ImageCollection GetImagesBySeriesID(SqlTransactionContext tranContext, Guid seriesID, string fromDate, string toDate)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Gets all of the images from the SQL Server database that belong to the series ID is given
			ImageCollection images;			
				
			images = KeyImageDAL.GetImagesBySeriesID(tranContext, seriesID,fromDate,toDate);

			//Returns the image collection back to the caller
			return images;
		}

		public static void UpdateAllObjects(BeldeLor.VisualizationServices.Model.KeyImages.Root rootObject)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Instantiates the SqlTransactionContext
			SqlTransactionContext tranContext = new SqlTransactionContext(_log.Logger.Name);
			tranContext.GetConnection().Open();
			tranContext.BeginTransaction("KeyImages");

			try
			{
				//Updates all patients, their studies series and images.			
				BeldeLor.VisualizationServices.Model.KeyImages.PatientCollection patientColl = rootObject.Patients;
				UpdatePatients(tranContext, patientColl);
			
				//Accepts all the changes
				rootObject.AcceptChanges();
			
				//Commits the transaction
				tranContext.CommitTransaction();
			}
			catch(Exception err)
			{
				tranContext.RollbackTransaction();
				throw err;
			}
			finally
			{
				tranContext.CloseConnection();
			}
		}

		private static void UpdatePatients(SqlTransactionContext tranContext, BeldeLor.VisualizationServices.Model.KeyImages.PatientCollection patients)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Updates the new or modified patients.
			KeyImageDAL.UpdatePatients(tranContext, patients);
										
			//Updates studies, series and images of each patient.
			foreach(BeldeLor.VisualizationServices.Model.KeyImages.Patient pat in patients)
				UpdateStudies(tranContext, pat.Studies, pat.ID);
		}

		private static void UpdateStudies(SqlTransactionContext tranContext, BeldeLor.VisualizationServices.Model.KeyImages.StudyCollection studies, Guid patientID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Updates the studies.
			KeyImageDAL.UpdateStudies(tranContext, studies, patientID);
										
			//Updates series and images of each study.
			foreach(BeldeLor.VisualizationServices.Model.KeyImages.Study stu in studies)
				UpdateSeries(tranContext, stu.Series, stu.ID);
		}

		private static void UpdateSeries(SqlTransactionContext tranContext, BeldeLor.VisualizationServices.Model.KeyImages.SeriesCollection series, Guid studyID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Updates the series.
			KeyImageDAL.UpdateSeries(tranContext, series, studyID);
								
			//Updates images.
			foreach(BeldeLor.VisualizationServices.Model.KeyImages.Series ser in series)
				UpdateImages(tranContext, ser.Images, ser.ID);
		}

		private static void UpdateImages(SqlTransactionContext tranContext, BeldeLor.VisualizationServices.Model.KeyImages.ImageCollection images, Guid seriesID)
		{
			#region DebugLog
			if(_log.IsDebugEnabled)
				_log.Debug(MethodInfo.GetCurrentMethod().Name);
			#endregion

			//Updates the images.
			KeyImageDAL.UpdateImages(tranContext, images, seriesID);
		}
	}
}
