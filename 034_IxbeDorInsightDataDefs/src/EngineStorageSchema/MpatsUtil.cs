/*
 * Resolves the MPAT table name for a metric dimension. The first overload simply returns the
 * dimension's MPATDBName. The second returns that name when it is set. Otherwise it builds
 * "MPAT_{metric DBName}_{dimension DBName}", for example "MPAT_Sales_Region", and asks
 * DBNameGenerator for a unique table name.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;

using System.Linq;


using log4net;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public class MpatsUtil
    {
        public static string GetMpatTableName(StandardMetric standartMetric, MetricDimensionItem dimension)
        {
            return dimension.MPATDBName;
        }

        public static string GetMpatTableName(MetricDimensionItem dimension, MetricPool metric, IDocumentStorage storage)
        {
            if (!string.IsNullOrEmpty(dimension.MPATDBName)) return dimension.MPATDBName;

            var dbName = dimension.DBName;

            var baseName = string.Format("MPAT_{0}_{1}", metric.DBName, dbName);

            // The names to exclude are the MPAT names of the metric's other pre-aggregated
            // dimensions, so the generated name does not collide with theirs.
            var excludeNames = metric.Items.OfType<MetricDimensionItem>()
                                             .Where(item => (item.PreAggregate && item.Id != dimension.Id))
                                             .Select(item => item.MPATDBName).ToArray();

            return new DBNameGenerator(storage).GetUniqueDBName(baseName, EDBNameScopeType.TableName, null, excludeNames);
        }
    }
}
