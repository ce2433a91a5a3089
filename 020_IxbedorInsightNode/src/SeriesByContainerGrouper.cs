/*
 * Groups query series, or single-series query parameters, into sets treated as equivalent for
 * combined querying. Each comparer joins a source key with a field comparer: a source that is a
 * project metric is keyed by its parent's metric pool plus whether it has a special time
 * aggregation, any other source by its own object id. The static comparers are built once and
 * shared by both grouping methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node {
    internal static class SeriesByContainerGrouper {
        public static IEnumerable<IGrouping<QuerySeries, QuerySeries>> GroupSerieses(Project project, IEnumerable<QuerySeries> items) {
            if (project == null) {
                throw new ArgumentNullException("project");
            }
            if (items == null) {
                throw new ArgumentNullException("items");
            }

            // The identity selector means each series is keyed by its own source and compared by
            // QuerySeriesComparer.
            var comparer = GetComparer<QuerySeries>(project, item => item, QuerySeriesComparer);
            // GroupBy uses the first item met in each group as that group's key.
            return items.GroupBy(item => item, comparer);
        }

        /// <summary>
        /// Dictionary keys are compared ordinally and each filter value collection with
        /// Comparers.Set.
        /// </summary>
        private static readonly IEqualityComparer<IDictionary<string, ItemCollection<FilterValue>>> FiltersComparer = Comparers.Dictionary<string, ItemCollection<FilterValue>>(StringComparer.Ordinal, Comparers.Set<ItemCollection<FilterValue>, FilterValue>());

        private static readonly IEqualityComparer<IDictionary<DrillDownKey, ItemCollection<FilterValue>>> NewFiltersEqualityComparer = Comparers.Dictionary<DrillDownKey, ItemCollection<FilterValue>>(EqualityComparer<DrillDownKey>.Default, Comparers.Set<ItemCollection<FilterValue>, FilterValue>());

        /// <summary>
        /// Static fields initialize in textual order, so NewFiltersEqualityComparer must stay
        /// declared above this one or it is read as null here.
        /// </summary>
        private static readonly IEqualityComparer<QuerySeries> QuerySeriesComparer = new ComparerBuilder<QuerySeries>()
            .AddEquality(item => item.IsMandatory)
            .AddEquality(item => item.IsFake)
            .AddEquality(item => item.History)
            .AddEquality(item => item.Interval)
            .AddEquality(item => item.Filters, NewFiltersEqualityComparer)
            .AddEquality(item => item.MovingAverage)
            .AddEquality(item => item.SummaryType)
            .ToEqualityComparer();

        public static IEnumerable<IGrouping<ObjectQueryParameters, ObjectQueryParameters>> GroupDerivedParameters(Project project, IEnumerable<ObjectQueryParameters> items) {
            if (project == null) {
                throw new ArgumentNullException("project");
            }
            if (items == null) {
                throw new ArgumentNullException("items");
            }

            // Expects each parameters object to hold exactly one series, whose source supplies the
            // key.
            var comparer = GetComparer<ObjectQueryParameters>(project, item => item.AllSerieses.Single(), ObjectQueryParametersComparer);
            return items.GroupBy(item => item, comparer);
        }

        private static IEqualityComparer<T> GetComparer<T>(Project project, Func<T, QuerySeries> selector, IEqualityComparer<T> comparer) {
            if (project == null) {
                throw new ArgumentNullException("project");
            }
            if (selector == null) {
                throw new ArgumentNullException("selector");
            }
            // A null comparer falls back to default equality, so only the source key and that
            // default decide grouping.
            if (comparer == null) {
                comparer = EqualityComparer<T>.Default;
            }

            // Example: two series whose sources are metrics sharing one ParentId, neither with a
            // special time aggregation, both map to (metric pool of that parent, false), so their
            // source key matches.
            Func<T, Tuple<ObjectId, bool>> compareId = value => {
                var sourceId = selector(value).Source.ObjectId;
                StandardMetric metric;
                if (project.Metrics.TryGet(sourceId.Id, out metric)) {
                    var hasSpecialAggregation = metric.GetSpecialTimeAggregation() != null;
                    var groupId = ObjectId.MetricPool(metric.ParentId);
                    return Tuple.Create(groupId, hasSpecialAggregation);
                }
                return Tuple.Create(sourceId, false);
            };

            Func<T, T, bool> equals = (left, right) => {
                if (left == null) {
                    return right == null;
                }
                if (right == null) {
                    return false;
                }
                var leftId = compareId(left);
                var rightId = compareId(right);
                // Both the source keys and the field comparer must agree; the tuples are compared
                // component by component.
                return Equals(leftId, rightId) && comparer.Equals(left, right);
            };

            Func<T, int> getHashCode = value => {
                if (value == null) {
                    return 0;
                }
                var valueId = compareId(value);
                var valueHash = comparer.GetHashCode(value);
                // Equal items have equal keys and equal field hashes, so the combined hash stays
                // consistent with equals; the field hash is rotated by one bit before it is
                // combined with the key hash.
                return valueId.GetHashCode() ^ valueHash.RotateRight(1);
            };

            return Comparers.Create(equals, getHashCode);
        }

        /// <summary>
        /// Drilldowns must match in order, while dimension filters use the ordinal-key, set-valued
        /// FiltersComparer declared above.
        /// </summary>
        private static readonly IEqualityComparer<ObjectQueryParameters> ObjectQueryParametersComparer = new ComparerBuilder<ObjectQueryParameters>()
            .AddEqualityOrdered(item => item.DrillDowns)
            .AddEquality(item => item.DimensionIdFilters, FiltersComparer)
            .ToEqualityComparer();
    }
}
