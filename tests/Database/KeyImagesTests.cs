/*
 * Builds a full key-image tree in one call to UpdateAllObjects: one patient, study and series, all
 * marked Added, with two images. The second image lacks its SOP instance UID. The save must throw
 * a SqlException and leave nothing stored.
 */
using System;
using System.Data.SqlClient;
using BeldeLor.VisualizationServices.BLL.KeyImages;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.KeyImages;
using Xunit;

namespace BeldeLor.Tests.Database
{
    public class KeyImagesTests
    {
        private static Image NewImage(string studyUID, string sopUID, int sequence)
        {
            Image image = new Image();
            image.ReferencedStudyUID = studyUID;
            image.ReferencedSeriesUID = studyUID + ".1";
            image.ReferencedSOPUID = sopUID;
            image.ReferencedClassUID = "1.2.840.10008.5.1.4.1.1.2";
            image.SequenceIndex = sequence;
            image.ObjectState = BusinessObjectStateEnum.Added;
            return image;
        }

        [Fact]
        public void FailingSaveRollsBackEverything()
        {
            // A random suffix gives each run its own study UID, so the final lookup can only find
            // rows this test wrote.
            string studyUID = "1.2.826.0.1." + Guid.NewGuid().ToString("N").Substring(0, 20);
            Root root = new Root();
            root.Patients = new PatientCollection();
            Patient patient = new Patient();
            root.Patients.Add(patient);
            patient.ObjectState = BusinessObjectStateEnum.Added;
            patient.Studies = new StudyCollection();
            Study study = new Study();
            study.OwnerStudyUID = studyUID;
            patient.Studies.Add(study);
            study.ObjectState = BusinessObjectStateEnum.Added;
            study.Series = new SeriesCollection();
            Series series = new Series();
            series.Name = "Key images";
            series.UserID = "radiologist";
            study.Series.Add(series);
            series.ObjectState = BusinessObjectStateEnum.Added;
            series.Images = new ImageCollection();
            series.Images.Add(NewImage(studyUID, studyUID + ".1.1", 1));
            // An image without its SOP instance UID is refused by the database.
            series.Images.Add(NewImage(studyUID, null, 2));

            Assert.Throws<SqlException>(() => KeyImagesBLL.UpdateAllObjects(root));

            // A null result means the first image, the series, the study and the patient were
            // undone together with the failing row.
            Assert.Null(KeyImagesBLL.GetKeyImagesByStudyUID(studyUID));
        }
    }
}
