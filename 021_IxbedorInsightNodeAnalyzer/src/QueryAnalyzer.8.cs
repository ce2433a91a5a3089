using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer
{
    internal static partial class QueryAnalyzer
    {
        /// <summary>
        /// The plan of one stored object: a unique key from the object's name, the dimensions in
        /// weight order (the first ones, up to MaxIndexingDeplth, indexed), the required and the
        /// time dimensions; strings stored as ASCII when the project says so.
        /// </summary>
        private static ObjectPlan CreateObjectPlan(ObjectStoreInfo objectInfo, ObjectId objectId, IList<IQueryParameters> queries,
            IList<string> weightedDimensionIds, IList<string> requiredDimensionIds, IList<string> timeDimensionIds,
            bool storeStringsAsAscii, NameGenerator namer)
        {
            var plan = new ObjectPlan(namer.GetName(objectId.Name), objectInfo.SourceId, objectId);
            var optimization = storeStringsAsAscii ? DimensionOptimizationPlan.AsciiString : null;
            var dimensionIds = weightedDimensionIds.Concat(requiredDimensionIds).Distinct().ToList();
            plan.Dimensions.Add(dimensionIds.Select(dimensionId => new DimensionPlan(dimensionId, null, optimization)));
            plan.IndexingDepth = System.Math.Min(dimensionIds.Count, MaxIndexingDeplth);
            plan.TimeFields.Add(timeDimensionIds);
            return plan;
        }
    }
}
