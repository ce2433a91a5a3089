/*
 * Holds the parameter set for a process query: which source and object to read, what to return
 * (attributes, properties, drill-downs, series, time statistics) and which filters to apply. The
 * first constructor starts every collection empty, and the copy constructor clones them so that a
 * copy can be changed on its own; `Clone` and `WithProcessFilterValues` both build on that copy
 * constructor. `IsNoResults`, `HasFiltersIgnoreTime` and `HasFilters` inspect the filters. The
 * `ToLogString` overloads render every member through a `LogBuilder` chain. The explicit
 * `IQueryParameters` members expose the series, and a drill-down list merged from properties and
 * drill-downs that is cached in `CommonDrillDowns` and replaced only when its contents change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing.Expressions;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed partial class ProcessReaderParameters :
		IQueryParameters
	{
		#region Members

		/// <summary>
		/// Default equality comparer, taken as is from `ReaderParametersComparers`.
		/// </summary>
		public static EqualityComparer<ProcessReaderParameters> EqualityComparer { get; } = ReaderParametersComparers.ProcessReaderParameters;

		/// <summary>
		/// Compares only `SourceId` and `ObjectId`, so two parameter sets for the same process
		/// count as equal even when their filters, drill-downs or series differ.
		/// </summary>
		public static EqualityComparer<ProcessReaderParameters> ByProcessEqualityComparer { get; } =
			new ComparerBuilder<ProcessReaderParameters>()
				.AddEquality(item => item.SourceId)
				.AddEquality(item => item.ObjectId)
				.ToEqualityComparer();

		/// <summary>
		/// Checks whether a freshly built common drill-down collection matches the cached one, so
		/// `GetCommonDrillDowns` keeps the cached instance while nothing has changed.
		/// </summary>
		private static EqualityComparer<IReadOnlyCollection<QueryDrillDown>> CommonDrillDownsEqualityComparer { get; } = Comparers.CollectionReadOnly<QueryDrillDown>();

		#region Basic Properties

		[DataMember]
		public SourceId SourceId { get; private set; }

		[DataMember]
		public ObjectId ObjectId { get; private set; }

		/// <remarks>
		/// Simple per process metadata or instance metadata.
		/// </remarks>
		[DataMember]
		public ProcessItemKind ItemKind { get; internal set; }

		[DataMember(EmitDefaultValue = false)]
		public CalendarOptions Calendar { get; private set; }

		/// <summary>
		/// Backing field for `ComponentName`, serialized under the public name; with
		/// `EmitDefaultValue = false`, a null value is left out of the payload.
		/// </summary>
		[DataMember(Name = "ComponentName", EmitDefaultValue = false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string componentName;

		/// <summary>
		/// Reads a null backing field as an empty string, so callers never see null, even though a
		/// null value can still be stored.
		/// </summary>
		public string ComponentName
		{
			[DebuggerStepThrough]
			get { return this.componentName ?? string.Empty; }
			set { this.componentName = value; }
		}

		[DataMember] public bool DoNotCache { get; set; }

		/// <summary>
		/// Backing field for `Locale`, serialized under the public name and left out of the payload
		/// when null.
		/// </summary>
		[DataMember(Name = "Locale", EmitDefaultValue = false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string locale;

		/// <summary>
		/// Reads a null backing field as an empty string, the same way as `ComponentName`.
		/// </summary>
		public string Locale
		{
			[DebuggerStepThrough]
			get { return this.locale ?? string.Empty; }
			set { this.locale = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public bool IsLoggingEnabled { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public bool ApplyProcessDrilldownFiltersToDrilldownValues { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public CustomCalendar CustomCalendar { get; set; }

		/// <remarks>
		/// <para>Note that <see cref="ProcessAttribute"/> values can be requested as drill-down properties.</para>
		/// </remarks>
		[DataMember]
		public ProcessAttributeCollection Attributes { get; private set; }

		[DataMember]
		public ProcessPropertyCollection Properties { get; private set; }

		[DataMember]
		public QueryDrillDownCollection DrillDowns { get; private set; }

		/// <summary>
		/// Not a data member, so it is never serialized; `GetCommonDrillDowns` fills it on first
		/// use and replaces it only when its contents change.
		/// </summary>
		private QueryDrillDownCollection CommonDrillDowns { get; set; }

		[DataMember]
		public ItemCollection<QuerySeries> Serieses { get; private set; }

		[DataMember]
		public DrillDownKey? TrellisChartDrillDownKey { get; set; }

		[DataMember]
		public ItemHashSet<TimeStatisticsKind> TransitionTimeStatistics { get; private set; }

		[DataMember]
		public ItemHashSet<TimeStatisticsKind> SwimlaneTimeStatistics { get; private set; }

		[DataMember]
		public bool CalculateTrellisChartTotals { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public bool ApplyTranslations { get; set; }

		/// <remarks>
		/// Can be <see langword="null"/>.
		/// </remarks>
		[DataMember(EmitDefaultValue = false)]
		public PagingOptions Paging { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public DateTimeRange TimeInterval { get; set; }
		
		[DataMember]
		public EIntervalMatching IntervalMatching { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public bool CollapsePaths { get; set; }
		#endregion

		#region Filters

		[DataMember]
		public ItemOrderedDictionary<DrillDownKey, SortOptions> SortOptions { get; private set; }

		[DataMember]
		public ItemCollection<int> ExcludeStepsFilter { get; private set; }

		[DataMember]
		public ItemCollection<int> StepsPatternFilter { get; private set; }

		[DataMember]
		public ObjectExpression InstanceFilter { get; set; }

		[DataMember]
		public ProcessSelectionFilter SelectionFilter { get; private set; }

		/// <remarks>
		/// This filter contains ids as string instead of ints, because they are transferd as parameters.
		/// </remarks>
		[DataMember]
		public ItemMultiDictionary<string, FilterValue> DimensionIdFilters { get; private set; }

		/// <remarks>
		/// This filter contains values as string for the transfer.
		/// </remarks>
		[DataMember]
		public ItemMultiDictionary<string, FilterValue> DimensionValueFilters { get; private set; }

		[DataMember]
		public ItemMultiDictionary<DrillDownKey, FilterValue> CustomIdFilters { get; private set; }

		[DataMember]
		public ItemMultiDictionary<DrillDownKey, FilterValue> CustomValueFilters { get; private set; }

		[DataMember]
		public QuerySwimlaneGroupCollection SwimlaneGroups { get; private set; }

		[DataMember]
		public QueryProcessFilterDefinitionCollection ProcessFilterDefinitions { get; private set; }

		[DataMember]
		public UserFilterValues UserFilters { get; private set; }

		[DataMember]
		public ItemDictionary<Guid, object> ParameterValues { get; private set; }

		[DataMember]
		public ItemCollection<ProcessReaderParameters> ProcessFilters { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public ProcessFilterValuesCollection ProcessFilterValues { get; private set; } = new ProcessFilterValuesCollection();

		#endregion

		#region Miscellaneous

		[DataMember]
		public ItemSortedDictionary<int, ProcessBottleneck> Bottlenecks { get; private set; }

		[DataMember]
		public ItemCollection<TransitionColorCondition> TransitionColorConditions { get; private set; }
		
		[DataMember(EmitDefaultValue = false)]
		public QuerySeries MetricByProcessChart { get; set; }

		#endregion
		#endregion

		/// <summary>
		/// `sourceId` must not be null. All collection members start empty, and
		/// `ProcessFilterValues` comes from its property initializer. `InstanceFilter`, `Paging`,
		/// `CustomCalendar`, `MetricByProcessChart` and `TrellisChartDrillDownKey` are left null,
		/// and `Calendar` falls back to its default when omitted.
		/// </summary>
		public ProcessReaderParameters(
			SourceId sourceId,
			ObjectId objectId,
			ProcessItemKind itemKind,
			CalendarOptions calendar = default(CalendarOptions))
		{
			// Only the source id is checked; `ObjectId`, `ItemKind` and `Calendar` are stored as
			// passed.
			if (sourceId == null)
				throw new ArgumentNullException(nameof(sourceId));

			this.SourceId                       = sourceId;
			this.ObjectId                       = objectId;
			this.ItemKind                       = itemKind;
			this.Calendar                       = calendar;

			this.Attributes                     = new ProcessAttributeCollection();
			this.Properties                     = new ProcessPropertyCollection();
			this.DrillDowns                     = new QueryDrillDownCollection();
			this.Serieses                       = new ItemCollection<QuerySeries>();
			this.TransitionTimeStatistics       = new ItemHashSet<TimeStatisticsKind>();
			this.SwimlaneTimeStatistics         = new ItemHashSet<TimeStatisticsKind>();

			this.SortOptions                    = new ItemOrderedDictionary<DrillDownKey, SortOptions>();
			this.SelectionFilter                = new ProcessSelectionFilter();
			this.ExcludeStepsFilter             = new ItemCollection<int>();
			this.StepsPatternFilter             = new ItemCollection<int>();
			this.Bottlenecks                    = new ItemSortedDictionary<int, ProcessBottleneck>();
			this.TransitionColorConditions      = new ItemCollection<TransitionColorCondition>();
			this.DimensionIdFilters             = new ItemMultiDictionary<string, FilterValue>();
			this.DimensionValueFilters          = new ItemMultiDictionary<string, FilterValue>();
			this.CustomIdFilters                = new ItemMultiDictionary<DrillDownKey, FilterValue>();
			this.CustomValueFilters             = new ItemMultiDictionary<DrillDownKey, FilterValue>();

			this.ProcessFilters	                = new ItemCollection<ProcessReaderParameters>();

			this.SwimlaneGroups                 = new QuerySwimlaneGroupCollection();
			this.ProcessFilterDefinitions       = new QueryProcessFilterDefinitionCollection();

			this.UserFilters                    = new UserFilterValues();
			this.ParameterValues = new ItemDictionary<Guid, object>();
			// `Thresholds` is the only member that `OnDeserialized` also restores, besides
			// `TransitionColorConditions`, so both stay non-null after either path.
			this.Thresholds                     = new ItemCollection<IxbeDor.Insight.Common.TypeUtils.DateTimeDuration>();
		}

		/// <remarks>
		/// Optionally changes <paramref name="sourceId"/> or other keys, while all other members are copied from <paramref name="other"/>.
		/// </remarks>
		public ProcessReaderParameters(
			ProcessReaderParameters other,
			SourceId sourceId = null,
			ObjectId? objectId = null,
			ProcessItemKind? itemKind = null,
			CalendarOptions? calendar = null)
		{
			// Each key argument left null keeps the value from `other`; for example, passing only
			// `itemKind` gives a parameter set for the same source and object with a different
			// item kind.
			if (other == null) throw new ArgumentNullException(nameof(other));

			// `sourceId ?? other.SourceId` means a null `sourceId` cannot be used to clear the
			// source; it always falls back to the copied one.
			this.SourceId                       = sourceId  ?? other.SourceId;
			this.ObjectId                       = objectId  ?? other.ObjectId;
			this.ItemKind                       = itemKind  ?? other.ItemKind;
			this.Calendar                       = calendar  ?? other.Calendar;
			this.ComponentName                  = other.ComponentName;
			this.DoNotCache                     = other.DoNotCache;
			this.Locale                         = other.Locale;
			this.IsLoggingEnabled               = other.IsLoggingEnabled;
			this.ApplyProcessDrilldownFiltersToDrilldownValues = other.ApplyProcessDrilldownFiltersToDrilldownValues;
			// The custom calendar goes through `CustomCalendar.CreateCopy`, not a reference
			// assignment; the result is whatever that method returns for a null input.
			this.CustomCalendar                 = CustomCalendar.CreateCopy(other.CustomCalendar);
			this.Attributes                     = new ProcessAttributeCollection(other.Attributes);
			this.Properties                     = new ProcessPropertyCollection(other.Properties);
			this.DrillDowns                     = new QueryDrillDownCollection(other.DrillDowns);
			// Each series is rebuilt with `new QuerySeries(item, true)`, so changing a series on
			// the copy goes through a different instance from the original's.
			this.Serieses                       = other.Serieses.Clone(item => new QuerySeries(item, true));
			this.TrellisChartDrillDownKey       = other.TrellisChartDrillDownKey;
			this.TransitionTimeStatistics       = other.TransitionTimeStatistics.Clone();
			this.SwimlaneTimeStatistics         = other.SwimlaneTimeStatistics.Clone();
			this.CalculateTrellisChartTotals    = other.CalculateTrellisChartTotals;
			this.ApplyTranslations              = other.ApplyTranslations;
			// `Paging` and `TimeInterval` are assigned directly, with no clone call, unlike the
			// collections around them.
			this.Paging                         = other.Paging;
			this.TimeInterval                   = other.TimeInterval;
			this.IntervalMatching               = other.IntervalMatching;
			this.CollapsePaths                  = other.CollapsePaths;
			this.ActualStepFilter               = other.ActualStepFilter;
			// The null-conditional `item?.Clone()` keeps null threshold entries as null, where a
			// plain call would throw.
			this.Thresholds                     = other.Thresholds.Clone(item => item?.Clone());

			this.SortOptions                    = other.SortOptions.Clone();
			this.ExcludeStepsFilter             = other.ExcludeStepsFilter.Clone();
			this.StepsPatternFilter             = other.StepsPatternFilter.Clone();
			// `InstanceFilter` is nullable, so it is cloned only when present.
			this.InstanceFilter                 = other.InstanceFilter != null ? other.InstanceFilter.Clone() : null;
			this.SelectionFilter                = other.SelectionFilter.Clone();
			this.DimensionIdFilters             = other.DimensionIdFilters.Clone();
			this.DimensionValueFilters          = other.DimensionValueFilters.Clone();
			this.CustomIdFilters                = other.CustomIdFilters.Clone();
			this.CustomValueFilters             = other.CustomValueFilters.Clone();

			this.SwimlaneGroups                 = other.SwimlaneGroups.Clone();
			this.ProcessFilterDefinitions       = other.ProcessFilterDefinitions.Clone();
			this.UserFilters                    = other.UserFilters.Clone();
			this.ParameterValues                = other.ParameterValues.Clone();

			// The `cloneValue` delegate clones each bottleneck; keys are integers and are carried
			// over as they are.
			this.Bottlenecks                    = other.Bottlenecks.Clone(cloneValue: item => item.Clone());
			this.TransitionColorConditions      = other.TransitionColorConditions.Clone();
			// Uses the same `QuerySeries` copy constructor as `Serieses`, guarded for null.
			this.MetricByProcessChart           = other.MetricByProcessChart != null ? new QuerySeries(other.MetricByProcessChart, true) : null;

			// `CommonDrillDowns` is not copied, so the new instance rebuilds it on first use
			// through `IQueryParameters.DrillDowns`.
			this.ProcessFilters	                = other.ProcessFilters.Clone();

			// The property initializer has already created an empty `ProcessFilterValues` for this
			// instance, so the values from `other` are added into that fresh collection rather
			// than sharing `other`'s collection.
			this.ProcessFilterValues.Add(other.ProcessFilterValues);
		}

		/// <returns>
		/// <para><see langword="true"/> if any filter results in empty dataset.</para>
		/// <para>NOTE "false" does not necessarily imply not empty, as unknown filter may also result in empty dataset.</para>
		/// </returns>
		public bool IsNoResults(Project project, IEnumerable<DimensionMetadata> dimensions = null)
		{
			// The cheapest checks run first. The user-filter check runs only when `dimensions` is
			// supplied, because `HasEmptyUserFilters` needs the dimension metadata.
			if (this.SelectionFilter.IsNoResults() || dimensions != null && this.UserFilters.HasEmptyUserFilters(dimensions))
				return true;

			// If the swimlane group values resolve to none, no instance can match, so the result
			// is empty without evaluating the instance filters.
			var swimlaneGroupsResults = this.GetSwimlaneGroupsValues(project);
			if (swimlaneGroupsResults.IsNone)
				return true;

			// The combined instance-filter expression is evaluated against the project. A null
			// expression means no instance filter applies, so it cannot prove an empty result.
			var instanceFilters = this.GetInstanceFiltersExpression(project);
			if (instanceFilters != null)
			{
				var parameters = this.GetObjectExpressionCalculatorParameters(project);
				var result     = instanceFilters.GetBooleanValue(parameters);
				// Only a `false` outcome counts as no results; any other outcome falls through to
				// `false`, which by the documented contract means "not known to be empty".
				if (result == false)
					return true;
			}

			return false;
		}

		/// <remarks>
		/// Does not test if <see cref="TimeInterval"/> is <see langword="default"/> or defines any period other than "now".
		/// </remarks>
		public bool HasFiltersIgnoreTime()
		{
			// A series counts as filtered when it has at least one filter or a result filter.
			if (this.Serieses.Any(item => item.Filters.Any() || item.ResultFilter != null))
				return true;

			if (this.ExcludeStepsFilter.Any() ||
			    this.StepsPatternFilter.Any() ||
			    this.InstanceFilter != null ||
			    !this.SelectionFilter.IsEmpty())
			{
				return true;
			}

			// An entry in any of the four dimension or custom filter dictionaries, or any user
			// filter, counts as a filter, whatever its values are.
			if (this.DimensionIdFilters.Any() ||
			    this.DimensionValueFilters.Any() ||
			    this.CustomIdFilters.Any() ||
			    this.CustomValueFilters.Any() ||
			    this.UserFilters.Any())
			{
				return true;
			}

			if (this.ProcessFilters.Any() ||
			    this.ProcessFilterValues.Any())
			{
				return true;
			}

			// Sort options, drill-downs, swimlane groups, process filter definitions, parameter
			// values, paging and bottlenecks are not checked here, so they never make this method
			// return `true`.
			return false;
		}

		/// <remarks>
		/// <para>Does not test if <see cref="TimeInterval"/> specifies "now" as single value.</para>
		/// </remarks>
		public bool HasFilters(DateTimeRange interval, EIntervalMatching matching = EIntervalMatching.Default)
		{
			// Any difference from the stored interval or matching counts as a filter. For example,
			// if `IntervalMatching` is not `Default` and the caller omits `matching`, the result
			// is `true` even with no other filters. Passing the stored `TimeInterval` and
			// `IntervalMatching` reduces this to `HasFiltersIgnoreTime`.
			return interval != this.TimeInterval || matching != this.IntervalMatching || this.HasFiltersIgnoreTime();
		}

		/// <summary>
		/// Uses the copy constructor with no key overrides, so the clone has the same keys and
		/// independently cloned collections.
		/// </summary>
		public ProcessReaderParameters Clone()
		{
			return new ProcessReaderParameters(this);
		}

		#region Logs

		/// <summary>
		/// Starts a root log with a context built from this instance; `project` may be null, in
		/// which case the project-dependent parts of the log have no project to resolve against.
		/// </summary>
		public string ToLogString(Project project = null)
		{
			var context = ProcessReaderParametersLogContext.Create(this.ObjectId, project, this);
			var builder = LogBuilder.Create(context);
			return this.ToLogStringCore(builder);
		}

		/// <summary>
		/// Logs as a nested entry under `parent`. The child context takes the project from the
		/// parent's context, or null when the parent has no context, and the output is wrapped in
		/// the builder's child prefix and suffix.
		/// </summary>
		public string ToLogString<TContext>(LogBuilder<TContext> parent)
			where TContext : DataProcessingLogContext
		{
			if (parent == null) throw new ArgumentNullException(nameof(parent));

			var context = ProcessReaderParametersLogContext.Create(this.ObjectId, parent.Context?.Project, this);
			var builder = parent.CreateChild(context);
			return builder.ChildPrefix() + this.ToLogStringCore(builder) + builder.ChildSuffix();
		}

		/// <summary>
		/// Produces one log entry per member in a fixed order: keys, display options, filters,
		/// derived expressions, user filters and parameters, then nested process filters. The
		/// derived expressions are computed here against the context's project.
		/// </summary>
		private string ToLogStringCore(LogBuilder<ProcessReaderParametersLogContext> builder)
		{
			if (builder == null) throw new ArgumentNullException(nameof(builder));

			// Computed once, because it is needed both for the logged value and for the "differs
			// from `InstanceFilter`" condition below.
			var instanceFilter = this.GetInstanceFiltersExpression(builder.Context.Project);

			// `SourceId` is written twice, once as the project and once as its deploy information
			// under "Connection".
			var result = builder
				.Required("Project", this.SourceId).Required("Connection", this.SourceId.DeployInformation())
				.Required(nameof(this.ObjectId), this.ObjectId)
				.Required(nameof(this.ItemKind), this.ItemKind)
				.Required(nameof(this.Calendar), this.Calendar)
				.Value(nameof(this.ComponentName), this.ComponentName)
				.Value(nameof(this.DoNotCache), this.DoNotCache)
				.Value(nameof(this.Locale), this.Locale)
				.Value(nameof(this.ApplyProcessDrilldownFiltersToDrilldownValues), this.ApplyProcessDrilldownFiltersToDrilldownValues)
				.Value(nameof(this.CustomCalendar), this.CustomCalendar, item => item.Name)
				.Collection(nameof(this.Attributes), this.Attributes)
				.Collection(nameof(this.Properties), this.Properties)
				.Collection(nameof(this.DrillDowns), this.DrillDowns)
				.Collection(nameof(this.Serieses), this.Serieses, item => $"\"{item.Name}\" : {item.Source.Name}")
				.Value(nameof(this.TrellisChartDrillDownKey), this.TrellisChartDrillDownKey)
				.Collection(nameof(this.TransitionTimeStatistics), this.TransitionTimeStatistics)
				.Collection(nameof(this.SwimlaneTimeStatistics), this.SwimlaneTimeStatistics)
				.Value(nameof(this.CalculateTrellisChartTotals), this.CalculateTrellisChartTotals)
				.Value(nameof(this.ApplyTranslations), this.ApplyTranslations)
				.Value(nameof(this.TimeInterval), this.TimeInterval)
				.Value(nameof(this.IntervalMatching), this.IntervalMatching)
				.Value(nameof(this.Paging), this.Paging)
				.Value(nameof(this.CollapsePaths), this.CollapsePaths)
				.Value(nameof(this.ActualStepFilter), this.ActualStepFilter)
				.Collection(nameof(this.Thresholds), this.Thresholds)
				.Dictionary(nameof(this.Bottlenecks), this.Bottlenecks, null, item => item.ToLogString())
				.Collection(nameof(this.TransitionColorConditions), this.TransitionColorConditions)
				.Value(nameof(this.MetricByProcessChart), this.MetricByProcessChart)

				.Dictionary(nameof(this.SortOptions), this.SortOptions)

				.Collection(nameof(this.ExcludeStepsFilter), this.ExcludeStepsFilter.OrderBy(item => item))
				.Collection(nameof(this.StepsPatternFilter), this.StepsPatternFilter)
				.Value(nameof(this.InstanceFilter), this.InstanceFilter, item => item.ToLogString(builder))
				.Dictionary("Inner Instance Filters", GetInnerInstanceFilters(builder, this.InstanceFilter))
				.Value(nameof(this.SelectionFilter), !this.SelectionFilter.IsEmpty(), this.SelectionFilter, item => item.ToLogString(builder))
				.ValueFilters(nameof(this.DimensionIdFilters), this.DimensionIdFilters)
				.ValueFilters(nameof(this.DimensionValueFilters), this.DimensionValueFilters)
				.CustomFilters(builder.Context, nameof(this.CustomIdFilters), this.CustomIdFilters)
				.ValueFilters(nameof(this.CustomValueFilters), this.CustomValueFilters)

				.Collection(nameof(this.SwimlaneGroups), this.SwimlaneGroups, item => item.ToLogString(builder))
				.Collection(nameof(this.ProcessFilterDefinitions), this.ProcessFilterDefinitions, item => item.ToLogString(builder))
				.Value("GetSwimlaneGroupsFilterExpression", this.GetSwimlaneGroupsFilterExpression(builder.Context.Project), item => item.ToLogString(builder))
				.Value("GetInstanceFiltersExpression", instanceFilter != this.InstanceFilter, instanceFilter, item => item.ToLogString(builder))

				.MultiDictionary<UserFilterKey, ItemHashSet<string>, string>(nameof(this.UserFilters), this.UserFilters)
				.Dictionary(nameof(this.ParameterValues), this.ParameterValues, item => builder.Context.FormatParameter(item.Key, item.Value))
				.Value("<" + nameof(this.UserFilters) + " has empty values!" + ">", this.UserFilters.HasEmptyUserFilters(builder.Context?.Dimensions))

				.Collection(nameof(this.ProcessFilters), this.ProcessFilters, item => item.ToLogString(builder), complex: true)
				.Collection(nameof(this.ProcessFilterValues), this.ProcessFilterValues, item => item.ToLogString(builder.WithContext<DataProcessingLogContext>(builder.Context)), complex: true);

			return result.ToString();
		}

		/// <summary>
		/// Lists the instance filters found inside `instanceFilter` as name-to-log-text pairs. It
		/// returns an empty dictionary when the context has no project or parameters, or when there
		/// is no filter.
		/// </summary>
		private static IReadOnlyDictionary<string, string> GetInnerInstanceFilters(LogBuilder<ProcessReaderParametersLogContext> builder, ObjectExpression instanceFilter)
		{
			if (builder == null) throw new ArgumentNullException(nameof(builder));

			var project     = builder.Context.Project;
			var parameters  = builder.Context.Parameters;
			if (project == null || parameters == null || instanceFilter == null)
				return Sequence.EmptyReadOnlyDictionary<string, string>();

			var found   = InstanceFilterFinder.FindAll(instanceFilter, project, parameters);
			var current = builder.Context.Parameters.ObjectId;

			// Drops entries whose object is one of the context parameters' process filter
			// definitions, then orders entries of the current process first, then by process name
			// and by object name.
			return found
				.Where(item => !parameters.ProcessFilterDefinitions.Contains(item.Key.ObjectId))

				.OrderBy(item => Tuple.Create(item.Key.ProcessId == current ? 0 : 1, item.Key.ProcessId.Name, item.Key.ObjectId.Name))

				.ToDictionary(
					item => (item.Key.ProcessId != current ? $"[{item.Key.ProcessId.Name}]::" : string.Empty) +
							item.Key.ObjectId.Name + $" ({item.Key.ObjectId.Id})",
					item => item.Value.ToLogString(builder))

				.AsReadOnly();
		}
		#endregion

		/// <summary>
		/// Returns a copy carrying the given process filter values and leaves this instance
		/// unchanged. It throws when this instance already has such values, so values are set at
		/// most once per chain.
		/// </summary>
		public ProcessReaderParameters WithProcessFilterValues(IEnumerable<ProcessFilterValues> processFilterValues)
		{
			if (processFilterValues == null) throw new ArgumentNullException(nameof(processFilterValues));
			if (this.ProcessFilterValues.Any()) throw new InvalidOperationException(nameof(this.ProcessFilterValues) + " has already had value");

			// The collection initializer calls `Add` on the `ProcessFilterValues` collection that
			// the copy constructor has just created and filled from this instance, which is empty
			// because of the check above.
			return new ProcessReaderParameters(this) {ProcessFilterValues = {processFilterValues}};
		}

		#region IQueryParameters

		IReadOnlyList<QuerySeries> IQueryParameters.Serieses => this.Serieses;

		MetricIntervalOptions IQueryParameters.MetricIntervalOptions => MetricIntervalOptions.Default;

		ObjectId? IQueryParameters.ObjectId => this.ObjectId;

		/// <summary>
		/// The time dimension is always the process "changed" metadata key, whatever the parameters
		/// contain.
		/// </summary>
		string IQueryParameters.TimeDimensionId => ProcessMetadata.Changed.Key;
		
		/// <summary>
		/// Query consumers receive the merged list of properties and drill-downs, not `DrillDowns`
		/// alone.
		/// </summary>
		QueryDrillDownCollection IQueryParameters.DrillDowns => this.GetCommonDrillDowns();

		ItemCollection<QuerySeries> IQueryParameters.AllSerieses => this.Serieses;

		#endregion
		/// <summary>
		/// Builds a new merged collection on every call, but returns the cached instance while its
		/// contents still match. Callers therefore get the same object until `Properties` or
		/// `DrillDowns` change.
		/// </summary>
		private QueryDrillDownCollection GetCommonDrillDowns()
		{
			var drilldowns = CreateCommonDrillDowns(this.Properties, this.DrillDowns);

			if (this.CommonDrillDowns == null || !CommonDrillDownsEqualityComparer.Equals(this.CommonDrillDowns, drilldowns))
				this.CommonDrillDowns = drilldowns;

			return this.CommonDrillDowns;
		}

		/// <remarks>
		/// <para>Takes all properties that are not already drill-downs as simple <see cref="QueryDrillDown"/>s.</para>
		/// </remarks>
		private static QueryDrillDownCollection CreateCommonDrillDowns(ProcessPropertyCollection properties, QueryDrillDownCollection drilldowns)
		{
			if (properties == null) throw new ArgumentNullException(nameof(properties));
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));

			return new QueryDrillDownCollection(
				properties
					.Where(item => !drilldowns.Contains(item))
					.Select(item => new QueryDrillDown(new DrillDownKey(item)))
					.Concat(drilldowns));
		}

		/// <summary>
		/// Runs after data-contract deserialization, which does not run the constructors. Only
		/// these two collections are replaced with empty ones when they are absent from the
		/// payload.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (this.TransitionColorConditions == null) this.TransitionColorConditions = new ItemCollection<TransitionColorCondition>();
			if (this.Thresholds == null) this.Thresholds = new ItemCollection<IxbeDor.Insight.Common.TypeUtils.DateTimeDuration>();
		}
	}
}
