/*
 * Builds member-by-member equality comparers for reader parameter objects and for the columns,
 * series, drill-downs and filters inside them. Each comparer is made with a ComparerBuilder by
 * registering member selectors, some with a nested comparer. Comparers for derived column types
 * first compare the whole item with the base type's comparer. The static constructor creates every
 * comparer once, in dependency order, and the mutually recursive QuerySeries and
 * ProcessReaderParameters comparers reach each other through lazily created comparers. Mixed lists
 * of series and drill-downs are compared through type-keyed dynamic comparers, and sort options
 * are first converted to names, frequencies or series positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Holds one shared instance per comparer as get-only static properties set in the static
    /// constructor, so every caller sees the same objects.
    /// </summary>
    internal static class ReaderParametersComparers
    {
        /// <summary>
        /// Order matters here: each factory reads comparers assigned on earlier lines, and a
        /// property read before its assignment is still null and would be handed to the builder in
        /// place of a comparer. For example, CreateColumnAggregation needs ReaderColumn,
        /// RecordRollUpMethod, DrillDownFilters, ProcessFilters and SubAggregations, all set above
        /// it. ColumnDrillDown needs ColumnAggregationDynamic from the line before it. Any
        /// reordering must keep every dependency earlier.
        /// </summary>
        static ReaderParametersComparers()
        {
            FilterValues = Comparers.Set<FilterValue>(null);
            // Reads FilterValues through CreateFilterValues, so it must stay after the line that
            // assigns FilterValues.
            DrillDownFilters = CreateFilterValues<DrillDownKey, IReadOnlyList<FilterValue>>();
            SubAggregations = ReadOnlyHashSet<AggregationKind>.CreateSetComparer();
            ParameterValues = Comparers.DictionaryReadOnly<Guid, object>(null, null);
            CustomFilters = CreateFilterValues<DrillDownKey, ItemCollection<FilterValue>>();

            RecordRollUpMethod = CreateRecordRollUpMethod();
            // Runs before ProcessReaderParameters is assigned and defers its use of that comparer
            // through a lazy wrapper. The ProcessReaderParameters factory, three lines later, uses
            // QuerySeries directly.
            QuerySeries = CreateQuerySeries();
            QuerySwimlaneGroup = CreateQuerySwimlaneGroup();
            QueryProcessFilterDefinitions = CreateQueryProcessFilterDefinitions();
            ProcessReaderParameters = CreateProcessReaderParameters();
            // Wraps the finished ProcessReaderParameters comparer, so it can only follow it.
            // ColumnAggregation and ReaderParameters depend on it.
            ProcessFilters = Comparers.Set<ProcessReaderParameters>(ProcessReaderParameters);
            ReaderColumn = CreateReaderColumn();
            ColumnAggregation = CreateColumnAggregation();
            MetricGroupColumn = CreateMetricGroupColumn();
            // Needs both ColumnAggregation and MetricGroupColumn, hence its place after them.
            ColumnAggregationDynamic = CreateColumnAggregationDynamic();
            ColumnDrillDown = CreateColumnDrillDown();
            ColumnScopeDrillDown = CreateColumnScopeDrillDown();
            ColumnTimeDrillDown = CreateColumnTimeDrillDown();
            ColumnDrillDownDynamic = CreateColumnDrillDownDynamic();
            // Assigned last because it uses the dynamic series and drill-down comparers and
            // ProcessFilters.
            ReaderParameters = CreateReaderParameters();
        }

        public static IEqualityComparer<IEnumerable<FilterValue>> FilterValues { get; }
        public static IEqualityComparer<IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>> DrillDownFilters { get; }
        public static IEqualityComparer<IEnumerable<ProcessReaderParameters>> ProcessFilters { get; }

        /// <summary>
        /// Private helpers used only by the factories below: one compares ReadOnlyHashSet sets of
        /// aggregation kinds, the other compares parameter dictionaries keyed by Guid.
        /// </summary>
        static IEqualityComparer<ReadOnlyHashSet<AggregationKind>> SubAggregations { get; }
        static IEqualityComparer<IReadOnlyDictionary<Guid, object>> ParameterValues { get; }

        public static EqualityComparer<RecordRollUpMethod> RecordRollUpMethod { get; }
        public static EqualityComparer<ReaderColumn> ReaderColumn { get; }
        public static EqualityComparer<ColumnAggregation> ColumnAggregation { get; }
        public static EqualityComparer<MetricGroupColumn> MetricGroupColumn { get; }
        public static EqualityComparer<ColumnAggregation> ColumnAggregationDynamic { get; }
        public static EqualityComparer<ColumnDrillDown> ColumnDrillDown { get; }
        public static EqualityComparer<ColumnScopeDrillDown> ColumnScopeDrillDown { get; }
        public static EqualityComparer<ColumnTimeDrillDown> ColumnTimeDrillDown { get; }
        public static EqualityComparer<ColumnDrillDown> ColumnDrillDownDynamic { get; }
        public static EqualityComparer<IReadOnlyDictionary<DrillDownKey, ItemCollection<FilterValue>>> CustomFilters { get; }
        public static EqualityComparer<QuerySeries> QuerySeries { get; }
        public static EqualityComparer<QuerySwimlaneGroup> QuerySwimlaneGroup { get; }
        public static EqualityComparer<QueryProcessFilterDefinition> QueryProcessFilterDefinitions { get; }
        public static EqualityComparer<ReaderParameters> ReaderParameters { get; }
        public static EqualityComparer<ProcessReaderParameters> ProcessReaderParameters { get; }

        /// <summary>
        /// Builds a read-only dictionary comparer whose values are compared with FilterValues. The
        /// constraint limits TValue to reference types that enumerate FilterValue, so lists,
        /// read-only lists and ItemCollection values can all use it. Because it reads FilterValues,
        /// it must not run before that property is assigned.
        /// </summary>
        public static EqualityComparer<IReadOnlyDictionary<TKey, TValue>> CreateFilterValues<TKey, TValue>() where TValue : class, IEnumerable<FilterValue>
        {
            return Comparers.DictionaryReadOnly<TKey, TValue>(null, FilterValues);
        }

        /// <summary>
        /// Creates a new comparer on every call; CreateProcessReaderParameters uses it for
        /// SortOptions keyed by DrillDownKey.
        /// </summary>
        public static EqualityComparer<IReadOnlyDictionary<TKey, SortOptions>> CreateSortOptions<TKey>()
        {
            return Comparers.DictionaryReadOnly<TKey, SortOptions>(null, null);
        }

        /// <summary>
        /// Two roll-up methods match when display text, roll-up type and referenced field all
        /// match.
        /// </summary>
        private static EqualityComparer<RecordRollUpMethod> CreateRecordRollUpMethod()
        {
            var builder = new ComparerBuilder<RecordRollUpMethod>();

            builder.AddEquality(item => item.DisplayText);
            builder.AddEquality(item => item.RollUpType);
            builder.AddEquality(item => item.ReferencedField);

            return builder.ToEqualityComparer();
        }

        /// <summary>
        /// Base comparer for the column kinds below: they start from it, so a ReaderColumn member
        /// that should affect equality is added here once rather than in each derived comparer.
        /// </summary>
        private static EqualityComparer<ReaderColumn> CreateReaderColumn()
        {
            var builder = new ComparerBuilder<ReaderColumn>();

            builder.AddEquality(item => item.ObjectId);
            builder.AddEquality(item => item.Name);
            builder.AddEquality(item => item.Level);
            builder.AddEquality(item => item.Index);
            builder.AddEquality(item => item.IsMandatory);
            builder.AddEquality(item => item.Visible);
            builder.AddEquality(item => item.Translation);
            builder.AddEquality(item => item.AbsentValuesFillType);
            builder.AddEquality(item => item.FixedValue);

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<ColumnAggregation> CreateColumnAggregation()
        {
            var builder = new ComparerBuilder<ColumnAggregation>();

            // Comparing the whole item with the ReaderColumn comparer folds all nine base column
            // members into this comparer before the aggregation-specific ones.
            builder.AddEquality(item => item, ReaderColumn);
            builder.AddEquality(item => item.Fake);
            builder.AddEquality(item => item.RollUpMethod, RecordRollUpMethod);
            // GetHistoryOptions is called on both items whenever this member is compared, so its
            // returned value is what counts, not a stored field.
            builder.AddEquality(item => item.GetHistoryOptions());
            builder.AddEquality(item => item.TimeInterval);
            // Filters are keyed by DrillDownKey, with read-only lists of FilterValue as values
            // compared by the shared FilterValues comparer.
            builder.AddEquality(item => item.Filters, DrillDownFilters);
            builder.AddEquality(item => item.ResultFilter);
            builder.AddEquality(item => item.ProcessFilters, ProcessFilters);
            builder.AddEquality(item => item.Cumulative);
            builder.AddEquality(item => item.IsPercentileRank);
            builder.AddEquality(item => item.MovingAveragePeriod);
            builder.AddEquality(item => item.SummaryType);
            builder.AddEquality(item => item.SubAggregations, SubAggregations);
            builder.AddEquality(item => item.ShowAsTrendline);
            builder.AddEquality(item => item.TrendlineProjection);
            // Cell painting items are compared element by element with their own comparer. The
            // collection comparer is built once here, when the factory runs, not once per
            // comparison.
            builder.AddEquality(item => item.CellPaintingItems, Comparers.CollectionReadOnly(ColumnAggregationCellPaintingItem.EqualityComparer));

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<MetricGroupColumn> CreateMetricGroupColumn()
        {
            var builder = new ComparerBuilder<MetricGroupColumn>();

            // Starts with every ColumnAggregation member, and through it every ReaderColumn
            // member, then adds the group's metrics.
            builder.AddEquality(item => item, ColumnAggregation);
            // Metrics use the plain ColumnAggregation comparer, not the dynamic one. A nested
            // metric is therefore compared only on ColumnAggregation members, even if its runtime
            // type is derived.
            builder.AddEquality(item => item.Metrics, Comparers.CollectionReadOnly(ColumnAggregation));

            return builder.ToEqualityComparer();
        }

        /// <summary>
        /// Pairs each series type with its comparer, so that a list mixing ColumnAggregation and
        /// MetricGroupColumn entries can be compared through one comparer typed on the base class.
        /// </summary>
        private static EqualityComparer<ColumnAggregation> CreateColumnAggregationDynamic()
        {
            var comparers = new Dictionary<Type, System.Collections.IEqualityComparer>
            {
                { typeof(ColumnAggregation), ColumnAggregation },
                { typeof(MetricGroupColumn), MetricGroupColumn },
            };

            return Comparers.Dynamic<ColumnAggregation>(comparers);
        }

        private static EqualityComparer<ColumnDrillDown> CreateColumnDrillDown()
        {
            var builder = new ComparerBuilder<ColumnDrillDown>();

            builder.AddEquality(item => item, ReaderColumn);
            // SourceSeries may be a metric group, so it goes through the dynamic series comparer
            // rather than ColumnAggregation.
            builder.AddEquality(item => item.SourceSeries, ColumnAggregationDynamic);

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<ColumnScopeDrillDown> CreateColumnScopeDrillDown()
        {
            var builder = new ComparerBuilder<ColumnScopeDrillDown>();

            // Covers all ColumnDrillDown members, which include the ReaderColumn members and
            // SourceSeries, then adds the geographic options.
            builder.AddEquality(item => item, ColumnDrillDown);
            builder.AddEquality(item => item.GeoOptions);

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<ColumnTimeDrillDown> CreateColumnTimeDrillDown()
        {
            var builder = new ComparerBuilder<ColumnTimeDrillDown>();

            // Same chaining as the scope drill-down, with Frequency as the only extra member.
            builder.AddEquality(item => item, ColumnDrillDown);
            builder.AddEquality(item => item.Frequency);

            return builder.ToEqualityComparer();
        }

        /// <summary>
        /// Scope and time drill-downs have their own comparers. The four process-related drill-down
        /// column types are paired with the plain ColumnDrillDown comparer, so only ReaderColumn
        /// members and SourceSeries decide their equality.
        /// </summary>
        private static EqualityComparer<ColumnDrillDown> CreateColumnDrillDownDynamic()
        {
            var comparers = new Dictionary<Type, System.Collections.IEqualityComparer>
            {
                { typeof(ColumnScopeDrillDown), ColumnScopeDrillDown },
                { typeof(ColumnTimeDrillDown), ColumnTimeDrillDown },
                { typeof(SwimlaneGroupDrillDownColumn), ColumnDrillDown },
                { typeof(ProcessFilterDefinitionDrillDownColumn), ColumnDrillDown },
                { typeof(ProcessStepDrillDownColumn), ColumnDrillDown },
                { typeof(ProcessTransitionDrillDownColumn), ColumnDrillDown },
            };

            return Comparers.Dynamic<ColumnDrillDown>(comparers);
        }

        /// <summary>
        /// QuerySeries is recursive in two ways: through Children, and through ProcessFilters into
        /// ProcessReaderParameters, which holds QuerySeries again. For this reason neither nested
        /// comparer can be built eagerly.
        /// </summary>
        private static EqualityComparer<QuerySeries> CreateQuerySeries()
        {
            var builder = new ComparerBuilder<QuerySeries>();

            // Gives a lazy handle to the comparer this builder will produce, so the Children
            // comparer can refer to it before ToEqualityComparer has run. ExecutionAndPublication
            // makes concurrent first uses share one created value.
            var lazyEqualityComparer = builder.CreateLazyEqualityComparer(LazyThreadSafetyMode.ExecutionAndPublication);
            // The child collection comparer is created on the first comparison, when the lazy
            // handle can already resolve. Child series are then compared with the same rules at
            // every depth of the tree.
            var children = Insight.Common.Lazy.Create(() =>
                                                      {
                                                          return Comparers.CollectionReadOnly(lazyEqualityComparer.Value);
                                                      });

            // ProcessReaderParameters is assigned after this factory runs, so the process filters
            // comparer is created on first use.
            var processFilters = Insight.Common.Lazy.Create(() =>
                                                            {
                                                                return Comparers.Set(ProcessReaderParameters);
                                                            });

            builder.AddEquality(item => item.Source);
            builder.AddEquality(item => item.Name);
            builder.AddEquality(item => item.Children, children);
            builder.AddEquality(item => item.IsFake);
            builder.AddEquality(item => item.History);
            builder.AddEquality(item => item.Interval);
            // Series filters are dictionaries of ItemCollection values, hence CustomFilters rather
            // than DrillDownFilters.
            builder.AddEquality(item => item.Filters, CustomFilters);
            builder.AddEquality(item => item.ProcessFilters, processFilters);
            builder.AddEquality(item => item.ResultFilter);
            builder.AddEquality(item => item.RollUpMethod, RecordRollUpMethod);
            builder.AddEquality(item => item.AbsentValuesFillType);
            builder.AddEquality(item => item.AbsentValuesFixedValue);
            builder.AddEquality(item => item.MovingAverage);
            builder.AddEquality(item => item.SummaryType);
            builder.AddEquality(item => item.IsCumulative);
            builder.AddEquality(item => item.IsPercentileRank);
            // Sub-aggregations here are compared with a Set comparer created on the spot, instead
            // of the ReadOnlyHashSet comparer used for ColumnAggregation.
            builder.AddEquality(item => item.SubAggregations, Comparers.Set<AggregationKind>(null));
            builder.AddEquality(item => item.IsMetricGroup);

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<QuerySwimlaneGroup> CreateQuerySwimlaneGroup()
        {
            var builder = new ComparerBuilder<QuerySwimlaneGroup>();

            builder.AddEquality(item => item.ObjectId);
            // Two swimlane groups match when both the object id and the path collection match.
            builder.AddEquality(item => item.Paths, Comparers.CollectionReadOnly<string>(null));

            return builder.ToEqualityComparer();
        }

        private static EqualityComparer<QueryProcessFilterDefinition> CreateQueryProcessFilterDefinitions()
        {
            var builder = new ComparerBuilder<QueryProcessFilterDefinition>();

            // A process filter definition is compared on its object id and its expression only.
            builder.AddEquality(item => item.ObjectId);
            builder.AddEquality(item => item.Expression);

            return builder.ToEqualityComparer();
        }

        /// <summary>
        /// Turns the Sorting entries into key/value pairs whose keys no longer refer to column
        /// objects. A scope drill-down becomes its Name, a time drill-down becomes its Frequency,
        /// and any other key becomes its position in Series. For example, sorting on the second
        /// series yields key 1, and sorting on a scope drill-down named Region yields "Region".
        /// This lets the sort entries of two separate parameter sets match even though each refers
        /// to its own column objects.
        /// </summary>
        private static IReadOnlyCollection<KeyValuePair<object, SortOptions>> PrepareSortOptions(ReaderParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Each Select wraps the previous anonymous object in a new one: a.a.a.scope, a.a.time
            // and a.series reach back to earlier steps, and a.a.a.a.item is the original Sorting
            // entry. The scope test runs first, then the time test, and the series position is
            // used only when the key is neither. The cast to object gives the string, frequency
            // and int branches a common type.
            return parameters.Sorting
                             .Select(item => new { item, scope = item.Key as ColumnScopeDrillDown })
                             .Select(a => new { a, time = a.item.Key as ColumnTimeDrillDown })
                             .Select(a => new { a, series = a.a.item.Key as ColumnAggregation })
                             .Select(a => new { a, key = a.a.a.scope != null
                                                         ? a.a.a.scope.Name
                                                         : a.a.time != null
                                                             ? (object)a.a.time.Frequency
                                                             : parameters.Series.IndexOf(a.series) })
                             .Select(a => Pair.Create(a.key, a.a.a.a.item.Value))
                             .ToList();
        }

        private static EqualityComparer<ReaderParameters> CreateReaderParameters()
        {
            var builder = new ComparerBuilder<ReaderParameters>();

            builder.AddEquality(item => item.SourceId);
            builder.AddEquality(item => item.UseMetricReaders);
            builder.AddEquality(item => item.Calendar);
            builder.AddEquality(item => item.ObjectId);
            builder.AddEquality(item => item.DoNotCache);
            builder.AddEquality(item => item.Locale);
            // Custom calendars are compared by name only, with null standing for no calendar. Two
            // calendars with the same name therefore count as equal whatever else they hold.
            builder.AddEquality(item => item.CustomCalendar != null ? item.CustomCalendar.Name : null);
            // EmptyDimensionValue goes through the ExtendedString comparer rather than default
            // string equality.
            builder.AddEquality(item => item.EmptyDimensionValue, Comparers.ExtendedString());
            builder.AddEquality(item => item.IsScatter);
            builder.AddEquality(item => item.FirstChartDrillDown);
            builder.AddEquality(item => item.AllowNullsInDimensionValues);
            builder.AddEquality(item => item.UseFullJoinForResults);
            // Series and drill-down lists may hold derived column types, so both compare their
            // elements with the type-keyed dynamic comparers.
            builder.AddEquality(item => item.Series, Comparers.CollectionReadOnly(ColumnAggregationDynamic));
            builder.AddEquality(item => item.DrillDowns, Comparers.CollectionReadOnly(ColumnDrillDownDynamic));
            // Sorting is compared only after PrepareSortOptions converts it, which builds a new
            // list each time this member is evaluated. The conversion throws ArgumentNullException
            // if given a null item.
            builder.AddEquality(item => PrepareSortOptions(item), Comparers.CollectionReadOnly<KeyValuePair<object, SortOptions>>(null));
            builder.AddEquality(item => item.Paging);
            builder.AddEquality(item => item.DrillDownFilter);
            builder.AddEquality(item => item.ProcessFilters, ProcessFilters);
            builder.AddEquality(item => item.DisplayRecordsOnLatestLevel);
            builder.AddEquality(item => item.MetricIdForDrillDownToRecords);
            builder.AddEquality(item => item.FlatResult);
            builder.AddEquality(item => item.TimeColumnName);
            builder.AddEquality(item => item.ShowAllTimeIntervals);
            builder.AddEquality(item => item.ShowAllDimensionValues);
            builder.AddEquality(item => item.CalculateSubTotals);
            builder.AddEquality(item => item.CalculateTotalsMode);
            builder.AddEquality(item => item.CalculateRowCountMode);
            builder.AddEquality(item => item.TimeInterval);
            builder.AddEquality(item => item.ParameterValues, ParameterValues);
            builder.AddEquality(item => item.GeoParameters);
            builder.AddEquality(item => item.MapSettings);

            // One comparer for string-keyed filter dictionaries with list values, shared by
            // CommonFilters and FinalFilters.
            var filterValues = CreateFilterValues<string, IList<FilterValue>>();

            builder.AddEquality(item => item.CommonFilters, filterValues);
            builder.AddEquality(item => item.FinalFilters, filterValues);
            builder.AddEquality(item => item.CustomIdFilters, DrillDownFilters);
            builder.AddEquality(item => item.CustomValueFilters, DrillDownFilters);
            // Reader user filters use the read-only user filter comparer, while the process
            // comparer below uses UserFilterValues.
            builder.AddEquality(item => item.UserFilters, ReadOnlyUserFilterValues.EqualityComparer);
            builder.AddEquality(item => item.SapBwToken);
            builder.AddEquality(item => item.Source);

            return builder.ToEqualityComparer();
        }

        /// <summary>
        /// ProcessReaderParameters can contain further ProcessReaderParameters through
        /// ProcessFilters. It also reaches QuerySeries, whose comparer reaches back to this one
        /// lazily, so the nested set comparer here must be deferred too.
        /// </summary>
        private static EqualityComparer<ProcessReaderParameters> CreateProcessReaderParameters()
        {
            var builder = new ComparerBuilder<ProcessReaderParameters>();

            // Lazy handle to the comparer under construction. The set comparer around it is
            // created on the first use of ProcessFilters, after ToEqualityComparer below has run.
            var lazyEqualityComparer = builder.CreateLazyEqualityComparer(LazyThreadSafetyMode.ExecutionAndPublication);
            var serieses = Insight.Common.Lazy.Create(() =>
                                                      {
                                                          return Comparers.Set(lazyEqualityComparer.Value);
                                                      });

            builder.AddEquality(item => item.SourceId);
            builder.AddEquality(item => item.ObjectId);
            builder.AddEquality(item => item.ItemKind);
            builder.AddEquality(item => item.Calendar);
            builder.AddEquality(item => item.DoNotCache);
            builder.AddEquality(item => item.Locale);
            builder.AddEquality(item => item.ApplyProcessDrilldownFiltersToDrilldownValues);
            builder.AddEquality(item => item.CustomCalendar != null ? item.CustomCalendar.Name : null);
            // Attributes, Properties and ExcludeStepsFilter are registered through the unordered
            // helper. Drill-downs, series, thresholds, transition color conditions and the steps
            // pattern use the ordered one.
            Comparers.AddEqualityUnordered<ProcessReaderParameters, string>(builder, item => item.Attributes);
            Comparers.AddEqualityUnordered<ProcessReaderParameters, string>(builder, item => item.Properties);
            Comparers.AddEqualityOrdered<ProcessReaderParameters, QueryDrillDown>(builder, item => item.DrillDowns);
            // Each series is compared with the QuerySeries comparer, which also covers its child
            // series and their process filters.
            Comparers.AddEqualityOrdered<ProcessReaderParameters, QuerySeries>(builder, item => item.Serieses, QuerySeries);
            builder.AddEquality(item => item.TrellisChartDrillDownKey);
            builder.AddEquality(item => item.TransitionTimeStatistics, Comparers.Set<TimeStatisticsKind>(null));
            builder.AddEquality(item => item.SwimlaneTimeStatistics, Comparers.Set<TimeStatisticsKind>(null));
            builder.AddEquality(item => item.CalculateTrellisChartTotals);
            builder.AddEquality(item => item.ApplyTranslations);
            builder.AddEquality(item => item.Paging);
            builder.AddEquality(item => item.TimeInterval);
            builder.AddEquality(item => item.IntervalMatching);
            builder.AddEquality(item => item.CollapsePaths);
            builder.AddEquality(item => item.ActualStepFilter);
            Comparers.AddEqualityOrdered<ProcessReaderParameters, DateTimeDuration>(builder, item => item.Thresholds);
            // CreateSortOptions builds its dictionary comparer here, once, when this factory runs.
            builder.AddEquality(item => item.SortOptions, CreateSortOptions<DrillDownKey>());
            Comparers.AddEqualityUnordered<ProcessReaderParameters, int>(builder, item => item.ExcludeStepsFilter);
            Comparers.AddEqualityOrdered<ProcessReaderParameters, int>(builder, item => item.StepsPatternFilter);
            builder.AddEquality(item => item.InstanceFilter);
            builder.AddEquality(item => item.SelectionFilter, ProcessSelectionFilter.EqualityComparer);

            // One comparer for string-keyed dictionaries of ItemCollection values, shared by the
            // two dimension filter members.
            var emptyFilter = CreateFilterValues<string, ItemCollection<FilterValue>>();

            builder.AddEquality(item => item.DimensionIdFilters, emptyFilter);
            builder.AddEquality(item => item.DimensionValueFilters, emptyFilter);
            // Custom id and value filters are keyed by DrillDownKey with ItemCollection values, so
            // they reuse CustomFilters.
            builder.AddEquality(item => item.CustomIdFilters, CustomFilters);
            builder.AddEquality(item => item.CustomValueFilters, CustomFilters);
            builder.AddEquality(item => item.UserFilters, UserFilterValues.EqualityComparer);
            builder.AddEquality(item => item.ParameterValues, ParameterValues);
            // Bottlenecks are compared as an int-keyed dictionary, with ProcessBottleneck's own
            // comparer for the values.
            builder.AddEquality(item => item.Bottlenecks, Comparers.Dictionary<int, ProcessBottleneck>(null, ProcessBottleneck.EqualityComparer));
            Comparers.AddEqualityOrdered<ProcessReaderParameters, TransitionColorCondition>(builder, item => item.TransitionColorConditions, TransitionColorCondition.EqualityComparer);
            // A single series compared directly with QuerySeries, which is already assigned when
            // this factory runs.
            builder.AddEquality(item => item.MetricByProcessChart, QuerySeries);
            // Nested process parameters are compared with the lazy set comparer built from this
            // same comparer, so the recursion stops only where the nesting stops.
            builder.AddEquality(item => item.ProcessFilters, serieses);
            Comparers.AddEqualityUnordered<ProcessReaderParameters, ProcessFilterValues>(builder, item => item.ProcessFilterValues, ProcessFilterValues.EqualityComparer);
            // Swimlane groups and filter definitions use Comparers.Collection with their element
            // comparers, not the read-only collection variant used elsewhere.
            builder.AddEquality(item => item.SwimlaneGroups, Comparers.Collection<QuerySwimlaneGroup>(QuerySwimlaneGroup));
            builder.AddEquality(item => item.ProcessFilterDefinitions, Comparers.Collection<QueryProcessFilterDefinition>(QueryProcessFilterDefinitions));

            return builder.ToEqualityComparer();
        }
    }
}
