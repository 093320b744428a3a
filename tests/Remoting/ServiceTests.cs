/*
 * Checks that the remoting service answers on each of its three objects, and pins only the
 * hanging-protocol version.
 */
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceServesItsThreeObjects()
        {
            int major, minor, build, revision;
            string strEx;

            Assert.True(Service.HP().GetHPVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), strEx);
            Assert.Equal("1.0.0.0", string.Join(".", major, minor, build, revision));
            // For the key-image and profile objects, only a successful version call is checked.
            Assert.True(Service.KI().GetKIVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), strEx);
            Assert.True(Service.Profiles().GetProfilesVisualizationServiceVersion(out major, out minor, out build, out revision, out strEx), strEx);
        }
    }
}
