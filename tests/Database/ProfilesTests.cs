/*
 * Saves profiles for a random user ID through the profile business layer and reads them back. It
 * also checks that both lookups raise the not-found exception for an unknown user, rather than
 * returning null.
 */
using System;
using BeldeLor.VisualizationServices.BLL.Profiles;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.Profiles;
using Xunit;

namespace BeldeLor.Tests.Database
{
    public class ProfilesTests
    {
        private static void Save(string userID, string value)
        {
            UserProfile profile = new UserProfile();
            // Guid.Empty as the ID leaves the key to the save, and the assertion below requires
            // the save to fill it in.
            profile.Initialize(Guid.Empty, userID, value);
            profile.ObjectState = BusinessObjectStateEnum.Added;
            ProfilesBLL.UpdateUserProfile(profile);
            Assert.NotEqual(Guid.Empty, profile.ID);
        }

        [Fact]
        public void SavedProfileIsReadBackWithItsDate()
        {
            string userID = Guid.NewGuid().ToString("N");
            Save(userID, "<Profile><Layout>1x1</Layout></Profile>");
            // The second save for the same user must win, since the read-back expects the 2x2
            // layout. The stored date must lie within five minutes of now.
            Save(userID, "<Profile><Layout>2x2</Layout></Profile>");

            UserProfile profile = ProfilesBLL.GetUserProfileByUserID(userID);
            string lastUpdated = ProfilesBLL.GetLastUpdatedDateByUserID(userID);

            Assert.Equal("<Profile><Layout>2x2</Layout></Profile>", profile.ProfileValue);
            Assert.Equal(userID, profile.UserID);
            Assert.InRange(DateTime.Parse(lastUpdated), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }

        [Fact]
        public void UnknownUserHasNoProfile()
        {
            string userID = Guid.NewGuid().ToString("N");

            Assert.Throws<MEProfileNotFoundException>(() => ProfilesBLL.GetUserProfileByUserID(userID));
            Assert.Throws<MEProfileNotFoundException>(() => ProfilesBLL.GetLastUpdatedDateByUserID(userID));
        }
    }
}
