using IxbeDor.Insight.Common;
using Xunit;

namespace Insight.Tests.Common
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreReadFromTheConfigFileThroughTheRegisteredManager()
        {
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());

            // An empty file root falls back to the temp data source folder.
            Assert.Equal("/tmp/insight-files", SettingsManager.GetFileRootDirectory());
            // Only true/false parse as booleans; anything else gives the default.
            Assert.False(SettingsManager.UseSourceFolder());
            Assert.True(SettingsManager.Instance.GetBoolSettings("Insight.DataService.UseSourceFolder", true));
            Assert.Equal(7, SettingsManager.Instance.GetIntSettings("Insight.NoSuchSetting", 7));
        }
    }
}
