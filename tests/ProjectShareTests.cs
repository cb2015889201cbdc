using System;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentation.Properties;
using Xunit;

namespace Tests
{
    // Against the share stand-in that run-tests.sh starts and names in PROJECT_SHARE_DISCOVERY_URL.
    // Every share request writes to Ump.Provider, whose provider names WPF types, so under Mono only
    // the URL discovery of ProjectShareAPI runs here.
    public class ProjectShareTests
    {
        [Fact]
        public void PortalLinksStartWithTheDiscoveredPortalUrl()
        {
            var discovery = Environment.GetEnvironmentVariable("PROJECT_SHARE_DISCOVERY_URL");
            Assert.False(string.IsNullOrEmpty(discovery), "run the tests with run-tests.sh");
            Settings.Default.ProjectShareDiscoveryUrl = discovery;
            ProjectShareAPI.Initialise(2);

            var portal = new Uri(new Uri(discovery), "/portal/").ToString();
            Assert.Equal(portal + "#/p1/f1", ProjectShareAPI.GetPortalFolderUrl("p1", "f1"));
            Assert.Equal(portal + "#/p1/f1/x9", ProjectShareAPI.GetPortalFileUrl("p1", "f1", "x9"));
        }
    }
}
