/*
 * Drives the authentication, hanging-protocol, key-image and profile SOAP clients against running
 * services, checking each call's bool result and passing strEx as the assertion message so a
 * failure shows the service's fault text. Each test builds its XML payloads by string
 * concatenation and keeps its data apart from other runs with Service.Unique names, fresh GUIDs or
 * a tick-based study UID. Results are read back through Service.Values with XPath expressions.
 * Every service's version call is checked through AssertVersion.
 */
using System;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm;
using Xunit;

namespace BeldeLor.Tests.Soap
{
    /// <summary>
    /// Jobs 6 and 7 through 016's classes and the web services as WebServices/start.sh hosts them,
    /// with the users of stubs/AuthenticationServer/users.txt behind the Authentication service.
    /// </summary>
    public class WebServicesTests
    {
        /// <summary>
        /// Default namespace attribute spliced into every ProtocolList and CMOVE root element built
        /// below; the XPath queries address those same elements with the hp prefix.
        /// </summary>
        private const string HP = "xmlns=\"urn:schemas-beldelor-com:hanging-protocol\"";

        private static void AssertVersion(bool ok, int major, int minor, int build, int revision, string strEx)
        {
            Assert.True(ok, strEx);
            Assert.Equal("1.0.0.0", string.Join(".", major, minor, build, revision));
        }

        [Fact]
        public void UsersSignInAndTheirTokensCheck()
        {
            // Sign-in outcomes and token checks go through this one client; the version check runs
            // last.
            AuthenticationSoapComm auth = Service.Authentication();
            string token1, token2, refused, strEx;
            int major, minor, build, revision;

            Assert.True(auth.AuthenticateUser("radiologist", "xray2024", out token1, out strEx), strEx);
            Assert.True(auth.AuthenticateUser("technologist", "ct-scan-7", out token2, out strEx), strEx);
            // A known user with another user's password is refused without a fault: the false
            // result comes with strEx null, unlike the token case below.
            Assert.False(auth.AuthenticateUser("radiologist", "ct-scan-7", out refused, out strEx));
            Assert.Null(strEx);
            // The two sign-ins must hand out different tokens.
            Assert.NotEqual(token1, token2);

            // A token checks out when presented with the user who received it.
            Assert.True(auth.AuthenticateUserByToken("radiologist", token1, out strEx), strEx);
            Assert.True(auth.AuthenticateUserByToken("technologist", token2, out strEx), strEx);
            // AuthenticationBLL throws for a refused token, so the fault comes back in strEx.
            Assert.False(auth.AuthenticateUserByToken("radiologist", Guid.NewGuid().ToString("N"), out strEx));
            // Contains rather than Equal, so extra fault text around the message does not fail the
            // test.
            Assert.Contains("User [radiologist] not authenticated", strEx);

            AssertVersion(auth.GetAuthenticationVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), major, minor, build, revision, strEx);
        }

        [Fact]
        public void ProtocolsAreInsertedFoundSavedAndDeleted()
        {
            HpSoapComm hp = Service.HP();
            // The unique author name is what the CreatedBy filter matches on, so only this test's
            // protocols come back; the UIDs are fresh per run.
            string author = Service.Unique("author"), uid1 = Guid.NewGuid().ToString(), uid2 = Guid.NewGuid().ToString();
            string found, strEx;
            // CMOVE query template: string.Format puts extra filter elements into {0}, or nothing
            // to match every protocol by this author.
            string cmove = "<CMOVE " + HP + "><ProtocolFilter><CreatedBy>" + author + "</CreatedBy>{0}</ProtocolFilter></CMOVE>";

            // Two protocols with different modalities, so the CT filter below can tell them apart.
            Assert.True(hp.InsertProtocols("<ProtocolList " + HP + ">"
                + "<Protocol UID=\"" + uid1 + "\" Name=\"CT chest\" Description=\"d\" Level=\"User\" CreatedBy=\"" + author + "\">"
                + "<DefinitionSequence><Definition Modality=\"CT\" BodyPartExamined=\"CHEST\"/></DefinitionSequence></Protocol>"
                + "<Protocol UID=\"" + uid2 + "\" Name=\"MR head\" Description=\"d\" Level=\"User\" CreatedBy=\"" + author + "\">"
                + "<DefinitionSequence><Definition Modality=\"MR\" BodyPartExamined=\"HEAD\"/></DefinitionSequence></Protocol>"
                + "</ProtocolList>", out strEx), strEx);

            // Only the CT protocol matches the Modality filter, so exactly uid1 is returned.
            Assert.True(hp.GetProtocolsByCriteria(string.Format(cmove, "<Modality>CT</Modality>"), out found, out strEx), strEx);
            Assert.Equal(uid1, Service.Values(found, "/hp:ProtocolList/hp:Protocol/@UID"));

            // Saved with its creation date, the protocol is updated in place.
            string created = Service.Values(found, "/hp:ProtocolList/hp:Protocol/@CreationDateAndTime");
            // The new name and the single Definition replace what uid1 held.
            Assert.True(hp.SaveProtocols("<ProtocolList " + HP + ">"
                + "<Protocol UID=\"" + uid1 + "\" Name=\"CT chest, two priors\" Description=\"d\" Level=\"User\" CreatedBy=\"" + author
                + "\" CreationDateAndTime=\"" + created + "\"><DefinitionSequence><Definition Modality=\"CT\"/></DefinitionSequence></Protocol>"
                + "</ProtocolList>", out strEx), strEx);
            Assert.True(hp.GetProtocolsByCriteria(string.Format(cmove, ""), out found, out strEx), strEx);
            // Exactly two names and no third protocol; the assertion also expects the renamed CT
            // protocol before the MR one.
            Assert.Equal("CT chest, two priors,MR head", Service.Values(found, "/hp:ProtocolList/hp:Protocol/@Name"));

            Assert.True(hp.DeleteProtocolByUID(uid1, out strEx), strEx);
            Assert.True(hp.DeleteProtocolByUID(uid2, out strEx), strEx);
            Assert.True(hp.GetProtocolsByCriteria(string.Format(cmove, ""), out found, out strEx), strEx);
            // With both deleted the author filter matches nothing, and Service.Values gives an
            // empty string.
            Assert.Equal("", Service.Values(found, "/hp:ProtocolList/hp:Protocol/@UID"));
        }

