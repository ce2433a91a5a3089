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
        /// time dimensions, all stored dates; strings stored as ASCII when the project says so.
        /// </summary>
        private static ObjectPlan CreateObjectPlan(ObjectStoreInfo objectInfo, ObjectId objectId, IList<IQueryParameters> queries,
            IList<string> weightedDimensionIds, IList<string> requiredDimensionIds, IList<string> timeDimensionIds,
            bool storeStringsAsAscii, NameGenerator namer)
        {
            var plan = new ObjectPlan(namer.GetName(objectId.Name), objectInfo.SourceId, objectId);
            // No range is planned here, so the node keeps all the stored data of the object.
            plan.DateRange = DateTimeRange.Infinity;
            var optimization = storeStringsAsAscii ? DimensionOptimizationPlan.AsciiString : null;
            // A record's rows are found by its time dimension (the store has its range), so a
            // record plan holds it too.
            var recordTimes = objectId.ObjectType == ObjectType.Record ? objectInfo.Ranges.Keys : Enumerable.Empty<string>();
            var dimensionIds = weightedDimensionIds.Concat(requiredDimensionIds).Concat(recordTimes).Distinct().ToList();
            plan.Dimensions.Add(dimensionIds.Select(dimensionId => new DimensionPlan(dimensionId, null, optimization)));
            plan.IndexingDepth = System.Math.Min(dimensionIds.Count, MaxIndexingDeplth);
            plan.TimeFields.Add(timeDimensionIds);
            return plan;
        }
    }
}
