/*
 * Gathers the inputs of a query analysis: nodes, queries, dimension and object stores, a required
 * project resolver, and optionally an existing plan and a log. The collections start empty and
 * cannot be replaced, only filled.
 */
namespace Ixbedor.Insight.Node.Analyzer
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;
    using System;

    public sealed class QueryAnalyzerParameters
    {
        public QueryAnalyzerParameters(IProjectResolver projectResolver)
        {
            // The resolver is the only required input; a null one is refused at construction.
            if (projectResolver == null)
            {
                throw new ArgumentNullException("projectResolver");
            }
            this.ProjectResolver = projectResolver;
        }

        public ItemCollection<NodeParameters> Nodes { get; } = new ItemCollection<NodeParameters>();

        public ItemCollection<IQueryParameters> Queries { get; } = new ItemCollection<IQueryParameters>();

        public ItemCollection<DimensionStoreInfo> DimensionStores { get; } = new ItemCollection<DimensionStoreInfo>();

        public ItemCollection<ObjectStoreInfo> ObjectStores { get; } = new ItemCollection<ObjectStoreInfo>();

        public IProjectResolver ProjectResolver { get; }

        public GlobalPlan ExistingPlan { get; set; }

        public LogWriter Log { get; set; }
    }
}
