using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Decides whether the metric result keys of one report level can be read by one query, and
    /// with which metric kind and connection. A null answer sends the caller to the per-metric
    /// queries.
    /// </summary>
    internal sealed class SingleQueryParametersBuilder
    {
        private static readonly IEqualityComparer<MetricResultKey> ShapeComparer = new ComparerBuilder<MetricResultKey>()
            .AddEquality(item => item.DrillDowns, Comparers.CollectionReadOnly(ReaderParametersComparers.ColumnDrillDownDynamic))
            .AddEquality(item => item.Interval)
            .AddEquality(item => item.Filters, MetricResultKey.FiltersEqualityComparer)
            .AddEquality(item => item.ProcessFilters, MetricResultKey.ProcessFiltersEqualityComparer)
            .AddEquality(item => item.UserFilters, Comparers.DictionaryReadOnly<String, UserFilterKey>())
            .AddEquality(item => item.DrillDownFilterUsage)
            .ToEqualityComparer();

        public SingleQueryParametersBuilder(ReaderParameters parameters, ConnectionInformation deployConnection,
            Func<ReaderColumn, bool> isShowAllDimensionValues,
            Func<MetricResultKey, IReadOnlyDictionary<MetricResultKey, ReadOnlyCollection<AnotherKPIOperand>>> getDerivedChildKeys,
            LogWriter log = null)
        {
            Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            DeployConnection = deployConnection ?? throw new ArgumentNullException(nameof(deployConnection));
            IsShowAllDimensionValues = isShowAllDimensionValues ?? throw new ArgumentNullException(nameof(isShowAllDimensionValues));
            GetDerivedChildKeys = getDerivedChildKeys ?? throw new ArgumentNullException(nameof(getDerivedChildKeys));
            Log = log;
        }

        private ReaderParameters Parameters { get; }

        private ConnectionInformation DeployConnection { get; }

        private Func<ReaderColumn, bool> IsShowAllDimensionValues { get; }

        private Func<MetricResultKey, IReadOnlyDictionary<MetricResultKey, ReadOnlyCollection<AnotherKPIOperand>>> GetDerivedChildKeys { get; }

        private LogWriter Log { get; }

        /// <summary>
        /// Parameters for reading all keys in one query, or null. The keys must share one metric
        /// kind that has a single-query form, one source (metric pool, OLAP document or record),
        /// the same drill-downs, interval and filters, and connections that can share a query;
        /// the top-filter key, when given, must be readable on that connection too.
        /// </summary>
        public SingleQueryParameters BuildParameters(IEnumerable<MetricResultKey> keys, MetricResultKey drillDownFilterKey = null)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            var keyList = keys.ToList();
            if (keyList.Count == 0 || Parameters.SingleQueryOptimizationMode == SingleQueryOptimizationMode.None)
                return null;

            var first = keyList[0];
            var kind = first.Kind;
            if (!HasSingleQuery(kind))
                return Reject<SingleQueryParameters>($"metric kind {kind} has no single query");

            // History, moving averages, summary types and percentile ranks are worked out per
            // metric, so keys that need them are read one by one.
            if (keyList.Any(item => item.History != null || (item.ApplyMovingAverage && item.MovingAverage != null) || item.SummaryType != null || item.IsPercentileRank))
                return Reject<SingleQueryParameters>("a key needs per-metric post-processing");

            if (keyList.Any(item => item.Kind != kind || !ShapeComparer.Equals(item, first)))
                return Reject<SingleQueryParameters>("the keys differ in kind, drill-downs, interval or filters");

            var source = GetSourceId(first);
            if (keyList.Count > 1 && (source == Guid.Empty || keyList.Any(item => GetSourceId(item) != source)))
                return Reject<SingleQueryParameters>("the keys come from different sources");

            // Stored metrics of one pool share a table only when they are read at the same
            // dimensions.
            if (kind == MetricKind.StandardSaved && keyList.Any(item => !item.Dimensions.SetEquals(first.Dimensions)))
                return Reject<SingleQueryParameters>("the stored keys differ in dimensions");

            var connection = GetConnection(first);
            if (keyList.Any(item => !connection.CanMakeSingleQuery(GetConnection(item))))
                return Reject<SingleQueryParameters>("the keys' connections cannot share a query");

            if (drillDownFilterKey != null && !connection.CanMakeSingleQuery(GetConnection(drillDownFilterKey)))
                return Reject<SingleQueryParameters>("the top filter cannot share the connection");

            return new SingleQueryParameters(kind, connection);
        }

        /// <summary>
        /// Parameters for reading derived keys through one query over their child keys, or null.
        /// Only derived metrics whose formula is a single reference to another metric qualify,
        /// since their result is that child's result.
        /// </summary>
        public DerivedSingleQueryParameters BuildDerivedParameters(IEnumerable<MetricResultKey> keys, MetricResultKey drillDownFilterKey = null)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            var keyList = keys.ToList();
            if (keyList.Count == 0 || Parameters.SingleQueryOptimizationMode == SingleQueryOptimizationMode.None)
                return null;

            if (keyList.Any(item => item.Kind != MetricKind.Derived))
                return null;

            var operands = new Dictionary<MetricResultKey, IReadOnlyList<KeyValuePair<MetricResultKey, IReadOnlyList<Metric>>>>();
            var childKeys = new List<MetricResultKey>();
            foreach (var key in keyList)
            {
                var metric = (DerivedMetric)key.Metric;
                var elements = metric.Statement?.ExpressionElements;
                if (elements == null || elements.Count != 1 || !(elements[0] is AnotherKPIOperand))
                    return Reject<DerivedSingleQueryParameters>($"derived metric {metric.Name} is not a plain reference to another metric");

                var children = GetDerivedChildKeys(key);
                if (children.Count != 1)
                    return null;

                var child = children.Keys.Single();
                if (!childKeys.Contains(child))
                    childKeys.Add(child);

                operands[key] = new[] { Pair.Create(child, (IReadOnlyList<Metric>)new[] { key.Metric }) };
            }

            var childParameters = BuildParameters(childKeys, drillDownFilterKey);
            if (childParameters == null)
                return null;

            return new DerivedSingleQueryParameters(childParameters, childKeys, operands);
        }

        private static bool HasSingleQuery(MetricKind kind)
        {
            switch (kind)
            {
                case MetricKind.StandardSaved:
                case MetricKind.StandardOnDemand:
                case MetricKind.AutoMetric:
                case MetricKind.Olap:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The document the key's rows come from: the record of an auto metric, otherwise the
        /// metric's parent (metric pool or OLAP document).
        /// </summary>
        private static Guid GetSourceId(MetricResultKey key)
        {
            return key.Metric is AutoMetric autoMetric
                ? autoMetric.Source?.Id ?? Guid.Empty
                : key.Metric.ParentId;
        }

        /// <summary>
        /// On-demand and auto metrics are read from their own sources; stored and OLAP results
        /// are read from the deploy database.
        /// </summary>
        private ConnectionInformation GetConnection(MetricResultKey key)
        {
            switch (key.Kind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.AutoMetric:
                    return key.Metric is IDBMappingDocument document ? document.GetOnDemandConnection(DeployConnection) : DeployConnection;
                default:
                    return DeployConnection;
            }
        }

        private T Reject<T>(string reason) where T : class
        {
            if (Parameters.IsLoggingEnabled && Log != null)
                Log.Print($"/* Single query is not used: {reason} */");
            return null;
        }

        /// <summary>
        /// How a single query is read: the metric kind that builds it and the connection it runs
        /// on.
        /// </summary>
        public sealed class SingleQueryParameters
        {
            public SingleQueryParameters(MetricKind metricKind, ConnectionInformation connectionInformation, bool isSummed = false)
            {
                MetricKind = metricKind;
                ConnectionInformation = connectionInformation ?? throw new ArgumentNullException(nameof(connectionInformation));
                IsSummed = isSummed;
            }

            public MetricKind MetricKind { get; }

            public ConnectionInformation ConnectionInformation { get; }

            /// <summary>
            /// The query gives one summed value that another query reads as a metric result.
            /// </summary>
            public bool IsSummed { get; }

            /// <summary>
            /// A summed query is part of a larger one, which applies filters, paging and ordering
            /// itself.
            /// </summary>
            public bool PartialQuery => IsSummed;
        }

        /// <summary>
        /// How derived keys are read through their child keys: the child query's parameters, the
        /// child keys in query order, and for each derived key the child that answers it with the
        /// derived metrics it stands for.
        /// </summary>
        public sealed class DerivedSingleQueryParameters
        {
            public DerivedSingleQueryParameters(SingleQueryParameters childParameters, IEnumerable<MetricResultKey> childKeys,
                IDictionary<MetricResultKey, IReadOnlyList<KeyValuePair<MetricResultKey, IReadOnlyList<Metric>>>> derivedOperands)
            {
                ChildParameters = childParameters ?? throw new ArgumentNullException(nameof(childParameters));
                ChildKeys = (childKeys ?? throw new ArgumentNullException(nameof(childKeys))).ToReadOnlyList();
                DerivedOperands = new ReadOnlyDictionary<MetricResultKey, IReadOnlyList<KeyValuePair<MetricResultKey, IReadOnlyList<Metric>>>>(
                    derivedOperands ?? throw new ArgumentNullException(nameof(derivedOperands)));
            }

            public SingleQueryParameters ChildParameters { get; }

            public IReadOnlyList<MetricResultKey> ChildKeys { get; }

            public ReadOnlyDictionary<MetricResultKey, IReadOnlyList<KeyValuePair<MetricResultKey, IReadOnlyList<Metric>>>> DerivedOperands { get; }
        }
    }
}
