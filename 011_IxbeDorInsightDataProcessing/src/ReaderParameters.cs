/*
 * Holds the settings of one data read request: the source and its connection, calendar, optional
 * target object, the series to aggregate, drill-downs, sorting, paging, filters, totals options
 * and map settings. Most collection and string properties store null but read back a shared empty
 * value, so callers can use them without null checks. Results and MetricGroups are cached views
 * derived from Series, and both caches are cleared whenever Series is set. ExpandByMetricGroups
 * and ExpandBySeries split a metric-reader query into child parameter sets through the private
 * Expand, GetProcesses gathers the process ids the request uses, and ToLogString renders the whole
 * request as text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.Common.Login;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// The debugger summary reads Series.Count and DrillDowns.Count through the property getters,
    /// which never return null, so it also works on an instance whose collections were never set.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ComponentName}, {DrillDowns.Count} drilldowns, {Series.Count} serieses.")]
    public sealed class ReaderParameters
    {
        /// <summary>
        /// Shared empty instances handed out by the getters below in place of null backing fields,
        /// so no empty collection is allocated for each instance.
        /// </summary>
        private static readonly ReadOnlyCollection<ColumnAggregation> EmptyAggregations = new ReadOnlyCollection<ColumnAggregation>(new ColumnAggregation[0]);
        private static readonly ReadOnlyOrderedDictionary<ReaderColumn, SortOptions> EmptySorting = ReadOnlyOrderedDictionary<ReaderColumn, SortOptions>.Empty;
        private static readonly DrillDownReadOnlyCollection EmptyDrillDowns = DrillDownReadOnlyCollection.Empty;

        /// <summary>
        /// The source id is required; the calendar falls back to its default value and the target
        /// object to null. The connection information is computed once here from the source id and
        /// cannot be changed later.
        /// </summary>
        public ReaderParameters(SourceId sourceId, CalendarOptions calendar = default(CalendarOptions), ObjectId? objectId = null)
        {
            if (sourceId == null)
            {
                // Thrown before any state is set, because DeployInformation below is called on the
                // source id.
                throw new ArgumentNullException(nameof(sourceId));
            }

            SourceId = sourceId;
            // Derived from the source id at construction; both are read-only, so they always stay
            // consistent with each other.
            ConnectionInformation = SourceId.DeployInformation();
            Calendar = calendar;
            ObjectId = objectId;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">Source.</param>
        /// <param name="sourceId">New source ID.</param>
        /// <param name="calendar">New calendar options.</param>
        /// <param name="deepCopy">Deep copy or shallow?</param>
        public ReaderParameters(ReaderParameters other, SourceId sourceId = null, CalendarOptions? calendar = null, bool deepCopy = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // A null source id or calendar keeps the value of other. The connection information is
            // recomputed on the next line because the source id may have been replaced.
            SourceId = sourceId ?? other.SourceId;
            ConnectionInformation = SourceId.DeployInformation();
            Calendar = calendar ?? other.Calendar;
            ObjectId = other.ObjectId;

            // These general settings are copied whether or not deepCopy is set.
            // FirstChartDrillDown, Source, the token property and MaxNumberOfRows are not copied
            // by either path, so they keep their defaults on the new instance.
            ComponentName = other.ComponentName;
            DoNotCache = other.DoNotCache;
            Locale = other.Locale;
            IsTransposingDisabled = other.IsTransposingDisabled;
            IsNodeProcessingDisabled = other.IsNodeProcessingDisabled;
            SingleQueryOptimizationMode = other.SingleQueryOptimizationMode;
            IsLoggingEnabled = other.IsLoggingEnabled;
            UseGlobalTemporaryTables = other.UseGlobalTemporaryTables;
            CustomCalendar = CustomCalendar.CreateCopy(other.CustomCalendar);

            EmptyDimensionValue = other.EmptyDimensionValue;
            IsScatter = other.IsScatter;

            ParameterValues = other.ParameterValues; // Do copy.

            // With deepCopy the query shape is copied as well: series, drill-downs, sorting,
            // paging, filters, totals options and map settings. The collections are assigned by
            // reference, so both instances hold the same read-only collection objects. Setting
            // Series here also leaves the new instance's Results and MetricGroups caches empty, to
            // be rebuilt from the shared series on first read.
            if (deepCopy)
            {
                AllowNullsInDimensionValues = other.AllowNullsInDimensionValues;
                UseFullJoinForResults = other.UseFullJoinForResults;
                Series = other.Series;
                DrillDowns = other.DrillDowns;
                Sorting = other.Sorting;
                Paging = other.Paging;
                DrillDownFilter = other.DrillDownFilter;
                ProcessFilters = other.ProcessFilters;
                DisplayRecordsOnLatestLevel = other.DisplayRecordsOnLatestLevel;
                MetricIdForDrillDownToRecords = other.MetricIdForDrillDownToRecords;
                FlatResult = other.FlatResult;
                TimeColumnName = other.TimeColumnName;
                ShowAllDimensionValues = other.ShowAllDimensionValues;
                ShowAllTimeIntervals = other.ShowAllTimeIntervals;
                CalculateSubTotals = other.CalculateSubTotals;
                CalculateTotalsMode = other.CalculateTotalsMode;
                CalculateRowCountMode = other.CalculateRowCountMode;
                TimeInterval = other.TimeInterval;
                CommonFilters = other.CommonFilters;
                FinalFilters = other.FinalFilters;
                CustomIdFilters = other.CustomIdFilters;
                CustomValueFilters = other.CustomValueFilters;
                UserFilters = other.UserFilters;
                GeoParameters = other.GeoParameters;
                MapSettings = other.MapSettings;
            }
        }

        public SourceId SourceId { get; }
        public ConnectionInformation ConnectionInformation { get; }
        public CalendarOptions Calendar { get; }
        public ObjectId? ObjectId { get; set; }

        /// <summary>
        /// True only when a target object is set and it is a record; a query with no ObjectId is
        /// not a record query.
        /// </summary>
        public bool IsRecordQuery => (ObjectId.HasValue && ObjectId.Value.ObjectType == ObjectType.Record);

        public bool IsTranslationTableQuery => (ObjectId.HasValue && ObjectId.Value.ObjectType == ObjectType.TranslationTable);

        /// <summary>
        /// True when no target object is set or the target is a translation table. For example, an
        /// ObjectId of type Record gives false, and an ObjectId of type TranslationTable gives
        /// true. Expand requires this to be true.
        /// </summary>
        public bool UseMetricReaders => (!ObjectId.HasValue || IsTranslationTableQuery);

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string componentName;

        /// <summary>
        /// Reads back an empty string when unset or set to null; the setter stores the value as
        /// given, including null. Expand builds child names from this value.
        /// </summary>
        public string ComponentName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return componentName ?? string.Empty;
            }
            set
            {
                componentName = value;
            }
        }

        /// <summary>
        /// Don't cache results of this query.
        /// </summary>
        public bool DoNotCache { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string locale;

        /// <summary>
        /// If null or empty use the invariant culture.
        /// </summary>
        public string Locale
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // A null locale reads back as an empty string, so callers only need to test for
                // empty.
                return locale ?? string.Empty;
            }
            set
            {
                locale = value;
            }
        }

        /// <summary>
        /// The transposing is executed transparently by the reader but it can be disabled on request component level.
        /// </summary>
        public bool IsTransposingDisabled { get; set; }

        /// <summary>
        /// Set when the component asks not to use in-memory (node) processing: the query goes to
        /// the database.
        /// </summary>
        public bool IsNodeProcessingDisabled { get; set; }

        /// <summary>
        /// There are configuration scenarios where executing of each metric query in distinct SQL Server command leads to 
        /// better overall performance. This is often the case for the project with huge overall data size.
        /// That's why we introduced an experimental flag enabling running of each metric query in distinct command.
        /// </summary>
        public SingleQueryOptimizationMode SingleQueryOptimizationMode { get; set; }

        /// <summary>
        /// Statements will be written to the log as formatted comments if this flag is set and logging is enabled.
        /// </summary>
        public bool IsLoggingEnabled { get; set; }

        /// <summary>
        /// When set to 'true' temporary tables will be created as global instead of default local.<para />
        /// This may improve performance.
        /// </summary>
        public bool UseGlobalTemporaryTables { get; set; }

        public CustomCalendar CustomCalendar { get; set; }

        /// <summary>
        /// ToLogString compares EmptyDimensionValue against this value. This class never assigns it
        /// to EmptyDimensionValue, which stays null until a caller sets it.
        /// </summary>
        public const string DefaultEmptyDimensionValue = "Undefined";

        public string EmptyDimensionValue { get; set; }

        /// <summary>
        /// Whether to produce an ODS-friendly output. 
        /// When true the ordering is a bit different.
        /// </summary>
        public bool IsScatter { get; set; }

        public DrillDownKey? FirstChartDrillDown { get; set; }

        /// <summary>
        /// When true the reader will do query as if all series values are nullable
        /// (for the result set). When false the reader will automatically exclude
        /// the NULLs from the result together with their dimension values.
        /// </summary>
        public bool AllowNullsInDimensionValues { get; set; }

        /// <summary>
        /// Whether to use FULL JOIN in the SQL when grouping results by multiple aggregations.
        /// </summary>
        public bool UseFullJoinForResults { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyCollection<ColumnAggregation> series;

        public EDataRequestSource Source { get; set; }

        /// <summary>
        /// Reading returns the shared empty collection when unset. Writing clears the results and
        /// groups caches, so the next read of Results or MetricGroups rebuilds them from the new
        /// series.
        /// </summary>
        public ReadOnlyCollection<ColumnAggregation> Series
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return series ?? EmptyAggregations;
            }
            set
            {
                series = value;
                results = null;
                groups = null;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyCollection<ColumnAggregation> results;

        /// <summary>
        /// Built lazily on first read from the series that are not metric groups, then cached until
        /// Series is set again. Metrics nested inside metric groups are not included.
        /// </summary>
        public ReadOnlyCollection<ColumnAggregation> Results => results ?? (results = Series
            .Where(item => !item.IsMetricGroup)
            .ToList()
            .AsReadOnly()
        );

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyCollection<MetricGroupColumn> groups;

        /// <summary>
        /// Built lazily on first read from the series that are MetricGroupColumn instances, then
        /// cached until Series is set again. Only top-level groups are collected here.
        /// </summary>
        public ReadOnlyCollection<MetricGroupColumn> MetricGroups => groups ?? (groups = Series
            .OfType<MetricGroupColumn>()
            .ToList()
            .AsReadOnly()
        );

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private DrillDownReadOnlyCollection drilldowns;

        public DrillDownReadOnlyCollection DrillDowns
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // An unset or null value reads back as the shared empty drill-down collection.
                return drilldowns ?? EmptyDrillDowns;
            }
            set
            {
                drilldowns = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyOrderedDictionary<ReaderColumn, SortOptions> sorting;

        public ReadOnlyOrderedDictionary<ReaderColumn, SortOptions> Sorting
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // An unset or null value reads back as the shared empty ordered dictionary, so
                // sorting order is preserved when one is set.
                return sorting ?? EmptySorting;
            }
            set
            {
                sorting = value;
            }
        }

        public PagingOptions Paging { get; set; }

        public DrillDownFilter DrillDownFilter { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyCollection<Processes.ProcessReaderParameters> processFilters;

        public ReadOnlyCollection<Processes.ProcessReaderParameters> ProcessFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // An unset or null value reads back as an empty read-only list.
                return processFilters ?? Sequence.EmptyReadOnlyList<Processes.ProcessReaderParameters>();
            }
            set
            {
                processFilters = value;
            }
        }

        public bool DisplayRecordsOnLatestLevel { get; set; }

        public ObjectId? MetricIdForDrillDownToRecords { get; set; }

        public bool FlatResult { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string timeColumnName;

        public string TimeColumnName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Like ComponentName, a null name reads back as an empty string.
                return timeColumnName ?? string.Empty;
            }
            set
            {
                timeColumnName = value;
            }
        }

        public EShowAllTimeIntervals ShowAllTimeIntervals { get; set; }

        public ShowAllDimensionValues ShowAllDimensionValues { get; set; }

        public bool CalculateSubTotals { get; set; }

        public CalculateTotalsMode CalculateTotalsMode { get; set; }

        public CalculateRowCountMode CalculateRowCountMode { get; set; }

        public DateTimeInterval TimeInterval { get; set; }

        public static ReadOnlyCollection<DateTimeRange> EmptyDateTimeRanges { get; } = Sequence.EmptyReadOnlyList<DateTimeRange>();

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<string, IList<FilterValue>> commonFilters;

        /// <summary>
        /// Keys: DrillDown name; Common filter value.
        /// </summary>
        public ReadOnlyDictionary<string, IList<FilterValue>> CommonFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // An unset or null value reads back as an empty dictionary; the same holds for
                // FinalFilters, CustomIdFilters, CustomValueFilters, UserFilters and
                // ParameterValues below.
                return commonFilters ?? DictionaryExtensions.Empty<string, IList<FilterValue>>();
            }
            set
            {
                commonFilters = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<string, IList<FilterValue>> finalFilters;

        /// <summary>
        /// Keys: DrillDown name; Final filter value.
        /// </summary>
        public ReadOnlyDictionary<string, IList<FilterValue>> FinalFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return finalFilters ?? DictionaryExtensions.Empty<string, IList<FilterValue>>();
            }
            set
            {
                finalFilters = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> customIdFilters;

        public ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> CustomIdFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Keyed by drill-down key rather than by name. GetProcesses reads the keys of this
                // dictionary and of CustomValueFilters to find process-based filters.
                return customIdFilters ?? Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>();
            }
            set
            {
                customIdFilters = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> customValueFilters;

        public ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> CustomValueFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return customValueFilters ?? Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>();
            }
            set
            {
                customValueFilters = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyUserFilterValues userFilters;

        public ReadOnlyUserFilterValues UserFilters
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return userFilters ?? ReadOnlyUserFilterValues.Empty;
            }
            set
            {
                userFilters = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<Guid, object> parameterValues;

        /// <summary>
        /// Keyed by parameter Guid; ToLogString formats each entry through its log context. This is
        /// copied by the copy constructor whether or not deepCopy is set.
        /// </summary>
        public ReadOnlyDictionary<Guid, object> ParameterValues
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return parameterValues ?? DictionaryExtensions.Empty<Guid, object>();
            }
            set
            {
                parameterValues = value;
            }
        }

        public GeoParameters GeoParameters { get; set; }

        /// <summary>
        /// The map view a map or pin layer request reads (GeoProvider), or null.
        /// </summary>
        public MapSettings MapSettings { get; set; }

        /// <summary>
        /// Tests the Totals bit of the flags value, so it stays true when other bits are also set.
        /// </summary>
        public bool CalculateTotals => (CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals;

        /// <summary>
        /// Needs both the Others bit and a drill-down filter. For example, a mode of Totals
        /// combined with Others and no DrillDownFilter gives CalculateTotals true but ShowOthers
        /// false.
        /// </summary>
        public bool ShowOthers => (CalculateTotalsMode & CalculateTotalsMode.Others) == CalculateTotalsMode.Others && DrillDownFilter != null;

        public string SapBwToken { get; set; }

        public int MaxNumberOfRows { get; set; }

        /// <summary>
        /// Returns the column's own interval when the column is given and its interval is set and
        /// valid. In every other case, including a null column, it returns the query-wide
        /// TimeInterval.
        /// </summary>
        public DateTimeInterval GetTimeInterval(ColumnAggregation column)
        {
            if (column == null || column.TimeInterval.IsNullOrInvalid())
            {
                return TimeInterval;
            }

            return column.TimeInterval;
        }

        /// <summary>
        /// Only plain results are checked; the metrics inside metric groups are not.
        /// </summary>
        /// <summary>
        /// The series that places the pins of a pin layer request; Single throws unless exactly one
        /// series has pin options.
        /// </summary>
        public ColumnAggregation GetGeoPinSeries()
        {
            // Searches only the top-level Series, which includes metric group columns themselves
            // but not the metrics nested inside them.
            return Series.Single(item => item.GeoOptions.HasValue);
        }

        /// <summary>
        /// Only Results is searched, so sub-aggregations on metric group columns or on metrics
        /// inside groups do not count.
        /// </summary>
        public bool HasSubAggregations()
        {
            return Results.Any(item => item.SubAggregations.Any());
        }

        /// <summary>
        /// Builds one child parameter set for each metric group not marked Fake, holding that
        /// group's metrics. The query is deferred, so Expand runs, and can throw, only when the
        /// result is enumerated, and it runs again on each enumeration.
        /// </summary>
        public IEnumerable<Tuple<MetricGroupColumn, ReaderParameters>> ExpandByMetricGroups()
        {
            return MetricGroups
                .Where(item => !item.Fake)
                .Select(item => new
                {
                    item = item,
                    @params = Expand(item.Metrics, item.Name, byMetricGroup: true),
                })
                .Select(a => Tuple.Create(a.item, a.@params));
        }

        /// <summary>
        /// Flattens the metrics of all non-fake groups and groups them by series name, producing
        /// one child parameter set per distinct name. For example, groups A with metrics x and y
        /// and B with metric x give "x" with both x metrics and "y" with one metric. The query is
        /// deferred like ExpandByMetricGroups.
        /// </summary>
        public IEnumerable<Tuple<string, ReaderParameters>> ExpandBySeries()
        {
            return MetricGroups
                .Where(metricGroup => !metricGroup.Fake)
                .SelectMany(metricGroup => metricGroup.Metrics, (metricGroup, series) => new { metricGroup, series })
                .GroupBy(a => a.series.Name, a => a.series)
                .Select(groups => new
                {
                    groups = groups,
                    @params = Expand(groups, groups.Key, byMetricGroup: false),
                })
                .Select(a => Tuple.Create(a.groups.Key, a.@params));
        }

        /// <summary>
        /// Returns true only when no two columns among the drill-downs and Results share an Index.
        /// HashSet.Add returns false on a repeat, and All stops at the first false. For example,
        /// indexes 0, 1, 1 give false, and an empty query gives true.
        /// </summary>
        public bool HasColumnIndex()
        {
            // Cast throws if a drill-down is not a ReaderColumn. Metrics nested inside metric
            // groups are not checked.
            var indexes = DrillDowns.Cast<ReaderColumn>().Concat(Results)
                .Select(item => item.Index);

            var hash = new HashSet<int>();

            return indexes.All(item => hash.Add(item));
        }

        /// <summary>
        /// Swaps the filter's drill-down for the drill-down of the same name from DrillDowns, so
        /// the filter refers to the instance configured on this query. If there is no filter, or no
        /// drill-down with that name, nothing changes.
        /// </summary>
        public void NormalizeDrillDownFilter()
        {
            if (DrillDownFilter != null)
            {
                ColumnScopeDrillDown columnScopeDrillDown = DrillDowns.GetItemOrDefault(DrillDownFilter.DrillDown.Name);
                if (columnScopeDrillDown != null) 
                {
                    DrillDownFilter = DrillDownFilter.WithDrillDown(columnScopeDrillDown);
                }
            }
        }

        #region Non-public members

        /// <summary>
        /// Creates a child parameter set for one metric group or one metric name. The child starts
        /// as a shallow copy of this instance and then takes the query shape set in the initializer
        /// below.
        /// </summary>
        private ReaderParameters Expand(IEnumerable<ColumnAggregation> series, string name, bool byMetricGroup)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            // Together the two checks allow only a query with no ObjectId. If the first check
            // passes, ObjectId is either absent or a translation table, and the second check
            // rejects the translation table.
            if (!UseMetricReaders)
            {
                throw new InvalidOperationException($"{nameof(UseMetricReaders)} is \"{false}\".");
            }

            if (IsTranslationTableQuery)
            {
                throw new InvalidOperationException($"{nameof(IsTranslationTableQuery)} is \"{true}\"");
            }

            // For example, a ComponentName of Chart1 and a group named Revenue give Chart1 (Metric
            // Group = "Revenue"); by series the same name gives Chart1 (Metric = "Revenue").
            string namePattern = byMetricGroup
                ? "{0} (Metric Group = \"{1}\")"
                : "{0} (Metric = \"{1}\")";

            // Uses the shallow copy constructor, so the source, connection, calendar, general
            // settings and ParameterValues come from this instance. Every property below is set
            // explicitly. Sorting, ProcessFilters, GeoParameters and MapSettings are left unset,
            // so Sorting and ProcessFilters read back empty. Paging is reset to new options, and
            // totals, subtotals, row counts and show-all options are turned off. The drill-down
            // named "Metric Name" is removed. When expanding by group, each metric is copied with
            // IsPercentileRank cleared; when expanding by series, the metric objects are shared as
            // they are.
            ReaderParameters @params = new ReaderParameters(this)
            {
                ComponentName = string.Format(namePattern, ComponentName, name),
                AllowNullsInDimensionValues = AllowNullsInDimensionValues,
                UseFullJoinForResults = UseFullJoinForResults,
                Series = byMetricGroup
                    ? series
                        .Select(item => new ColumnAggregation(item)
                        {
                            IsPercentileRank = false
                        })
                        .ToReadOnlyList()
                    : series
                        .ToReadOnlyList(),
                DrillDowns = DrillDownReadOnlyCollection.Create(DrillDowns
                    .Where(item => item.Name != "Metric Name")),
                FirstChartDrillDown = FirstChartDrillDown,
                Paging = new PagingOptions(),
                DrillDownFilter = DrillDownFilter,
                MetricIdForDrillDownToRecords = MetricIdForDrillDownToRecords,
                DisplayRecordsOnLatestLevel = DisplayRecordsOnLatestLevel,
                FlatResult = FlatResult,
                TimeColumnName = TimeColumnName,
                ShowAllTimeIntervals = default(EShowAllTimeIntervals),
                ShowAllDimensionValues = ShowAllDimensionValues.No,
                CalculateSubTotals = false,
                CalculateTotalsMode = CalculateTotalsMode.None,
                CalculateRowCountMode = CalculateRowCountMode.None,
                TimeInterval = TimeInterval,
                CommonFilters = CommonFilters,
                FinalFilters = FinalFilters,
                CustomIdFilters = CustomIdFilters,
                CustomValueFilters = CustomValueFilters,
                UserFilters = UserFilters,
            };

            return @params;
        }

        #endregion Non-public members

        #region Comparaion

        /// <summary>
        /// Gets all processes that are part of current <see cref="ReaderParameters"/>.
        /// This method can be used to load all processes
        /// once for executing query and cache processes in the <see cref="ReaderParameters"/>.
        /// This will avoid multiple reload of processes from the project.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetProcesses(bool drilldowns = true, bool seriesFilters = true,
            bool seriesProcessFilters = true, bool filters = true, bool processFilters = true, bool drilldownFilter = true)
        {
            // The set keeps each process id once, even when several parts of the query use the
            // same process. The result has no defined order.
            var result = new HashSet<ObjectId>();

            if (drilldowns)
            {
                var drilldownProcesses = DrillDowns.Where(item => item.Key.IsProcess).Select(item => item.Key.ProcessId);
                result.Add(drilldownProcesses);
            }

            if (seriesFilters || seriesProcessFilters)
            {
                // Declared as null first so that handleSeries can call itself through
                // handleAllSeries. The recursion follows metric groups into their Metrics to any
                // depth.
                Action<ColumnAggregation> handleSeries = null;

                Action<IEnumerable<ColumnAggregation>> handleAllSeries = items =>
                {
                    foreach (ColumnAggregation series in items)
                    {
                        handleSeries(series);
                    }
                };

                handleSeries = series =>
                {
                    if (seriesFilters)
                    {
                        var serieFilterProcesses = series.Filters.Where(item => item.Key.IsProcess).Select(item => item.Key.ProcessId);
                        result.Add(serieFilterProcesses);
                    }

                    if (seriesProcessFilters)
                    {
                        foreach (var process in series.ProcessFilters)
                        {
                            result.Add(process.ObjectId);
                        }
                    }

                    // After its own filters are handled, a metric group is expanded, so filters on
                    // the metrics inside it are collected too.
                    if (series is MetricGroupColumn metricGroupColumn)
                    {
                        handleAllSeries(metricGroupColumn.Metrics);
                    }
                };

                handleAllSeries(Series);
            }

            if (filters)
            {
                // Collects the process ids of the keys of both custom filter dictionaries; the
                // filter values themselves are not inspected.
                var filterProcesses = CustomIdFilters.Keys.Concat(CustomValueFilters.Keys).Where(item => item.IsProcess).Select(item => item.ProcessId);
                result.Add(filterProcesses);
            }

            if (processFilters)
            {
                foreach (var process in ProcessFilters)
                {
                    result.Add(process.ObjectId);
                }
            }

            // The drill-down filter adds at most one id, from its drill-down's key.
            if (drilldownFilter && DrillDownFilter != null)
            {
                if (DrillDownFilter.DrillDown.Key.IsProcess)
                {
                    result.Add(DrillDownFilter.DrillDown.Key.ProcessId);
                }
            }

            return result;
        }

        #endregion Comparaion

        #region String Representation

        /// <summary>
        /// Builds a log text through LogBuilder from the request's settings, in a fixed order. The
        /// project is optional; without it, the swimlane and instance filter expressions are left
        /// out and geo layers are shown only by their Guid.
        /// </summary>
        public string ToLogString(Project project = null)
        {
            var context = new ReaderParametersLogContext(this, project);

            var builder = LogBuilder.Create(context);

            builder.Required("Project", SourceId);
            builder.Required("Connection", ConnectionInformation);
            builder.Value(nameof(Calendar), Calendar);
            builder.Value(nameof(ObjectId), ObjectId);
            builder.Value(nameof(ComponentName), ComponentName);
            builder.Value(nameof(DoNotCache), DoNotCache);
            builder.Value(nameof(Locale), Locale);
            builder.Value(nameof(IsTransposingDisabled), IsTransposingDisabled);  // Default is false.
            // The mode is passed with the condition that it differs from Single, unlike the plain
            // value calls above.
            builder.Value(nameof(SingleQueryOptimizationMode), SingleQueryOptimizationMode != SingleQueryOptimizationMode.Single, SingleQueryOptimizationMode);
            builder.Value(nameof(CustomCalendar), CustomCalendar, item => item.Name);
            builder.Value(nameof(AllowNullsInDimensionValues), AllowNullsInDimensionValues);
            // EmptyDimensionValue is passed with a condition that is true only when nulls are
            // allowed and the value differs from DefaultEmptyDimensionValue.
            builder.Value(nameof(EmptyDimensionValue), AllowNullsInDimensionValues && EmptyDimensionValue != DefaultEmptyDimensionValue, EmptyDimensionValue);
            builder.Value(nameof(UseFullJoinForResults), UseFullJoinForResults);
            builder.Value(nameof(ShowAllTimeIntervals), ShowAllTimeIntervals);
            builder.Value(nameof(ShowAllDimensionValues), ShowAllDimensionValues);
            builder.Value(nameof(CalculateSubTotals), CalculateSubTotals);
            builder.Value(nameof(CalculateTotalsMode), CalculateTotalsMode);
            builder.Value(nameof(CalculateRowCountMode), CalculateRowCountMode);
            builder.Value(nameof(IsScatter), IsScatter);
            builder.Value(nameof(FirstChartDrillDown), FirstChartDrillDown);
            builder.Value(nameof(DisplayRecordsOnLatestLevel), DisplayRecordsOnLatestLevel);
            builder.Value(nameof(MetricIdForDrillDownToRecords), MetricIdForDrillDownToRecords);
            builder.Value(nameof(FlatResult), FlatResult);
            builder.Value(nameof(TimeColumnName), TimeColumnName);
            builder.Value(nameof(Source), Source);
            builder.Value(nameof(TimeInterval), TimeInterval, value => value.ToLogString());
            builder.Value(nameof(Paging), Paging);
            builder.Collection(nameof(DrillDowns), DrillDowns, item => item.ToLogString(builder));
            builder.Collection(nameof(Series), Series, item => item.ToLogString(builder));
            builder.Dictionary(nameof(Sorting), Sorting, item => item.Name);
            // The formatter ignores its argument and reads the DrillDownFilter property directly,
            // writing the filter type, its count, the drill-down name and the ordering column
            // name.
            builder.Value(nameof(DrillDownFilter), DrillDownFilter, item => $"{DrillDownFilter.FilterType}({DrillDownFilter.Count}) \"{DrillDownFilter.DrillDown.Name}\" By \"{DrillDownFilter.OrderBy.Name}\"");
            builder.Collection(nameof(ProcessFilters), ProcessFilters, item => item.ToLogString(builder), false);
            builder.ValueFilters(nameof(CommonFilters), CommonFilters);
            builder.ValueFilters(nameof(FinalFilters), FinalFilters);
            builder.CustomFilters(builder.Context, nameof(CustomIdFilters), CustomIdFilters);
            builder.ValueFilters(nameof(CustomValueFilters), CustomValueFilters);
            // Both expression dictionaries are computed from the project by extension methods, so
            // they are produced only when a project is supplied.
            if (project != null)
            {
                builder.Dictionary(
                    "GetSwimlaneGroupsFilterExpressions",
                    this.GetSwimlaneGroupsFilterExpressions(project),
                    null,
                    item => item.ToExpressionString(builder.FormatProvider));

                builder.Dictionary(
                    "GetInstanceFiltersExpressions",
                    this.GetInstanceFiltersExpressions(project),
                    null,
                    item => item.ToExpressionString(builder.FormatProvider));
            }

            builder.MultiDictionary<UserFilterKey, IReadOnlyCollection<string>, string>(nameof(UserFilters), UserFilters);
            builder.Dictionary(nameof(ParameterValues), ParameterValues, item => builder.Context.FormatParameter(item.Key, item.Value));

            if (GeoParameters != null) 
            {
                builder.Append(nameof(GeoParameters) + ":", true);

                using (var indentItem = builder.Indent())
                {
                    // The layer table is read from the project only the first time a layer id is
                    // formatted. It is null when there is no project or the project has no Geo
                    // settings.
                    Lazy<IDictionary<Guid, GeoLayer>> layers = 
                        project?.Geo != null ? new Lazy<IDictionary<Guid, GeoLayer>>(() => GeoExtensions.GetLayers(project.Geo)) : null;
                    
                    // Falls back to the plain Guid text when there is no layer table or the id is
                    // not in it.
                    string formatLayer(Guid item) {
                        var layer = layers?.Value.GetValueOrDefault(item);
                        return layer == null ? item.ToString() : $"Name = {layer.Name}, Id = {layer.Id}";
                    }

                    builder.Dictionary(nameof(GeoParameters.DrillDowns), GeoParameters.DrillDowns, null,
                        value => $"Layer: {formatLayer(value.LayerId)}{(value.LinkByName ? ", ByName" : null)}");

                    builder.Value(nameof(GeoParameters.GeometryFilter), !GeoParameters.GeometryFilter.IsNullOrEmpty(), GeoParameters.GeometryFilter);
                    builder.Value(nameof(GeoParameters.ScaleFilter), GeoParameters.ScaleFilter);
                    builder.Dictionary(nameof(GeoParameters.LayerFilters), GeoParameters.LayerFilters, formatLayer);
                    builder.Value(nameof(GeoParameters.LayerId), GeoParameters.LayerId, formatLayer);
                    builder.Value(nameof(GeoParameters.AllShapes), GeoParameters.AllShapes);
                    builder.Value(nameof(GeoParameters.ZoomToData), GeoParameters.ZoomToData);
                    builder.Value(nameof(GeoParameters.ControlSize), GeoParameters.ControlSize);
                }
            }
            
            // The token property is written only when it is non-empty, and then only after it is
            // passed through the helper's SecureString.
            if (!string.IsNullOrEmpty(SapBwToken))
            {
                builder.Value(nameof(SapBwToken), SAPSSOHelper.SecureString(SapBwToken));
            }

            return builder.ToString();
        }

        #endregion

        #region EqualityComparer

        /// <summary>
        /// Gets the equality comparer for the <see cref="ReaderParameters"/>.
        /// </summary>
        /// <value>The equality comparer.</value>
        public static EqualityComparer<ReaderParameters> EqualityComparer { get; } = ReaderParametersComparers.ReaderParameters;

        #endregion
    }
}
