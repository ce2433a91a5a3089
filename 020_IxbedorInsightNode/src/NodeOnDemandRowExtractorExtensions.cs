/*
 * Evaluates each getter against one row and returns their results in getter order, in a new array
 * of the same length; an empty getter list yields an empty array.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node
{
    public static class NodeOnDemandRowExtractorExtensions
    {
        public static IList<object> GetValuesFrom(this IList<NodeOnDemandRowExtractor.ValueGetter> getters, ItemCollection<object> row)
        {
            var values = new object[getters.Count];
            for (int i = 0; i < getters.Count; i++)
            {
                values[i] = getters[i].Get(row);
            }
            return values;
        }
    }
}