        [Fact]
        public void ProtocolsFollowTheirUsers()
        {
            HpSoapComm hp = Service.HP();
            string user = Service.Unique("user"), uid1 = Guid.NewGuid().ToString(), uid2 = Guid.NewGuid().ToString();
            string found, aliases, strEx;
            int major, minor, build, revision;
            // The ApplicationFilter with AssociatedProtocolsOnly true restricts the result to
            // protocols associated with CurrentUser, on top of the CreatedBy filter.
            string cmove = "<CMOVE " + HP + "><ApplicationFilter><CurrentUser>" + user + "</CurrentUser>"
                + "<AssociatedProtocolsOnly>true</AssociatedProtocolsOnly></ApplicationFilter>"
                + "<ProtocolFilter><CreatedBy>" + user + "</CreatedBy></ProtocolFilter></CMOVE>";
            Assert.True(hp.InsertProtocols("<ProtocolList " + HP + ">"
                + "<Protocol UID=\"" + uid1 + "\" Name=\"one\" Description=\"d\" Level=\"User\" CreatedBy=\"" + user + "\"/>"
                + "<Protocol UID=\"" + uid2 + "\" Name=\"two\" Description=\"d\" Level=\"User\" CreatedBy=\"" + user + "\"/>"
                + "</ProtocolList>", out strEx), strEx);
            // Both are associated and then uid1 is dissociated, so only uid2 should stay
            // associated with the user.
            Assert.True(hp.AssociateUserWithProtocol(user, uid1, out strEx), strEx);
            Assert.True(hp.AssociateUserWithProtocol(user, uid2, out strEx), strEx);
            Assert.True(hp.DissociateUserFromProtocol(user, uid1, out strEx), strEx);
            // Marks uid2 as the user's most recently used protocol.
            Assert.True(hp.UpdateMRUProtocolByUser(user, uid2, out strEx), strEx);
            Assert.True(hp.GetProtocolsByCriteria(cmove, out found, out strEx), strEx);
            // uid1 is left out even though the same user created it, because it is no longer
            // associated.
            Assert.Equal(uid2, Service.Values(found, "/hp:ProtocolList/hp:Protocol/@UID"));
            // The response also carries an AssociatedList naming the associated UIDs, here only
            // uid2.
            Assert.Equal(uid2, Service.Values(found, "/hp:ProtocolList/hp:AssociatedList/hp:ProtocolUID/text()"));

            Assert.True(hp.GetAliasTable(out aliases, out strEx), strEx);
            // The alias rule for the CT value is expected to list "ct" and then "computed
            // tomography".
            Assert.Equal("ct,computed tomography", Service.Values(aliases, "//hp:Rule[@Value='CT']/hp:Alias/text()"));
            AssertVersion(hp.GetHPVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), major, minor, build, revision, strEx);

