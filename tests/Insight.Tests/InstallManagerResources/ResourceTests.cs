using Ixbedor.Insight.InstallManager.Resources;
using Xunit;

namespace Insight.Tests.InstallManagerResources
{
    public class ResourceTests
    {
        [Fact]
        public void TextsLoadFromTheEmbeddedEnUsResources()
        {
            Assert.Equal("INSIGHT SOLUTION NAME", Resource.ProjectName);
        }
    }
}
