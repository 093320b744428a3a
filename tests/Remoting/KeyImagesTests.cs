/*
 * Tests the key-image service through the remoting client. One tree is saved holding a study with
 * two series, each owned by a different user. The test then loads the tree back by study, and by
 * user with optional dates. It also covers a delete of a study that was never saved and a tree
 * outside the expected namespace. Helpers build the series XML, parse replies and assert that each
 * load succeeds.
 */
using System;
using System.Xml;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients;
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    public class KeyImagesTests
    {
        /// <summary>
        /// Builds a series of two images whose SOP UIDs extend the study UID. For study S they are
        /// S.1.1 and S.1.2 in series S.1, with annotation text such as "Findings 2".
        /// </summary>
        private static string Series(string studyUID, string name, string userID)
        {
            string images = "";
            for (int i = 1; i <= 2; i++)
                images += "<Image Command=\"Create\" ReferencedStudyUID=\"" + studyUID + "\" ReferencedSeriesUID=\"" + studyUID + ".1\""
                    + " ReferencedSOPUID=\"" + studyUID + ".1." + i + "\" ReferencedClassUID=\"1.2.840.10008.5.1.4.1.1.2\" SequenceIndex=\"" + i + "\">"
                    + "<PresentationState><GraphicAnnotation Text=\"" + name + " " + i + "\" /></PresentationState></Image>";
            return "<Series Command=\"Create\" Name=\"" + name + "\" UserID=\"" + userID + "\"><ImageList>" + images + "</ImageList></Series>";
        }

        private static XmlDocument Parse(string keyImages)
        {
            XmlDocument tree = new XmlDocument();
            tree.LoadXml(keyImages);
            return tree;
        }

        /// <summary>
        /// A failed load fails the test with the service's message, so callers always get a parsed
        /// tree.
        /// </summary>
        private static XmlDocument LoadBySeriesID(KIRemoteClient ki, string studyUID, string userID, string from, string to)
        {
            string strKeyImages, strEx;
            Assert.True(ki.LoadBySeriesID(studyUID, userID, from, to, out strKeyImages, out strEx), strEx);
            return Parse(strKeyImages);
        }

        [Fact]
        public void SavedTreeIsLoadedByStudyAndFilteredBySeriesUserAndDates()
        {
            KIRemoteClient ki = Service.KI();
            string strKeyImages, strEx;
            // The two users get separate unique IDs, so the per-user loads below can tell their
            // series apart.
            string studyUID = Service.Unique("1.2.826.0.1."), reader = Service.Unique("ki"), resident = Service.Unique("ki");
            // Both bounds use the sortable "s" format in local time, one day either side of now.
            string yesterday = DateTime.Now.AddDays(-1).ToString("s"), tomorrow = DateTime.Now.AddDays(1).ToString("s");

            Assert.True(ki.Save("<Root xmlns=\"urn:schemas-beldelor-com:keyimages\"><PatientList><Patient Command=\"Create\"><StudyList>"
                + "<Study Command=\"Create\" OwnerStudyUID=\"" + studyUID + "\"><SeriesList>"
                + Series(studyUID, "Findings", reader) + Series(studyUID, "Teaching", resident)
                + "</SeriesList></Study></StudyList></Patient></PatientList></Root>", out strEx), strEx);

            Assert.True(ki.Load(studyUID, out strKeyImages, out strEx), strEx);
            XmlDocument tree = Parse(strKeyImages);
            // The XPath has no prefixes and so matches only elements in no namespace. The tree is
            // therefore expected to come back without the namespace it was saved with.
            Assert.Equal(studyUID, ((XmlElement)tree.SelectSingleNode("/Root/PatientList/Patient/StudyList/Study")).GetAttribute("OwnerStudyUID"));
            Assert.Equal(2, tree.SelectNodes("//Series").Count);
            Assert.Equal(4, tree.SelectNodes("//Series/ImageList/Image").Count);
            // Picks the reader's second image, whose annotation was built as the series name plus
            // its index.
            Assert.Equal("Findings 2", ((XmlElement)tree.SelectSingleNode("//Series[@UserID='" + reader + "']//Image[@SequenceIndex='2']/PresentationState/GraphicAnnotation")).GetAttribute("Text"));

            // With no dates, the load is narrowed to the reader's single series.
            tree = LoadBySeriesID(ki, studyUID, reader, "", "");
            Assert.Equal("Findings", ((XmlElement)tree.SelectSingleNode("//Series")).GetAttribute("Name"));
            Assert.Equal(1, tree.SelectNodes("//Series").Count);
            // A range from yesterday to tomorrow takes in both of the reader's images.
            Assert.Equal(2, LoadBySeriesID(ki, studyUID, reader, yesterday, tomorrow).SelectNodes("//Series/ImageList/Image").Count);
            // A lower bound of tomorrow with no upper bound matches nothing.
            Assert.Equal(0, LoadBySeriesID(ki, studyUID, reader, tomorrow, "").SelectNodes("//Series").Count);
            // Without a study, the user's series of every study.
            Assert.Equal("Teaching", ((XmlElement)LoadBySeriesID(ki, "", resident, "", "").SelectSingleNode("//Series")).GetAttribute("Name"));

            // Deleting a study that was never stored is no error.
            Assert.True(ki.Save("<Root xmlns=\"urn:schemas-beldelor-com:keyimages\"><PatientList><Patient Command=\"Unchanged\"><StudyList>"
                + "<Study Command=\"Delete\" OwnerStudyUID=\"" + studyUID + ".8\"><SeriesList /></Study></StudyList></Patient></PatientList></Root>", out strEx), strEx);

            // A tree outside the schema's namespace is refused, not saved.
            Assert.False(ki.Save("<Root><PatientList><Patient Command=\"Create\"><StudyList><Study Command=\"Create\" OwnerStudyUID=\"" + studyUID
                + ".9\"><SeriesList>" + Series(studyUID + ".9", "Unchecked", reader) + "</SeriesList></Study></StudyList></Patient></PatientList></Root>", out strEx));
            // The refused tree's study was never stored, so loading it still succeeds but returns
            // an empty string.
            Assert.True(ki.Load(studyUID + ".9", out strKeyImages, out strEx), strEx);
            Assert.Equal("", strKeyImages);
        }
    }
}