            // Removes both test protocols; the results are not checked.
            hp.DeleteProtocolByUID(uid1, out strEx);
            hp.DeleteProtocolByUID(uid2, out strEx);
        }

        [Fact]
        public void KeyImagesAreSavedAndLoadedWholeOrFiltered()
        {
            KiSoapComm ki = Service.KI();
            // Appending UtcNow.Ticks gives each run its own study UID; the series UID and the SOP
            // UIDs below are built on top of it.
            string study = "1.2.826.0.1." + DateTime.UtcNow.Ticks, keyImages, strEx;
            int major, minor, build, revision;
            // Builds one Series for a user holding a single image whose SOP UID is the study UID
            // plus the sop suffix; the technologist with ".1.2" gets study + ".1.2".
            Func<string, string, string> series = (user, sop) =>
                "<Series Command=\"Create\" Name=\"Key images of " + user + "\" UserID=\"" + user + "\"><ImageList>"
                + "<Image Command=\"Create\" ReferencedStudyUID=\"" + study + "\" ReferencedSeriesUID=\"" + study + ".1\""
                + " ReferencedSOPUID=\"" + study + sop + "\" ReferencedClassUID=\"1.2.840.10008.5.1.4.1.1.2\" SequenceIndex=\"1\"/>"
                + "</ImageList></Series>";
            // One patient and one study with two series, one per user, saved as new records
            // through Command="Create".
            Assert.True(ki.Save("<Root xmlns=\"urn:schemas-beldelor-com:keyimages\"><PatientList><Patient Command=\"Create\"><StudyList>"
                + "<Study Command=\"Create\" OwnerStudyUID=\"" + study + "\"><SeriesList>"
                + series("radiologist", ".1.1") + series("technologist", ".1.2")
                + "</SeriesList></Study></StudyList></Patient></PatientList></Root>", out strEx), strEx);

            Assert.True(ki.Load(study, out keyImages, out strEx), strEx);
            // Loading by study returns both users' images, radiologist's first.
            Assert.Equal(study + ".1.1," + study + ".1.2", Service.Values(keyImages, "//Image/@ReferencedSOPUID"));

            // Filtering by user with empty date bounds returns only that user's series and image.
            Assert.True(ki.LoadBySeriesID(study, "technologist", "", "", out keyImages, out strEx), strEx);
            Assert.Equal(study + ".1.2", Service.Values(keyImages, "//Image/@ReferencedSOPUID"));
            // Images saved after the end of the date range leave their series out.
            Assert.True(ki.LoadBySeriesID(study, "technologist", "2000-01-01", "2000-12-31", out keyImages, out strEx), strEx);
            Assert.Equal("", Service.Values(keyImages, "//Series/@UserID"));

            AssertVersion(ki.GetKIVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), major, minor, build, revision, strEx);
        }

        [Fact]
        public void ProfilesAreSavedAndReadBackAndAnUnknownUserIsAFault()
        {
            ProfileSoapComm profiles = Service.Profiles();
            // Two fresh users, so each profile starts out absent and the read-back cannot see
            // another run's data.
            string user1 = Service.Unique("user"), user2 = Service.Unique("user"), profile, date, strEx, strExNum;
            int major, minor, build, revision;

            // The profile is passed as an XML string.
            Assert.True(profiles.SaveUserProfile(user1, "<Profile><Layout>1x1</Layout></Profile>", out strEx), strEx);
            Assert.True(profiles.SaveUserProfile(user2, "<Profile><Layout>2x2</Layout></Profile>", out strEx), strEx);

            Assert.True(profiles.GetUserProfile(user1, out profile, out strEx, out strExNum), strEx);
            // The profile comes back as exactly the string that was saved.
            Assert.Equal("<Profile><Layout>1x1</Layout></Profile>", profile);
            Assert.True(profiles.GetUserProfile(user2, out profile, out strEx, out strExNum), strEx);
            Assert.Equal("<Profile><Layout>2x2</Layout></Profile>", profile);
            Assert.True(profiles.GetLastUpdatedDate(user2, out date, out strEx, out strExNum), strEx);
            // DateTime.Parse reads the returned date in the local culture; five minutes either
            // side of now allows for the time between save and check.
            Assert.InRange(DateTime.Parse(date), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

            string unknown = Service.Unique("nobody");
            // For a user with no profile the call returns false, with a message prefixed by the
            // method name and "404" in strExNum.
            Assert.False(profiles.GetUserProfile(unknown, out profile, out strEx, out strExNum));
            Assert.Equal("ProfileSoapComm.GetUserProfile --> No profile found for user [" + unknown + "]", strEx);
            Assert.Equal("404", strExNum);
            Assert.False(profiles.GetLastUpdatedDate(unknown, out date, out strEx, out strExNum));
            Assert.Equal("ProfileSoapComm.GetLastUpdatedDate --> No profile found for user [" + unknown + "]", strEx);
            Assert.Equal("404", strExNum);

            AssertVersion(profiles.GetProfilesVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), major, minor, build, revision, strEx);
        }
    }
}
