using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    internal static class UserFilterValuesExtensions
    {
        /// <summary>
        /// Row filters of the user filters: a dimension whose filter is one of the user filters
        /// (matched by id, else by name) is restricted to the user's values. No user filters (or
        /// null) give no row filters.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, FilterValue>> MakeUserFilters(this UserFilterValues filters, DimensionMetadataCollection dimensions)
        {
            if (filters == null || !filters.Any() || dimensions == null)
            {
                return Enumerable.Empty<KeyValuePair<string, FilterValue>>();
            }

            var ids = filters.GroupBy(item => item.Key.Id).ToDictionary(group => group.Key, group => group.First().Value);
            var names = filters.GroupBy(item => item.Key.Name).ToDictionary(group => group.Key, group => group.First().Value);
            return dimensions
                .Where(dimension => dimension.Filter != null && (ids.ContainsKey(dimension.Filter.Id) || names.ContainsKey(dimension.Filter.Name)))
                .Select(dimension => new { dimension, values = ids.GetValueOrDefault(dimension.Filter.Id) ?? names.GetValueOrDefault(dimension.Filter.Name) })
                .Select(b => Pair.Create(b.dimension.Key, FilterValue.In(b.values)))
                .ToList();
        }
    }
}
