/*
 * Tests the profile service through the remoting client. Two saves for one user must leave the
 * later profile, returned word for word, with a recent last-update time. A user who never saved
 * must still get a successful call with the exists flag false.
 */
using System;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients;
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    public class ProfilesTests
    {
        [Fact]
        public void SavedProfileIsReadWithItsLastUpdateAndUnknownUserHasNone()
        {
            ProfileRemoteClient profiles = Service.Profiles();
            string strProfile, strLastUpdated, strEx, user = Service.Unique("pr");
            bool bProfileExists;

            Assert.True(profiles.SaveUserProfile(user, "<Profile><Layout>1x1</Layout></Profile>", out strEx), strEx);
            // The second save replaces the first, not adding a second profile.
            Assert.True(profiles.SaveUserProfile(user, "<Profile><Layout>2x2</Layout></Profile>", out strEx), strEx);

            Assert.True(profiles.GetUserProfile(user, out strProfile, out bProfileExists, out strEx), strEx);
            Assert.True(bProfileExists);
            Assert.Equal("<Profile><Layout>2x2</Layout></Profile>", strProfile);
            Assert.True(profiles.GetLastUpdatedDate(user, out strLastUpdated, out bProfileExists, out strEx), strEx);
            Assert.True(bProfileExists);
            // The date string is parsed as local time and must fall within five minutes of now.
            Assert.InRange(DateTime.Parse(strLastUpdated), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

            string unknown = Service.Unique("pr");
            // An unknown user is not an error: the call succeeds with the flag false and an empty
            // profile.
            Assert.True(profiles.GetUserProfile(unknown, out strProfile, out bProfileExists, out strEx), strEx);
            Assert.False(bProfileExists);
            Assert.Equal("", strProfile);
            Assert.True(profiles.GetLastUpdatedDate(unknown, out strLastUpdated, out bProfileExists, out strEx), strEx);
            Assert.False(bProfileExists);
        }
    }
}
