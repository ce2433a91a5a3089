using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing;

#pragma warning disable SIX5015 // DebuggerDisplay value is not correct
#pragma warning disable SIX5005 // Debugger attribute applied not correctly

/// <summary>
/// The object-based <see cref="IQueryParameters"/> implementation.
/// </summary>
[Serializable]
[DataContract(Namespace = "urn:ixbedor:insight:data-processing"), KnownType(typeof(QueryDrillDown)), KnownType(typeof(QuerySeries))]
public sealed class ObjectQueryParameters : IQueryParameters
{
#region Fields

    /// <summary>
    /// Storage for the <see cref="ComponentName"/> property.
    /// </summary>
    [DataMember(Name = "ComponentName", EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? componentName;

    /// <summary>
    /// Storage for the <see cref="Locale"/> property.
    /// </summary>
    [DataMember(Name = "Locale", EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? locale;

    /// <summary>
    /// Storage for the <see cref="EmptyDimensionValue"/> property.
    /// </summary>
    [DataMember(Name = "EmptyDimensionValue"), DefaultValue("Undefined")]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? emptyDimensionValue;

    /// <summary>
    /// Storage for the <see cref="MetricIntervalOptions"/> property.
    /// </summary>
    [DataMember(Name = "MetricIntervalOptions", EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MetricIntervalOptions? metricIntervalOptions;

    /// <summary>
    /// Storage for the <see cref="TimeDimensionId"/> property.
    /// </summary>
    [DataMember(Name = "TimeDimensionId", EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? timeDimensionId;

    /// <summary>
    /// Gets the process filters.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public ItemCollection<ProcessReaderParameters> ProcessFilters { get; private set; } = new ();

    /// <summary>
    /// Gets the process filter values.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public ProcessFilterValuesCollection ProcessFilterValues { get; private set; } = new ();

    /// <summary>
    /// Gets the process filter field links.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public ItemDictionary<ObjectId, ItemDictionary<string, string>> ProcessFilterFieldLinks { get; private set; } = new ();

#pragma warning restore SIX5005 // Debugger attribute applied not correctly
#pragma warning restore SIX5015 // DebuggerDisplay value is not correct

#endregion

#region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectQueryParameters"/> class.
    /// </summary>
    public ObjectQueryParameters() : base()
    {
        // Matches the DefaultValue on the field and the "Undefined" check in ToLogString. The
        // getter alone would return an empty string for a null field.
        EmptyDimensionValue = "Undefined";

        // Every collection is created here, so the copy constructor, which chains to this one,
        // only fills empty collections. No shown code assigns these private setters again.
        DrillDowns = new QueryDrillDownCollection();
        AllSerieses = new SeriesCollection();
        DimensionIdFilters = new ItemMultiDictionary<string, FilterValue>();
        FinalFilters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
        CustomIdFilters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
        CustomValueFilters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
        SwimlaneGroups = new QuerySwimlaneGroupCollection();
        ProcessFilterDefinitions = new QueryProcessFilterDefinitionCollection();
        UserFilters = new UserFilterValues();
        Parameters = new ItemDictionary<Guid, object>();
        OrderBy = new ItemOrderedDictionary<IQueryColumn, SortOptions>();
        OrderBySeries = new ItemDictionary<DrillDownKey, QuerySeries>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectQueryParameters"/>
    /// class with data copied from another instance.
    /// </summary>
    /// <param name="other">The instance to copy data from.</param>
    /// <param name="fullCopy">Whether to make a full copy of the data.</param>
    /// <param name="createSeries">Creates the copy of a series, or <see langword="null"/> for the default copy.</param>
    [ExcludeFromCodeCoverage]
    public ObjectQueryParameters(ObjectQueryParameters other, bool fullCopy = false, Func<QuerySeries, QuerySeries>? createSeries = null) : this()
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        // Always copied properties.

        SourceId = other.SourceId;
        // These settings are copied whatever fullCopy says. None of them holds a QuerySeries, so
        // none needs remapping through the series cache.
        ComponentName = other.ComponentName;
        IsTransposingDisabled = other.IsTransposingDisabled;
        Locale = other.Locale;
        Calendar = other.Calendar;
        CustomCalendar = other.CustomCalendar;
        AllowNullsInDimensionValues = other.AllowNullsInDimensionValues;
        UseFullJoinForResults = other.UseFullJoinForResults;
        EmptyDimensionValue = other.EmptyDimensionValue;
        TimeDimensionId = other.TimeDimensionId;
        DisplayRecordsOnLatestLevel = other.DisplayRecordsOnLatestLevel;
        MetricIdForDrillDownToRecords = other.MetricIdForDrillDownToRecords;
        // Adds the source entries into the empty dictionary made by this(), so the two instances
        // do not share one dictionary.
        Parameters.Add(other.Parameters);
        // Goes through the setter, which turns Default into null. A copied default value therefore
        // also leaves the field null and out of serialized data.
        MetricIntervalOptions = other.MetricIntervalOptions;

        // A partial copy stops here. ObjectId, TimeInterval, Paging, drill-downs, series, filters,
        // sorting and totals keep the empty values from this().
        if (fullCopy)
        {
            // The copier runs once per source series. ToDictionary keys by the source series, so a
            // series that appears twice in AllSerieses under QuerySeries equality throws
            // ArgumentException.
            createSeries ??= item => new QuerySeries(item, true);

            // Copy and retain object references because these elements
            // are repeated in collections.

            var seriesCache = other.AllSerieses.ToDictionary(item => item, createSeries);

            // The filter's series may be absent from AllSerieses. It still needs a cache entry, or
            // the lookup for DrillDownFilter below throws KeyNotFoundException. Its copy is not
            // added to AllSerieses.
            if (other.DrillDownFilter is not null && !seriesCache.ContainsKey(other.DrillDownFilter.Series)) {
                // If the series of the filter is missing from the collection, add it to the copy.
                var newSeries = createSeries(other.DrillDownFilter.Series);
                seriesCache.Add(other.DrillDownFilter.Series, newSeries);
            }

            // References must be copied from the same original object
            // because reference identity matters in these cases (otherwise
            // strong inconsistency appears in references).

            ObjectId = other.ObjectId;
            TimeInterval = other.TimeInterval;
            Paging = other.Paging;
            CalculateRowCountMode = other.CalculateRowCountMode;
            DrillDowns.AddRange(other.DrillDowns);
            // Keeps the source order and maps each series to its one copy, so AllSerieses,
            // DrillDownFilter and the sort keys all point at the same instances.
            AllSerieses.AddRange(other.AllSerieses.Select(item => seriesCache[item]));
            // Null stays null. Otherwise the filter is rebuilt around the copied series.
            DrillDownFilter = other.DrillDownFilter?.WithSeries(seriesCache[other.DrillDownFilter.Series]);
            CalculateSubTotals = other.CalculateSubTotals;
            CalculateTotalsMode = other.CalculateTotalsMode;
            ShowAllTimeIntervals = other.ShowAllTimeIntervals;
            ShowAllDimensionValues = other.ShowAllDimensionValues;
            DimensionIdFilters.AddRange(other.DimensionIdFilters);
            FinalFilters.AddRange(other.FinalFilters);
            CustomIdFilters.Add(other.CustomIdFilters);
            CustomValueFilters.Add(other.CustomValueFilters);
            SwimlaneGroups.Add(other.SwimlaneGroups);
            ProcessFilterDefinitions.Add(other.ProcessFilterDefinitions);
            ProcessFilters.Add(other.ProcessFilters);
            ProcessFilterValues.Add(other.ProcessFilterValues);
            ProcessFilterFieldLinks.Add(other.ProcessFilterFieldLinks);
            UserFilters.AddRange(other.UserFilters);
            // Only QuerySeries keys are remapped; other column kinds are kept as they are. A
            // series key missing from the cache throws KeyNotFoundException, so every sorted
            // series must be in AllSerieses or be the filter's series.
            OrderBy.AddRange(other.OrderBy.Select(item => item.Key is QuerySeries series
                ? Pair.Create<IQueryColumn, SortOptions>(seriesCache[series], item.Value)
                : item));
            // Keeps the DrillDownKey keys and swaps each value for its copy. The same cache rule
            // as OrderBy applies.
            OrderBySeries.AddRange(other.OrderBySeries.ChangeValue(item => seriesCache[item.Value]));
        }
    }

#endregion

#region Properties

    /// <inheritdoc />
    [DataMember]
    public SourceId SourceId { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public ObjectId? ObjectId { get; set; }

    /// <inheritdoc />
    public string ComponentName
    {
        // The field is null until set and is left out of serialized data while null. Readers
        // always get a string, which is empty when unset.
        [DebuggerStepThrough] get => componentName ?? string.Empty;
        set => componentName = value;
    }

    /// <inheritdoc />
    public bool IsTransposingDisabled { get; set; }

    /// <inheritdoc />
    public string Locale
    {
        [DebuggerStepThrough] get => locale ?? string.Empty;
        set => locale = value;
    }

    /// <inheritdoc />
    [DataMember]
    public CalendarOptions Calendar { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public CustomCalendar? CustomCalendar { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public bool AllowNullsInDimensionValues { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public bool UseFullJoinForResults { get; set; }

    /// <inheritdoc />
    public string EmptyDimensionValue
    {
        // A null field reads as an empty string, not "Undefined". Only the constructors supply
        // "Undefined".
        [DebuggerStepThrough] get => emptyDimensionValue ?? string.Empty;
        set => emptyDimensionValue = value;
    }

    /// <inheritdoc />
    [DataMember]
    public DateTimeRange TimeInterval { get; set; }

    /// <inheritdoc />
    public MetricIntervalOptions MetricIntervalOptions
    {
        // Default is stored as null so it is omitted from serialized data, and it reads back as
        // Default. Setting Default and then reading gives Default while the field stays null.
        [DebuggerStepThrough] get => metricIntervalOptions ?? MetricIntervalOptions.Default;
        set => metricIntervalOptions = value != MetricIntervalOptions.Default ? value : null;
    }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public PagingOptions Paging { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = true)]
    public CalculateRowCountMode CalculateRowCountMode { get; set; }

    /// <inheritdoc />
    [DataMember]
    public QueryDrillDownCollection DrillDowns { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public SeriesCollection AllSerieses { get; private set; }

    /// <inheritdoc />
    public IReadOnlyList<QuerySeries> Serieses => AllSerieses.SeriesesView;

    /// <inheritdoc />
    public IReadOnlyList<QuerySeries> MetricGroups => AllSerieses.MetricGroupsView;

    /// <inheritdoc />
    public string TimeDimensionId
    {
        [DebuggerStepThrough] get => timeDimensionId ?? string.Empty;
        set => timeDimensionId = value;
    }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public bool DisplayRecordsOnLatestLevel { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public ObjectId? MetricIdForDrillDownToRecords { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public TopBottomFilter? DrillDownFilter { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public bool CalculateSubTotals { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public CalculateTotalsMode CalculateTotalsMode { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public EShowAllTimeIntervals ShowAllTimeIntervals { get; set; }

    /// <inheritdoc />
    [DataMember(EmitDefaultValue = false)]
    public ShowAllDimensionValues ShowAllDimensionValues { get; set; }

    /// <inheritdoc />
    [DataMember]
    public ItemMultiDictionary<string, FilterValue> DimensionIdFilters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemMultiDictionary<DrillDownKey, FilterValue> FinalFilters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemMultiDictionary<DrillDownKey, FilterValue> CustomIdFilters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemMultiDictionary<DrillDownKey, FilterValue> CustomValueFilters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public QuerySwimlaneGroupCollection SwimlaneGroups { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public QueryProcessFilterDefinitionCollection ProcessFilterDefinitions { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public UserFilterValues UserFilters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemDictionary<Guid, object> Parameters { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemOrderedDictionary<IQueryColumn, SortOptions> OrderBy { get; private set; }

    /// <inheritdoc />
    [DataMember]
    public ItemDictionary<DrillDownKey, QuerySeries> OrderBySeries { get; private set; }

#endregion

#region Methods

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public string ToLogString(Project? project = null)
    {
        // The context carries the optional project and reaches each nested ToLogString through
        // log.
        var context = new QueryParametersLogContext(this, project);
        var log = LogBuilder.Create(context);

        // High level details.

        log.Value(nameof(ComponentName), ComponentName)
           .Value(nameof(ObjectId), ObjectId)
           .Required("Project", SourceId);

        // EmptyDimensionValue is paired with a condition that is true only when nulls are allowed
        // and the value is not "Undefined". The two record-query entries are paired with
        // IsRecordQuery. Take a filter with Count 10 on drill-down key "Region", by series
        // "Revenue", with values 1 and 2: it reads {FilterType}(10) "Region" By "Revenue" with 1,
        // 2.
        log.Required("Connection", SourceId.DeployInformation())
           .Value(nameof(Locale), Locale)
           .Required(nameof(Calendar), Calendar)
           .Value(nameof(CustomCalendar), CustomCalendar, item => item.Name)
           .Value(nameof(AllowNullsInDimensionValues), AllowNullsInDimensionValues)
           .Value(nameof(EmptyDimensionValue), AllowNullsInDimensionValues && EmptyDimensionValue != "Undefined", EmptyDimensionValue)
           .Value(nameof(UseFullJoinForResults), UseFullJoinForResults)
           .Value(nameof(TimeInterval), TimeInterval)
           .Value($"{nameof(MetricIntervalOptions)}.{nameof(MetricIntervalOptions.MovingAverage)}", MetricIntervalOptions.MovingAverage)
           .Value($"{nameof(MetricIntervalOptions)}.{nameof(MetricIntervalOptions.SummaryType)}", MetricIntervalOptions.SummaryType)
           .Value(nameof(Paging), Paging)
           .Value(nameof(CalculateRowCountMode), CalculateRowCountMode)
           .Collection(nameof(DrillDowns), DrillDowns, item => item.ToLogString(log))
           .Collection(nameof(AllSerieses), AllSerieses, item => item.ToLogString(log))
           .Value(nameof(TimeDimensionId), TimeDimensionId)
           .Value(nameof(DisplayRecordsOnLatestLevel), this.IsRecordQuery() && DisplayRecordsOnLatestLevel, DisplayRecordsOnLatestLevel)
           .Value(nameof(MetricIdForDrillDownToRecords), this.IsRecordQuery() && MetricIdForDrillDownToRecords.HasValue, MetricIdForDrillDownToRecords)
           .Value(nameof(DrillDownFilter), DrillDownFilter, item => $"{DrillDownFilter.FilterType}({DrillDownFilter.Count}) \"{DrillDownFilter.DrillDown.Key}\" By \"{DrillDownFilter.Series.Name}\"{(DrillDownFilter.HasValues ? " with " + string.Join(", ", DrillDownFilter.Values) : string.Empty)}")
           .Value(nameof(CalculateSubTotals), CalculateSubTotals)
           .Value(nameof(CalculateTotalsMode), CalculateTotalsMode)
           .Value(nameof(ShowAllTimeIntervals), ShowAllTimeIntervals)
           .Value(nameof(ShowAllDimensionValues), ShowAllDimensionValues)
           .Dictionary(nameof(OrderBy), OrderBy)
           .Dictionary(nameof(OrderBySeries), OrderBySeries)
           .ValueFilters(nameof(DimensionIdFilters), DimensionIdFilters)
           .ValueFilters(nameof(FinalFilters), FinalFilters)
           .ValueFilters(nameof(CustomIdFilters), CustomIdFilters)
           .ValueFilters(nameof(CustomValueFilters), CustomValueFilters)
           .Collection(nameof(SwimlaneGroups), SwimlaneGroups, item => item.ToLogString(log))
           .Collection(nameof(ProcessFilterDefinitions), ProcessFilterDefinitions, item => item.ToLogString(log))
           .MultiDictionary<UserFilterKey, ItemHashSet<string>, string>(nameof(UserFilters), UserFilters)
           .Dictionary(nameof(Parameters), Parameters, item => log.Context.FormatParameter(item.Key, item.Value))
           .Collection(nameof(ProcessFilters), ProcessFilters, item => item.ToLogString(log), false)
           .Collection(nameof(ProcessFilterValues), ProcessFilterValues, item => item.ToLogString(log.WithContext<DataProcessingLogContext>(log.Context)), false);

        return log.ToString();
    }

    /// <inheritdoc />
    /// <remarks>It returns a simplified text representation where:
    /// <list type="table">
    /// <item>
    /// <term>{ComponentName}</term>
    /// <description>If <see cref="ObjectId"/> is <see langword="null"/>.</description>
    /// </item>
    /// <item>
    /// <term>{ObjectId} [{ComponentName}]</term>
    /// <description>If <see cref="ObjectId"/> is not <see langword="null"/>.</description>
    /// </item>
    /// </list>
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public override string ToString()
    {
        return ObjectId.HasValue
            ? $"{ObjectId} [{ComponentName}]"
            : ComponentName;
    }

#endregion

#region Interface IQueryParameters

    /// <inheritdoc cref="IQueryParameters.AllSerieses"/>
    [ExcludeFromCodeCoverage] ItemCollection<QuerySeries> IQueryParameters.AllSerieses => AllSerieses;

    /// <inheritdoc cref="IQueryParameters.Serieses"/>
    [ExcludeFromCodeCoverage] IReadOnlyList<QuerySeries> IQueryParameters.Serieses => Serieses;

#endregion

#region Nested types

    /// <summary>
    /// Keeps every series in the main list and also in one of two child lists, chosen by
    /// IsMetricGroup. Each child list follows the main list's relative order. The outer Serieses
    /// and MetricGroups properties expose the child lists through live read-only views.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
    public sealed class SeriesCollection : ItemCollection<QuerySeries>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SeriesCollection"/> class.
        /// </summary>
        internal SeriesCollection() : base()
        {
            // The views wrap these exact list instances, so the lists are cleared and refilled but
            // never replaced.
            Serieses = new Collection<QuerySeries>();
            MetricGroups = new Collection<QuerySeries>();
            SeriesesView = new ReadOnlyCollection<QuerySeries>(Serieses);
            MetricGroupsView = new ReadOnlyCollection<QuerySeries>(MetricGroups);
        }

        /// <summary>
        /// Gets the collection of <i>regular</i> series in the collection.
        /// </summary>
        private Collection<QuerySeries> Serieses { get; }

        /// <summary>
        /// Gets the collection of <i>metric group</i> series in the collection.
        /// </summary>
        private Collection<QuerySeries> MetricGroups { get; }

        /// <summary>
        /// Gets a read-only view of <see cref="Serieses"/> that reflects any
        /// changes in that collection.
        /// </summary>
        internal IReadOnlyList<QuerySeries> SeriesesView { get; }

        /// <summary>
        /// Gets a read-only view of <see cref="MetricGroups"/> that reflects
        /// any changes in that collection.
        /// </summary>
        internal IReadOnlyList<QuerySeries> MetricGroupsView { get; }

        /// <summary>
        /// Gets the collection for the specified item. It depends on whether
        /// the item is a <i>metric group</i> or a <i>regular</i> series.
        /// </summary>
        /// <param name="item">The query series.</param>
        /// <returns>Either <see cref="Serieses"/> or <see cref="MetricGroups"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        private IList<QuerySeries> Collection(QuerySeries item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // The group is read when the item is placed. A series whose IsMetricGroup changes
            // later stays in its old list until a rebuild.
            return item.IsMetricGroup ? MetricGroups : Serieses;
        }

        /// <summary>
        /// Rebuilds the children collections out of this instance.
        /// </summary>
        private void RebuildChildren()
        {
            // Refills from Items in their current order, so each child list keeps the main list's
            // relative order.
            Serieses.Clear();
            MetricGroups.Clear();

            foreach (var item in Items)
                Collection(item).Add(item);
        }

        /// <summary>
        /// The base insert runs first, so Items already holds the new item when RebuildChildren
        /// reads it.
        /// </summary>
        protected override void InsertItem(int index, QuerySeries item)
        {
            base.InsertItem(index, item);

            if (index == Count)
            {
                // This collection only appends to the level collection and,
                // doing so, retains the order because the index of the added
                // element is the same as the highest index of the series.

                Collection(item).Add(item);
            }
            else
            {
                // Otherwise a child collection is built out of this one.

                RebuildChildren();
            }
        }

        protected override void RemoveItem(int index)
        {
            // Read before the base removal, after which the index points at the next item or is
            // out of range.
            var item = Items[index];

            base.RemoveItem(index);

            // This collection only removes from the level collection and,
            // doing so, retains the order because the removed element is
            // the only one removed.

            Collection(item).Remove(item);
        }

        /// <summary>
        /// The old and new items may belong to different child lists and positions, so both lists
        /// are rebuilt from Items.
        /// </summary>
        protected override void SetItem(int index, QuerySeries item)
        {
            base.SetItem(index, item);

            // Rebuilds to ensure there are no inconsistencies.

            RebuildChildren();
        }
        /// <summary>
        /// Nothing is left in Items, so clearing both child lists is enough and no rebuild is
        /// needed.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            Serieses.Clear();
            MetricGroups.Clear();
        }
    }

#endregion
}
