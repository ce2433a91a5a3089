using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Represents a unique key for a metric result. Two metric keys are equal if their underlying metric database queries generate identical results.
    /// </summary>
    /// <remarks>
    /// * This class is immutable.
    /// * This class is not intended to be used as 1:1 equivalent of a database query itself.
    ///   For example, two queries for the same underlying database request with different "metric name" would produce two different results.
    /// * The methods that starts with <see cref="Change(Metric, IEnumerable{ColumnDrillDown}, IEnumerable{String}, DateTimeInterval, DateTimeDuration, IEnumerable{KeyValuePair{DrillDownKey, IReadOnlyList{FilterValue}}}, IEnumerable{ProcessReaderParameters}, Optional{HistoryOptions}, DateTimeDuration, Nullable{Boolean}, IReadOnlyDictionary{System.String, UserFilterKey}, Nullable{DrillDownFilterUsage}, Optional{Nullable{ESummaryType}}, Nullable{Boolean}, Nullable{Boolean})"/> (e.g. <see cref="Change(Metric, IEnumerable{ColumnDrillDown}, IEnumerable{String}, DateTimeInterval, DateTimeDuration, IEnumerable{KeyValuePair{DrillDownKey, IReadOnlyList{FilterValue}}}, IEnumerable{ProcessReaderParameters}, Optional{HistoryOptions}, DateTimeDuration, Nullable{Boolean}, IReadOnlyDictionary{System.String, UserFilterKey}, Nullable{DrillDownFilterUsage}, Optional{Nullable{ESummaryType}}, Nullable{Boolean}, Nullable{Boolean})"/>, <see cref="IncludeDrillDownFilter"/>)
    ///   in this class create a new instance with modified parameters from "this" instance.
    /// </remarks>
    internal sealed class MetricResultKey : IEquatable<MetricResultKey>
    {
        private static readonly IReadOnlyDictionary<String, UserFilterKey> EmptyUserFilters = Sequence.EmptyReadOnlyDictionary<String, UserFilterKey>();

        /// <summary>
        /// Creates a new instnace.
        /// </summary>
        /// <exception cref="ArgumentNullException">Argument <paramref name="metric"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The <see cref="TypeUtilsExtensions.IsNullOrInvalid(DateTimeInterval)"/> method returns <c>true</c> for a <paramref name="original"/>.</exception>
        public MetricResultKey(Metric metric, IEnumerable<ColumnDrillDown> drilldowns, IEnumerable<String> dimensions, CalendarOptions calendar, DateTimeInterval original, IEnumerable<KeyValuePair<DrillDownKey, IReadOnlyList<FilterValue>>> filters = null, IEnumerable<ProcessReaderParameters> processFilters = null, IReadOnlyDictionary<String, UserFilterKey> userFilters = null, HistoryOptions history = null, DateTimeDuration movingAverage = null, DrillDownFilterUsage drillDownFilterUsage = DrillDownFilterUsage.None, Boolean isDrillDownFilter = false, ESummaryType? summaryType = null, Boolean isPercentileRank = false)
        {
            if (metric == null) { throw new ArgumentNullException(nameof(metric)); }
            if (original.IsNullOrInvalid()) { throw new ArgumentException(nameof(original) + "." + nameof(TypeUtilsExtensions.IsNullOrInvalid) + "()", nameof(original)); }
            // A drill-down filter flag is meaningless without a usage, so that combination is
            // rejected at construction. The same check guards the copy constructor.
            if (isDrillDownFilter && drillDownFilterUsage == DrillDownFilterUsage.None) { throw new ArgumentException(nameof(isDrillDownFilter) + " && " + nameof(drillDownFilterUsage) + " == " + nameof(DrillDownFilterUsage) + "." + nameof(DrillDownFilterUsage.None), nameof(isDrillDownFilter)); }

            Metric = metric;
            ObjectMetadata = MetadataService.GetMetric(Metric);
            Kind = Metric.Kind();
            DrillDowns = CreateDrillDowns(drilldowns);
            Dimensions = CreateDimensions(dimensions);
            CalendarOptions = calendar;
            OriginalInterval = original;
            UserDefinedInterval = null;
            // Filters and process filters are copied into new collections, so later changes to the
            // caller's sequences do not change this key or its hash.
            Filters = filters?.ToDictionary().AsReadOnlyDictionary() ?? Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>();
            ProcessFilters = processFilters?.ToList().AsReadOnlyList() ?? Sequence.EmptyReadOnlyList<ProcessReaderParameters>();
            // A shared empty dictionary stands in for null, so the properties are never null.
            UserFilters = userFilters ?? EmptyUserFilters;
            History = history;
            MovingAverage = GetDateTimeDuration(movingAverage);
            ApplyMovingAverage = MovingAverage != null;
            DrillDownFilterUsage = drillDownFilterUsage;
            IsDrillDownFilter = isDrillDownFilter;
            SummaryType = summaryType;
            IsSummaryTypeTemporary = false;
            IsPercentileRank = isPercentileRank;

            // The calculated interval is derived from the fields assigned above, so this call must
            // stay after them.
            CalculatedInterval = this.CalculateInterval();
            // The hash is computed on first use and cached. This is sound only because every field
            // the comparer reads is fixed at construction. CalendarOptions has a setter, but the
            // comparer does not read it, so changing it never alters equality or the cached hash.
            // The Lazy is thread-safe, so concurrent first calls share a single computed value.
            // It is always the same number, so the result is unaffected.
            HashCode = new Lazy<Int32>(() => EqualityComparer.GetHashCode(this), isThreadSafe: true);
        }

        /// <summary>
        /// Creates a copy of <paramref name="other"/> with substituted parameters.
        /// </summary>
        /// <exception cref="ArgumentNullException">Argument <paramref name="other"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">The resulting drill down filter is set while the resulting <see cref="DrillDownFilterUsage"/> is <see cref="DrillDownFilterUsage.None"/>.</exception>
        private MetricResultKey(MetricResultKey other, Metric metric = null, IEnumerable<ColumnDrillDown> drilldowns = null, IEnumerable<String> dimensions = null, DateTimeInterval interval = null, IEnumerable<KeyValuePair<DrillDownKey, IReadOnlyList<FilterValue>>> filters = null, IEnumerable<ProcessReaderParameters> processFilters = null, IReadOnlyDictionary<String, UserFilterKey> userFilters = null, Optional<HistoryOptions> history = default(Optional<HistoryOptions>), DateTimeDuration movingAverage = null, Boolean? applyMovingAverage = null, DrillDownFilterUsage? drillDownFilterUsage = null, Boolean? isDrillDownFilter = null, Optional<ESummaryType?> summaryType = default(Optional<ESummaryType?>), Boolean? isSummaryTypeTemporary = null, Boolean? isPercentileRank = null)
        {
            if (other == null) { throw new ArgumentNullException(nameof(other)); }
            // The rule is checked on the merged values, so an unchanged flag from other combined
            // with a new usage of None is also rejected.
            var effectiveDrillDownFilterUsage = drillDownFilterUsage ?? other.DrillDownFilterUsage;
            var effectiveIsDrillDownFilter = isDrillDownFilter ?? other.IsDrillDownFilter;
            if (effectiveIsDrillDownFilter && effectiveDrillDownFilterUsage == DrillDownFilterUsage.None) { throw new ArgumentException("effectiveIsDrillDownfilter && effectiveDrillDownFilterUsage == DrillDownFilterUsage.None", nameof(isDrillDownFilter)); }

            Metric = metric ?? other.Metric;
            ObjectMetadata = MetadataService.GetMetric(Metric);
            // Kind is recomputed only when a new metric is given. Otherwise it is copied, which
            // avoids calling Kind() again on the same metric.
            Kind = metric != null ? metric.Kind() : other.Kind;
            DrillDowns = CreateDrillDowns(drilldowns ?? other.DrillDowns);
            Dimensions = CreateDimensions(dimensions ?? other.Dimensions);
            CalendarOptions = other.CalendarOptions;
            OriginalInterval = other.OriginalInterval;
            Filters = filters?.ToDictionary().AsReadOnlyDictionary() ?? other.Filters;
            ProcessFilters = processFilters?.ToList().AsReadOnlyList() ?? other.ProcessFilters;
            UserFilters = userFilters ?? other.UserFilters;
            // Optional distinguishes "not given" from an explicit null. Passing
            // (HistoryOptions)null removes history, while default keeps the other key's value.
            History = history.GetValueOrDefault(other.History);
            MovingAverage = GetDateTimeDuration(movingAverage ?? other.MovingAverage);
            // The moving-average flag can only be true while a non-empty duration exists. Passing
            // an empty duration therefore clears both the duration and the flag, whatever
            // applyMovingAverage asks for.
            ApplyMovingAverage = MovingAverage != null && (applyMovingAverage ?? other.ApplyMovingAverage);
            DrillDownFilterUsage = effectiveDrillDownFilterUsage;
            IsDrillDownFilter = effectiveIsDrillDownFilter;
            SummaryType = summaryType.GetValueOrDefault(other.SummaryType);
            IsSummaryTypeTemporary = isSummaryTypeTemporary ?? other.IsSummaryTypeTemporary;
            IsPercentileRank = isPercentileRank ?? other.IsPercentileRank;
            // An invalid or null interval means "keep the current user-defined interval", not
            // "clear it". Because of that, a user-defined interval can never be removed through
            // Change once it is set.
            UserDefinedInterval = !interval.IsNullOrInvalid() ? interval : other.UserDefinedInterval;

            // This must run after every other field is assigned, because CalculateInterval reads
            // this instance's state, including History. Moving it earlier would compute the
            // interval from unset fields.
            CalculatedInterval = this.CalculateInterval();
            HashCode = new Lazy<Int32>(() => EqualityComparer.GetHashCode(this), isThreadSafe: true);
        }

        #region Properties

        /// <summary>
        /// Gets a metric this instance represents.
        /// </summary>
        public Metric Metric { get; }

        /// <summary>
        /// Gets a metadata for a metric this instance represents.
        /// </summary>
        public MetricObjectMetadata ObjectMetadata { get; }

        /// <summary>
        /// Gets the metric kind.
        /// </summary>
        public MetricKind Kind { get; }

        /// <summary>
        /// Gets the columns to drill down by.
        /// </summary>
        public DrillDownReadOnlyCollection DrillDowns { get; }

        /// <summary>
        /// Gets the list of dimensions.
        /// </summary>
        public ReadOnlyHashSet<String> Dimensions { get; }

        /// <summary>
        /// Gets the <see cref="CalendarOptions"/>.
        /// </summary>
        public CalendarOptions CalendarOptions { get; set; }

        /// <summary>
        /// Gets the original interval.
        /// </summary>
        public DateTimeInterval OriginalInterval { get; }

        /// <summary>
        /// Gets the calculated interval defalt to the original when the <see cref="HistoryOptions"/> is being used.
        /// </summary>
        public DateTimeInterval CalculatedInterval { get; }

        /// <summary>
        /// Gets the user-defined interval to use.
        /// </summary>
        public DateTimeInterval UserDefinedInterval { get; }

        /// <summary>
        /// Gets the filters.
        /// </summary>
        public IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> Filters { get; }

        /// <summary>
        /// Gets the process filters.
        /// </summary>
        public IReadOnlyList<ProcessReaderParameters> ProcessFilters { get; }

        /// <summary>
        /// Gets the history options.
        /// </summary>
        public HistoryOptions History { get; }

        /// <summary>
        /// Gets the time to use to move origin for calculation of moving average.
        /// If <see cref="MovingAverage"/> is <c>null</c> then moving averages will not be calculated.
        /// </summary>
        public DateTimeDuration MovingAverage { get; }

        /// <summary>
        /// Specifies whether the moving average should be applied or not.
        /// </summary>
        public Boolean ApplyMovingAverage { get; }

        /// <summary>
        /// Gets the user filters.
        /// </summary>
        public IReadOnlyDictionary<String, UserFilterKey> UserFilters { get; }

        /// <summary>
        /// Gets a value indicating how to use filters on drill down values.
        /// </summary>
        public DrillDownFilterUsage DrillDownFilterUsage { get; }

        /// <summary>
        /// Gets a value indicating whether Drill Down Filters as Exclude or not.
        /// </summary>
        public Boolean IsDrillDownFilter { get; }

        /// <summary>
        /// Gets the summary type.
        /// </summary>
        public ESummaryType? SummaryType { get; }

        /// <summary>
        /// Gets a value indicating whether the summary type is temporary or not.
        /// </summary>
        public Boolean IsSummaryTypeTemporary { get; }

        /// <summary>
        /// Gets a value indicating whether this result is a percentile rank of other result.
        /// </summary>
        public Boolean IsPercentileRank { get; }

        /// <summary>
        /// Gets a value indicating whether drill down filter should be applied.
        /// The drill down filter should be added to the metric expression if the value is <c>true</c>.
        /// </summary>
        public Boolean ApplyDrillDownFilter => DrillDownFilterUsage != DrillDownFilterUsage.None;

        /// <summary>
        /// Gets the <see cref="UserDefinedInterval"/> or <see cref="CalculatedInterval"/> whichever is not <c>null</c>.
        /// </summary>
        public DateTimeInterval Interval => (UserDefinedInterval ?? CalculatedInterval).Clone();

        private Lazy<Int32> HashCode { get; }

        #endregion

        #region Change

        /// <summary>
        /// Removes <see cref="MetricResultKey.DrillDownFilterUsage"/>.
        /// </summary>
        public MetricResultKey RemoveDrillDownFilter()
        {
            // This returns the same instance when there is nothing to remove, which avoids
            // allocating an equal copy.
            if (ApplyDrillDownFilter)
            {
                // Change is called with a non-null usage, so the IsDrillDownFilter reset in Change
                // does not apply here. The copy always has the flag false.
                return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: default, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: DrillDownFilterUsage.None, summaryType: default, isSummaryTypeTemporary: null, isPercentileRank: null);
            }
            return this;
        }

        /// <summary>
        /// Removes <see cref="History"/>.
        /// </summary>
        public MetricResultKey RemoveHistory()
        {
            if (History != null)
            {
                return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: (HistoryOptions)null, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: null, summaryType: default, isSummaryTypeTemporary: null, isPercentileRank: null);
            }
            return this;
        }

        /// <summary>
        /// Creates a copy with either modified, or added <see cref="History"/>.
        /// </summary>
        public MetricResultKey ChangeHistory(DateTimeDuration shift = null, Boolean? delta = null, Boolean? deltaFromOriginal = null, Boolean? percent = null, Boolean? percentFromOriginal = null)
        {
            HistoryOptions value;
            if (History == null)
            {
                // Without existing history, a null or empty shift yields no history. Any delta or
                // percent flags passed in are then ignored.
                value = shift.IsNullOrEmpty() ? null : new HistoryOptions(shift.ToPeriod(), delta: delta ?? false, deltaFromOriginal: deltaFromOriginal ?? false, percent: percent ?? false, percentFromOriginal: percentFromOriginal ?? false);
            }
            else
            {
                // Values that are not given fall back to the current history. The period goes
                // through a duration and back so that the shift argument and the stored period
                // share one type.
                value = new HistoryOptions(
                    (shift ?? History.Period.ToDuration()).ToPeriod(),
                    delta ?? History.Delta,
                    deltaFromOriginal ?? History.DeltaFromOriginal,
                    percent ?? History.Percent,
                    percentFromOriginal ?? History.PercentFromOriginal
                );
            }

            // This is a reference comparison unless HistoryOptions overloads the operator. A
            // rebuilt but identical history may therefore still produce a new key.
            if (History != value)
            {
                return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: (Optional<HistoryOptions>)value, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: null, summaryType: default, isSummaryTypeTemporary: null, isPercentileRank: null);
            }
            return this;
        }

        /// <summary>
        /// Removes <see cref="SummaryType"/>.
        /// </summary>
        public MetricResultKey WithoutSummaryType()
        {
            if (SummaryType == null)
            {
                return this;
            }
            // Clearing the summary type also clears the temporary marker, so no key is left
            // temporary without a type.
            return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: default, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: null, summaryType: (Optional<ESummaryType?>)(ESummaryType?)null, isSummaryTypeTemporary: false);
        }

        /// <summary>
        /// Converts <see cref="SummaryType"/> to a temporary one.
        /// </summary>
        /// <exception cref="InvalidOperationException">The <see cref="SummaryType"/> is <c>null</c>.</exception>
        public MetricResultKey AsSummaryTypeTemporary()
        {
            // Only an existing summary type can be marked temporary.
            if (SummaryType == null) { throw new InvalidOperationException(nameof(SummaryType) + " == null"); }
            if (IsSummaryTypeTemporary) { return this; }
            return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: default, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: null, summaryType: default, isSummaryTypeTemporary: true);
        }

        /// <summary>
        /// Converts <see cref="IsPercentileRank"/> to <c>false</c>.
        /// </summary>
        public MetricResultKey WithoutPercentileRank()
        {
            if (IsPercentileRank == false) { return this; }
            return Change(metric: null, drilldowns: null, dimensions: null, interval: null, shift: null, filters: null, processFilters: null, history: default, movingAverage: null, applyMovingAverage: null, userFilters: null, drillDownFilterUsage: null, summaryType: default, isPercentileRank: false);
        }

        /// <summary>
        /// Returns a new instance with substituted parameters.
        /// </summary>
        /// <param name="metric">The <see cref="Metric"/> to use.</param>
        /// <param name="drilldowns">The <see cref="DrillDowns"/> to use.</param>
        /// <param name="dimensions">The <see cref="Dimensions"/> to use.</param>
        /// <param name="interval">The <see cref="UserDefinedInterval"/> to use.</param>
        /// <param name="shift">Not used.</param>
        /// <param name="filters">The <see cref="Filters"/> to use.</param>
        /// <param name="processFilters">The <see cref="ProcessFilters"/> to use.</param>
        /// <param name="history">The <see cref="History"/> to use.</param>
        /// <param name="movingAverage">The <see cref="MovingAverage"/> to use.</param>
        /// <param name="applyMovingAverage">The <see cref="ApplyMovingAverage"/> to use or <c>null</c> to keep the current value.</param>
        /// <param name="userFilters">The <see cref="UserFilters"/> to use or <c>null</c> to keep the current ones.</param>
        /// <param name="drillDownFilterUsage">The <see cref="DrillDownFilterUsage"/> to use.</param>
        /// <param name="summaryType">The <see cref="SummaryType"/> to use.</param>
        /// <param name="isSummaryTypeTemporary">The <see cref="IsSummaryTypeTemporary"/> to use.</param>
        /// <param name="isPercentileRank">The <see cref="IsPercentileRank"/> to use.</param>
        public MetricResultKey Change(Metric metric = null, IEnumerable<ColumnDrillDown> drilldowns = null, IEnumerable<String> dimensions = null, DateTimeInterval interval = null, DateTimeDuration shift = null, IEnumerable<KeyValuePair<DrillDownKey, IReadOnlyList<FilterValue>>> filters = null, IEnumerable<ProcessReaderParameters> processFilters = null, Optional<HistoryOptions> history = default(Optional<HistoryOptions>), DateTimeDuration movingAverage = null, Boolean? applyMovingAverage = null, IReadOnlyDictionary<String, UserFilterKey> userFilters = null, DrillDownFilterUsage? drillDownFilterUsage = null, Optional<ESummaryType?> summaryType = default(Optional<ESummaryType?>), Boolean? isSummaryTypeTemporary = null, Boolean? isPercentileRank = null)
        {
            var effectiveDrillDownFilterUsage = drillDownFilterUsage;
            // A caller may leave the usage unspecified on a key whose IsDrillDownFilter is true.
            // In that case the usage is forced to None, because the flag is cleared below and the
            // filter usage must not outlive it. For example, a key with usage Exclude and the flag
            // set becomes a copy with usage None and the flag false.
            if (drillDownFilterUsage == null && IsDrillDownFilter) { effectiveDrillDownFilterUsage = DrillDownFilterUsage.None; }
            // isDrillDownFilter is always passed as false here, so every copy made through Change
            // drops the drill-down filter flag. Together with the usage reset above, this keeps
            // the constructor's rule intact: a key with the flag set never has a usage of None.
            return new MetricResultKey(this, metric, drilldowns, dimensions, interval, filters, processFilters, userFilters, history, movingAverage, applyMovingAverage, effectiveDrillDownFilterUsage, false, summaryType, isSummaryTypeTemporary, isPercentileRank);
        }

        #endregion

        #region Equality

        /// <summary>
        /// These are the members that define equality. CalendarOptions, OriginalInterval and
        /// CalculatedInterval are not listed on their own; Interval, the user-defined interval or
        /// else the calculated one, stands in for them. Two keys for the same metric object with
        /// different Metric instances compare equal when ObjectId matches. IsDrillDownFilter is not
        /// compared, so two keys that differ only in that flag are equal.
        /// </summary>
        private static IEqualityComparer<MetricResultKey> EqualityComparer { get; } = new ComparerBuilder<MetricResultKey>()
            .AddEquality(item => item.ObjectMetadata.ObjectId)
            .AddEquality(item => item.DrillDowns, Comparers.CollectionReadOnly(ReaderParametersComparers.ColumnDrillDownDynamic))
            .AddEquality(item => item.Dimensions, ReadOnlyHashSet<String>.CreateSetComparer())
            .AddEquality(item => item.Interval)
            .AddEquality(item => item.Filters, FiltersEqualityComparer)
            .AddEquality(item => item.ProcessFilters, ProcessFiltersEqualityComparer)
            .AddEquality(item => item.UserFilters, Comparers.DictionaryReadOnly<String, UserFilterKey>())
            .AddEquality(item => item.History)
            .AddEquality(item => item.MovingAverage)
            .AddEquality(item => item.ApplyMovingAverage)
            .AddEquality(item => item.DrillDownFilterUsage)
            .AddEquality(item => item.SummaryType)
            .AddEquality(item => item.IsSummaryTypeTemporary)
            .AddEquality(item => item.IsPercentileRank)
            .ToEqualityComparer();

        /// <summary>
        /// Gets the <see cref="ReaderParametersComparers.DrillDownFilters"/> equality comparer.
        /// </summary>
        public static IEqualityComparer<IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>> FiltersEqualityComparer => ReaderParametersComparers.DrillDownFilters;

        /// <summary>
        /// Gets the <see cref="ReaderParametersComparers.ProcessFilters"/> equality comparer.
        /// </summary>
        public static IEqualityComparer<IEnumerable<ProcessReaderParameters>> ProcessFiltersEqualityComparer => ReaderParametersComparers.ProcessFilters;

        /// <summary>
        /// Check is equals.
        /// </summary>
        public Boolean Equals(MetricResultKey other) => EqualityComparer.Equals(this, other);

        /// <summary>
        /// Check is equals.
        /// </summary>
        public override Boolean Equals(Object obj) => Equals(obj as MetricResultKey);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override Int32 GetHashCode() => HashCode.Value;

        /// <summary>
        /// Check for equality of two values.
        /// </summary>
        public static Boolean operator ==(MetricResultKey left, MetricResultKey right) => Object.Equals(left, right);

        /// <summary>
        /// Check for inequality of two values.
        /// </summary>
        public static Boolean operator !=(MetricResultKey left, MetricResultKey right) => !(left == right);

        #endregion

        #region ToString

        /// <summary>
        /// Returns a log string representation of this instance.
        /// </summary>
        public override String ToString()
        {
            static String formatInterval(DateTimeInterval original, DateTimeInterval calculated, DateTimeInterval userDefined)
            {
                if (userDefined != null) { return $"=<{userDefined.ToLogString()}>"; }
                // Both sides are shown when history or another option moved the calculated
                // interval away from the original. A user-defined interval takes precedence and is
                // marked with "=".
                if (original != calculated) { return $"{original.ToLogString()} -> {calculated.ToLogString()}"; }
                return $"{original.ToLogString()}";
            }
            static String formatSummaryType(ESummaryType value)
            {
                switch (value)
                {
                    case ESummaryType.MonthToDate: return "MTD";
                    case ESummaryType.QuarterToDate: return "QTD";
                    case ESummaryType.YearToDate: return "YTD";
                    default: return "Unknown: " + value;
                }
            }
            static String formatSummaryTypeWithTemp(ESummaryType value, Boolean isTemporary)
            {
                var baseText = formatSummaryType(value);
                if (!isTemporary) { return baseText; }
                // Temporary summary types are wrapped, for example YTD is logged as "#[YTD]".
                return $"#[{baseText}]";
            }
            var context = new DataProcessingLogContext();
            var builder = LogBuilder.Create(context);
            builder.Required(nameof(Metric), ObjectMetadata, value => $"{value.ObjectId} : {Kind}");
            builder.Collection(nameof(DrillDowns), DrillDowns);
            builder.Collection(nameof(Dimensions), Dimensions);
            builder.Value(nameof(CalendarOptions), CalendarOptions);
            builder.Required(nameof(Interval), formatInterval(OriginalInterval, CalculatedInterval, UserDefinedInterval));
            builder.ValueFilters(nameof(Filters), Filters);
            builder.Collection(nameof(ProcessFilters), ProcessFilters, item => item.ToLogString(builder));
            builder.Dictionary(nameof(UserFilters), UserFilters);
            builder.Value(nameof(History), History);
            builder.Value(nameof(MovingAverage), MovingAverage, value => (ApplyMovingAverage ? String.Empty : "[Not apply] ") + value);
            // A leading "-" marks a key whose IsDrillDownFilter flag is set, for example
            // "-Exclude".
            builder.Value(nameof(DrillDownFilterUsage), DrillDownFilterUsage, value => (IsDrillDownFilter ? "-" : String.Empty) + value.ToString());
            builder.Value(nameof(SummaryType), SummaryType, value => formatSummaryTypeWithTemp(value, IsSummaryTypeTemporary));
            builder.Value(nameof(IsPercentileRank), IsPercentileRank);
            return builder.ToString();
        }

        #endregion

        #region Helpers

        private static DrillDownReadOnlyCollection CreateDrillDowns(IEnumerable<ColumnDrillDown> drilldowns)
        {
            if (drilldowns == null) { return DrillDownReadOnlyCollection.Empty; }
            // Existing read-only collections are reused rather than copied. Any other sequence is
            // wrapped once in a new collection.
            return (drilldowns as DrillDownReadOnlyCollection) ?? new DrillDownReadOnlyCollection(drilldowns as DrillDownCollection ?? new DrillDownCollection(drilldowns));
        }

        private static ReadOnlyHashSet<String> CreateDimensions(IEnumerable<String> dimensions)
        {
            if (dimensions == null) { return ReadOnlyHashSet<String>.Empty; }
            // A passed HashSet is wrapped without copying. Other sequences are deduplicated into a
            // new set.
            return (dimensions as ReadOnlyHashSet<String>) ?? new ReadOnlyHashSet<String>(dimensions as HashSet<String> ?? new HashSet<String>(dimensions));
        }

        private static DateTimeInterval GetDateTimeInterval(DateTimeInterval value)
        {
            if (value.IsNullOrInvalid()) { return null; }
            return value;
        }

        private static DateTimeDuration GetDateTimeDuration(DateTimeDuration value)
        {
            if (value.IsNullOrEmpty()) { return null; }
            return value;
        }

        #endregion

        /// <summary>
        /// Returns a new instance with calculaed child.
        /// </summary>
        public MetricResultKey DerivedChild(Metric metric, IEnumerable<String> dimensions, IReadOnlyDictionary<String, UserFilterKey> filters = null)
        {
            if (dimensions == null) { throw new ArgumentNullException(nameof(dimensions)); }
            var dimsSet = dimensions.ToHashSet();
            // Scope drill-downs survive only when the child still has their dimension. All other
            // drill-downs are always kept.
            var drilldowns = DrillDowns.Where(item => !(item is ColumnScopeDrillDown) || dimsSet.Contains(item.Name));
            // User filters on dimensions the child lacks are dropped. A given filter overrides
            // this key's filter of the same name, so each name is left once.
            var userFilters = UserFilters.Where(item => !(filters ?? EmptyUserFilters).ContainsKey(item.Key)).Union(filters ?? EmptyUserFilters).Where(item => dimsSet.Contains(item.Key)).ToDictionary();
            return this.Change(metric, drilldowns, dimsSet, userFilters: userFilters);
        }

        /// <summary>
        /// Returns an instance that represent same data as defined by the current instance for the different interval.
        /// </summary>
        /// <param name="value">The interval to use. If the set the the original interval is used.</param>
        public MetricResultKey ChangeInterval(DateTimeInterval value)
        {
            var old = UserDefinedInterval;
            // Both invalid, or equal, means no change. An invalid value with a valid old one still
            // reaches Change, which ignores it and keeps the old interval.
            if ((value.IsNullOrInvalid() && old.IsNullOrInvalid()) || Object.Equals(value, old)) { return this; }
            return Change(interval: value);
        }

        /// <summary>
        /// Returns an instance that represent same data as defined by the current instance for the different interval.
        /// </summary>
        public MetricResultKey ChangeInterval(
            DateTime? from = null,
            DateTime? to = null,
            ETimeInterval? type = null,
            Int32? count = null)
        {
            var current = Interval;

            // Missing ends are taken from the effective interval. type and count are accepted but
            // never read.
            var value = new DateTimeInterval(from ?? current.From, to ?? current.To);
            return ChangeInterval(value);
        }

        /// <summary>
        /// Removes any moving intervals.
        /// </summary>
        public MetricResultKey OriginalTime()
        {
            // This only passes shift, which Change does not use, so the result is an equal copy
            // rather than a key without moving intervals.
            return Change(shift: DateTimeDuration.Empty);
        }

        /// <summary>
        /// Returns a query for a single (i.e. "grand") total of this query.
        /// </summary>
        public MetricResultKey Totals()
        {
            if (!DrillDowns.Any()) { return this; }
            return Change(drilldowns: DrillDownReadOnlyCollection.Empty);
        }

        /// <summary>
        /// Returns a query for a single (i.e. "grand") total of this query.
        /// </summary>
        public MetricResultKey Totals(ColumnDrillDown drilldown)
        {
            if (drilldown == null) { throw new ArgumentNullException(nameof(drilldown)); }

            if (DrillDowns.Contains(drilldown))
            {
                if (DrillDowns.Count > 1)
                {
                    // Only the given drill-down is kept. The key is returned unchanged when it is
                    // already the only one.
                    return Change(drilldowns: new[] { drilldown });
                }
                return this;
            }
            // null means the drill-down is not part of this key, so no sub-total can be derived
            // from it.
            return null;
        }

        /// <summary>
        /// Returns a query for a single (i.e. "grand") total of this query.
        /// </summary>
        public MetricResultKey Totals(IEnumerable<ColumnDrillDown> drilldowns)
        {
            if (drilldowns == null) { throw new ArgumentNullException(nameof(drilldowns)); }

            var drilldownsList = drilldowns.ToList();
            // An empty list means a grand total with no drill-downs.
            if (!drilldownsList.Any()) { return Totals(); }

            var drilldownsSet = drilldownsList.ToHashSet();
            // Set comparison ignores order and duplicates in the argument. However, the new key
            // keeps the list as given.
            if (drilldownsSet.IsSubsetOf(DrillDowns))
            {
                if (drilldownsSet.IsProperSubsetOf(DrillDowns))
                {
                    return Change(drilldowns: drilldownsList);
                }
                return this;
            }
            // This returns null when any requested drill-down is absent from this key.
            return null;
        }

        /// <summary>
        /// Returns a query with drill downs.
        /// </summary>
        public MetricResultKey AddDrillDowns(params ColumnDrillDown[] drilldowns)
        {
            if (drilldowns == null || !drilldowns.Any()) { return this; }
            return AddDrillDowns(drilldowns.AsEnumerable());
        }

        /// <summary>
        /// Returns a query with drill downs.
        /// </summary>
        public MetricResultKey AddDrillDowns(IEnumerable<ColumnDrillDown> drilldowns)
        {
            if (drilldowns == null) { throw new ArgumentNullException(nameof(drilldowns)); }

            var values = DrillDowns.Union(drilldowns).ToList();
            // An unchanged count means every added drill-down was already present, since Union
            // removes duplicates.
            if (values.Count == DrillDowns.Count) { return this; }
            return Change(drilldowns: values);
        }

        /// <summary>
        /// Returns a query without a "moving average" indicator.
        /// </summary>
        public MetricResultKey DoNotApplyMovingAverage()
        {
            if (!ApplyMovingAverage) { return this; }
            return Change(applyMovingAverage: false);
        }

        /// <summary>
        /// Returns a query without a "moving average" indicator.
        /// </summary>
        public MetricResultKey WithoutMovingAverage()
        {
            // The "!= null" is inentionally for simple comparison, because the DateTimeDuration already covers simple comparison with empty value
            if (!(MovingAverage != null)) { return this; }
            // An empty duration is normalised to null, which also turns ApplyMovingAverage off.
            return Change(movingAverage: DateTimeDuration.Empty);
        }

        /// <summary>
        /// Returns a query with inclusive filters.
        /// </summary>
        /// <param name="include">Indicates whether to include or exlude the filters.</param>
        public MetricResultKey AddDrillDownFilter(Boolean include = true)
        {
            var drillDownFilterUsage = include ? DrillDownFilterUsage.Include : DrillDownFilterUsage.Exclude;
            if (DrillDownFilterUsage == drillDownFilterUsage)
            {
                // nothing, as the same value is already in use
                return this;
            }
            // Because the usage is given, this keeps the usage but always clears IsDrillDownFilter
            // through Change.
            return Change(drillDownFilterUsage: drillDownFilterUsage);
        }

        #region Wrappers

        /// <summary>
        /// Returns a query with inclusive filters.
        /// </summary>
        public MetricResultKey IncludeDrillDownFilter() => AddDrillDownFilter(true);

        /// <summary>
        /// Returns a query with exclusive filters.
        /// </summary>
        public MetricResultKey ExcludeDrillDownFilter() => AddDrillDownFilter(false);

        #endregion
    }
}
