using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Insight.Tests.CollectionOrder", "Insight.Tests")]

namespace Insight.Tests
{
    /// <summary>
    /// The node tests run first: Mono's WCF finds a client endpoint's contract by scanning the types of every loaded
    /// assembly, and that scan fails once the WPF install manager (017, whose WPF assemblies Mono lacks) is loaded.
    /// </summary>
    public sealed class CollectionOrder : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains("Insight.Tests.Node.") ? 0 : 1);
        }
    }
}
