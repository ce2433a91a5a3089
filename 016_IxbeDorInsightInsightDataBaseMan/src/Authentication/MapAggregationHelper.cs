/*
 * Document helper for MapAggregation objects whose only change is storing them under the
 * "Map-aggregation" category.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class MapAggregationHelper : BaseDocumentHelper<MapAggregation>
    {
        public override string GetCategory()
        {
            return "Map-aggregation";
        }
    }
}
