/*
 * Rewrites a reader request whose result series differ only by single-value filters, and
 * optionally by adjacent time intervals, into a few drill-down requests, then reads them and joins
 * the rows back into the original series. GetTransparedRequest first runs the ordered skip
 * conditions in TransposeRequestFilter and takes the metric from the first series. It then calls
 * GetLevels to turn the per-series filters into ordered drill-down levels. Each pair of level and
 * request drill-down prefix becomes one ReaderParameters from GetParametersForLevel, which clones
 * the first result series, rebinds copied drill-downs to it and copies the remaining settings
 * through FillParameter. TransposedRequest.GetValues runs the optional paging request from
 * PagingFilter first and adds its returned drill-down values as IN filters to the other requests
 * before reading and joining them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
	using static RequestTransposerShared;

	internal static class ReadersRequestTransposer
	{
		/// <summary>
		/// Two series count as equal when their OriginalId matches. A mapping keyed by Results[0]
		/// therefore also resolves any other instance with the same OriginalId, such as the OrderBy
		/// series of a drill-down filter.
		/// </summary>
		private static readonly IEqualityComparer<ColumnAggregation> MappedSeriesComparer =
			Comparers.Create((ColumnAggregation f, ColumnAggregation s) => f.OriginalId == s.OriginalId,
							 s => s.OriginalId.GetHashCode());

		/// <summary>
		/// Returns null when a skip condition matches or no levels can be built, meaning the
		/// request can't be transposed. Example: two request drill-downs and three levels give six
		/// level requests; the first three use only drill-down 0 and the last three use both.
		/// CalculateTotals appends a seventh request that has no request drill-downs.
		/// </summary>
		public static TransposedRequest GetTransparedRequest(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (project == null) throw new ArgumentNullException("project");

			if (!TransposeRequestFilter.IsSatisfy(parameters, log))
				return null;

			// Only the first series decides the metric. The skip conditions require an equal
			// ObjectId across Results, and an equal name and roll-up type across auto-metric
			// series.
			var firstSeries = parameters.Series[0];

			var metric = firstSeries.IsAutoMetric()
							 ? GetAutoMetric(firstSeries, project)
							 : project.Metrics[firstSeries.ObjectId];

			var levels = GetLevels(parameters, metric);

			if (levels == null)
			{
				TransposeRequestFilter.PrintSkipCondition("Can't build transpose levels", log);
				return null;
			}

			// The outer loop runs over prefix lengths, so all levels for one drill-down come
			// before any level for two drill-downs. TransposedRequest reads the requests in this
			// list order.
			var transposedParameters = Enumerable.Range(0, parameters.DrillDowns.Count)
												 .SelectMany(idx => levels, (idx, item) => new {idx, item})
												 .Select(a => new
															  {
																  a,
																  drillDowns = parameters.DrillDowns.Take(a.idx + 1).ToList()
															  })
												 .Select(a => GetParametersForLevel(parameters, a.drillDowns, a.a.item))
												 .ToList();

			// Set only when totals are requested. It holds the first drill-down key of the first
			// level, which is passed to the base class as the totals drill-down.
			DrillDownKey? totlaDrillDown = null;
			var level = levels[0];
			var firstLevelFilter = level.DrillDowns.First();

			if (parameters.CalculateTotals)
			{
				// The totals request keeps only the first level's own drill-downs and drops every
				// drill-down of the original request.
				var totalsLevelParameters = GetParametersForLevel(parameters, new ColumnDrillDown[0], levels[0]);
				transposedParameters.Add(totalsLevelParameters);
				totlaDrillDown = firstLevelFilter.Key;
			}

			// With sub-totals on the first level, the paging request gets an empty value list and
			// so no value filter. Otherwise it is limited to the values the series filtered on for
			// the first level key.
			var pagingFilterValues = level.CalculateSubTotals ? Sequence.AsCollection<object>(new object[0]) : firstLevelFilter.Value;

			var pageFilter = level.DrillDowns.Any() ? PagingFilter(parameters, firstLevelFilter.Key, level, pagingFilterValues) : null;

			return new TransposedRequest(project, parameters, metric, transposedParameters, level.DrillDowns.Keys, totlaDrillDown, pageFilter, log);
		}

		/// <summary>
		/// Builds the metric from the series itself. The object id and name come from ObjectId, the
		/// document comes from project.Records under that id, the field comes from the series name,
		/// and the aggregation comes from the roll-up type.
		/// </summary>
		private static AutoMetric GetAutoMetric(ColumnAggregation series, Project project)
		{
			if (series == null) throw new ArgumentNullException("series");
			if (project == null) throw new ArgumentNullException("project");

			var id = series.ObjectId;
			var statement = new AutoMetricReference
							{
								Id = id.Id,
								Name = id.Name,
								Document = project.Records[id],
								FieldId = series.Name,
								Aggregation = series.RollUpMethod.RollUpType.ToAggregationType()
							};

			return AutoMetric.Create(statement, project.SolutionConfiguration);
		}

		/// <summary>
		/// Builds a single-series request over only the first request drill-down. GetValues reads
		/// it first to learn which first-drill-down values fall on the requested page.
		/// </summary>
		private static ReaderParameters PagingFilter(ReaderParameters parameters,
													 DrillDownKey filterkey,
													 TransposedLevel level,
													 ICollection<object> pagingFilterValues = null)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (level == null) throw new ArgumentNullException("level");

			// Without paging, or without any drill-down, no paging request is needed and null is
			// returned.
			if (parameters.Paging.IsEmpty || !parameters.DrillDowns.Any())
				return null;

			var sourceSeries = parameters.Results[0];
			// The clone starts with no filters, so only the optional paging IN filter added below
			// restricts it.
			var newSeries = new ColumnAggregation(sourceSeries) {Filters = Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>()};

			var sourceDrillDownFirst = parameters.DrillDowns[0];
			var newDrillDownFirst = CopyDrillDown(sourceDrillDownFirst, newSeries);

			var drillMappingDic = new Dictionary<DrillDownKey, ColumnDrillDown> {{sourceDrillDownFirst.Key, newDrillDownFirst}};
			var seriesMapping = new Dictionary<ColumnAggregation, ColumnAggregation>(MappedSeriesComparer) {{sourceSeries, newSeries}};

			var newParameter = new ReaderParameters(parameters.SourceId, parameters.Calendar, parameters.ObjectId)
							   {
								   DrillDowns = DrillDownReadOnlyCollection.Create(new[] {newDrillDownFirst})
							   };

			// FillParameter resets Paging to default, which is why the original paging is assigned
			// only after this call.
			FillParameter(parameters, newParameter, drillMappingDic, seriesMapping, level);

			// A null or empty value list leaves the paging request unfiltered on the level key.
			if (pagingFilterValues != null && pagingFilterValues.Any())
				AddFilter(newSeries, filterkey, FilterValue.In(pagingFilterValues));

			newParameter.Paging = parameters.Paging;
			newParameter.Series = new[] {newSeries}.AsReadOnly();

			return newParameter;
		}

		/// <summary>
		/// Accepts differing time intervals only when they form one chain of calendar-aligned
		/// intervals, and then returns a drill-down key of that interval type. Example: [A,B],
		/// [B,C] and [C,D] count A:1, B:2, C:2 and D:1, which leaves exactly two singly used ends.
		/// Any series without an interval gives null.
		/// </summary>
		private static DrillDownKey? ExtractTimeDrillDown(IList<ColumnAggregation> series, ReaderParameters parameters)
		{
			if (series == null) throw new ArgumentNullException("series");
			if (parameters == null) throw new ArgumentNullException("parameters");

			// if one of series does not have timeInterval - skip time interval extracting (it should be second level of DD).
			if (series.Any(item => item.TimeInterval == null))
				return null;

			// Counts how often each boundary date occurs across all From and To values.
			var periodCheck = new Dictionary<DateTime, int>(series.Count * 2);

			// Returns false once a date occurs a third time. Since Any stops at that point, a date
			// shared by more than two intervals rejects the chain.
			Func<DateTime, bool> addTime = time =>
										   {
											   int count = periodCheck.GetOrAdd(time, item => 0);
											   periodCheck[time] = ++count;
											   return count < 3;
										   };

			if (series.Any(item => !addTime(item.TimeInterval.From) || !addTime(item.TimeInterval.To)))
				return null;

			// Exactly two dates may occur once, namely the outer ends of the chain. Gaps or
			// overlaps produce more single dates and make the result null.
			if (periodCheck.Where(item => item.Value == 1).Select(item => item.Key).OrderBy(item => item).Count() != 2)
				return null;

			// skip check last(=> count == 2) for 3-step parameters.
			int offset = series.Count > 2 ? 1 : 0;
			// With three or more series the second interval is the reference, and with one or two
			// series the first is.
			var referenceInterval = series[offset].TimeInterval;

			var intervalType = referenceInterval.GetIntervalType();

			// The reference must cover exactly one whole calendar interval of its own type. A
			// partial period gives null.
			if (referenceInterval.From != referenceInterval.From.IntervalStart(intervalType, parameters.Calendar) ||
				referenceInterval.To != referenceInterval.From.IntervalEnd(intervalType, parameters.Calendar))
				return null;

			return new DrillDownKey(intervalType);
		}

		/// <summary>
		/// Turns per-series filters into levels ordered from coarsest to finest key. Filters common
		/// to every series are split off as exclude. Series are grouped by their remaining key
		/// sets, and each group must drop exactly one key relative to the next larger group.
		/// Returns null when that chain fails.
		/// </summary>
		private static IList<TransposedLevel> GetLevels(ReaderParameters parameters, Metric metric)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (metric == null) throw new ArgumentNullException("metric");

			var comparer = Comparers.CollectionReadOnly<FilterValue>();

			var series = parameters.Results;
			// Keeps the filters of series 0 that every series has with an equal value. Single()
			// relies on SeriesFiltersCheck, which allows exactly one FilterValue per key.
			var exclude = series[0].Filters
								   .Where(itemFilter => series.AllEqual(item => comparer.Equals(item.Filters.GetValueOrDefault(itemFilter.Key), itemFilter.Value)))
								   .ToDictionary(item => item.Key, item => item.Value.Single());


			// get filters from all series
			Func<ColumnAggregation, IDictionary<DrillDownKey, FilterValue>> filterExtractor =
				column => (exclude.Any() ? column.Filters.Where(item => !exclude.ContainsKey(item.Key)) : column.Filters)
						  .Where(item => !item.Key.IsDimension || metric.Dimensions.Contains(item.Key.DimensionId))
						  .ToDictionary(item => item.Key, item => item.Value.Single());

			// Memoized per series, because the extractor is called again for depth, grouping and
			// the value sets below.
			var seriesFilters = Lambda.Memoize(filterExtractor, ReaderParametersComparers.ColumnAggregation);

			// Depth is the largest filter count. A series with no remaining filters adds one extra
			// level for the total.
			int depth = series.Max(item => seriesFilters(item).Count);
			bool includeTotalLevel = series.Any(item => seriesFilters(item).Count == 0);

			if (includeTotalLevel)
				depth++;

			var drillDownHashEquality = Comparers.CreateSetComparer<DrillDownKey>();

			// grouping series with equal levels
			var groupedSeries = series.GroupBy(item => seriesFilters(item)
														   .Keys.ToHashSet(),
											   drillDownHashEquality)
									  .OrderByDescending(item => item.Key.Count)
									  .ToList();

			// Series are grouped by their set of filter keys, largest set first. More groups than
			// depth means the key sets can't form one chain.
			if (groupedSeries.Count > depth)
				return null; //too much filters on round series

			var sortedLevelDimensions = new List<DrillDownKey>();

			if (groupedSeries.Count == 1)
			{
				// all series has same filters
				sortedLevelDimensions.AddRange(groupedSeries[0].Key);
			}
			else
			{
				// check that all series has same filter except dimensions (remove dimension from highest group by one at time)
				for (int i = 0; i < groupedSeries.Count - 1; i++)
				{
					// Example: {Region, Product} then {Region} then {} drops Product and then
					// Region. After the Reverse below, the key order becomes [Region, Product].
					var current = groupedSeries[i].Key;
					var next = groupedSeries[i + 1].Key;

					// The next group must be the current group with exactly one key removed.
					// Otherwise no level ordering exists and null is returned.
					if (current.Count - 1 != next.Count || !next.IsSubsetOf(current))
						return null;

					var drillDown = current.Except(next).Single();
					sortedLevelDimensions.Add(drillDown);
				}
				// have last one
				sortedLevelDimensions.AddRange(groupedSeries[groupedSeries.Count - 1].Key);
			}

			// reverse order from accessor order to delta order
			sortedLevelDimensions.Reverse();

			DrillDownKey? timeKey = null;
			// Differing intervals must reduce to one time drill-down, which becomes the first
			// level key. If they don't, the levels can't be built.
			if (!series.AllEqual(item => item.TimeInterval))
			{
				timeKey = ExtractTimeDrillDown(series, parameters);
				if (timeKey == null)
					return null;

				// add as first time dimension
				sortedLevelDimensions.Insert(0, timeKey.Value);
			}

			// transposer not support request where this case
			if (sortedLevelDimensions.Any(item => parameters.DrillDowns.Contains(item)) ||
				(includeTotalLevel && (parameters.DrillDowns.Count > 1 || groupedSeries[groupedSeries.Count - 1].Skip(1).Any())))
				return null;

			// wee need to get all distinct grouped series filter per drill down 
			// (first is from highest level all others based on previous)
			var filterValues =
				series.SelectMany(item => seriesFilters(item), (item, filter) => new {item, filter})
					  .GroupBy(a => a.filter.Key, a => a.filter.Value.Values[0])
					  .Select(group => new {group, valuesHash = new HashSet<object>(@group)})
					  .ToDictionary(a => a.@group .Key, a => a.valuesHash);

			// After the rejection check, filterValues maps each key to the distinct first values
			// across all series. Example: S1 Region=East and S2 Region=West give Region → {East,
			// West}, so one level filters Region IN (East, West) instead of running two series.
			var result = new List<TransposedLevel>();

			foreach (var value in groupedSeries)
			{
				// Each group keeps its own keys in the level order, and each key is filtered by
				// every value seen across all series for it.
				var orderedDrillDownFilter = sortedLevelDimensions.Where(key => value.Key.Contains(key))
																  .Select(key => new {key, filters = filterValues[key]})
																  .Select(a => Pair.Create(a.key, a.filters))
																  .ToOrderedDictionary();

				// The time key carries an empty value set. GetParametersForLevel skips empty sets,
				// so time is drilled by, not filtered.
				if (timeKey != null)
					orderedDrillDownFilter.Add(timeKey.Value, new HashSet<object>());

				result.Add(new TransposedLevel(orderedDrillDownFilter, false, exclude));
			}

			return result;
		}

		/// <summary>
		/// Creates an empty drill-down column for a level key. Dimension columns get a default
		/// ObjectId, and unknown kinds throw.
		/// </summary>
		private static ColumnDrillDown CreateDrillDown(DrillDownKey key)
		{
			switch (key.Kind)
			{
				case DrillDownKind.Dimension:
					return new ColumnScopeDrillDown(key, default(ObjectId));
				case DrillDownKind.DateTime:
					return new ColumnTimeDrillDown(key);
				case DrillDownKind.SwimlaneGroup:
				case DrillDownKind.ProcessFilterDefinition:
				case DrillDownKind.ProcessStep:
				case DrillDownKind.ProcessTransition:
					return ProcessDrillDownColumn.Create(key);
				default:
					throw new ArgumentOutOfRangeException("key");
			}
		}

		/// <summary>
		/// Builds one request for a level: a clone of the first result series filtered by the level
		/// values, the given request drill-downs followed by new level drill-downs, and settings
		/// copied by FillParameter.
		/// </summary>
		private static ReaderParameters GetParametersForLevel(ReaderParameters parameters,
															  ICollection<ColumnDrillDown> drillDowns,
															  TransposedLevel level)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (drillDowns == null) throw new ArgumentNullException("drillDowns");
			if (level == null) throw new ArgumentNullException("level");

			var transposedParameter = new ReaderParameters(parameters.SourceId, parameters.Calendar, parameters.ObjectId);

			// The first result series stands in for every original series. Its own filters are
			// cleared because the level values replace them.
			var newSeries = new ColumnAggregation(parameters.Results[0]) {Filters = Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>()};
			// The copied drill-downs point at the clone, so they don't reference the original
			// series.
			var drillDownMapping = drillDowns.ToDictionary(item => item.Key, item => CopyDrillDown(item, newSeries));
			var seriesMapping = new Dictionary<ColumnAggregation, ColumnAggregation>(MappedSeriesComparer) {{parameters.Results[0], newSeries}};

			// Each key with values becomes one IN filter. The time key, with an empty set, adds
			// none.
			foreach (var filter in level.DrillDowns
										.Where(item => item.Value.Any())
										.Select(item => Pair.Create(item.Key, FilterValue.In(item.Value))))
			{
				AddFilter(newSeries, filter.Key, filter.Value);
			}

			// The clone takes the request-wide interval instead of its own, so a time level can
			// cover the whole chain of series intervals.
			newSeries.TimeInterval = parameters.TimeInterval;
			transposedParameter.Series = new[] {newSeries}.AsReadOnly();

			transposedParameter.DrillDowns = DrillDownReadOnlyCollection.Create(
																				drillDownMapping.Values
																								.Concat(level.DrillDowns.Keys.Select(CreateDrillDown))
																			   );
			FillParameter(parameters, transposedParameter, drillDownMapping, seriesMapping, level);

			// FillParameter clears sub-totals and paging, so both are restored here from the
			// level. Paging is kept only for sub-total requests.
			transposedParameter.CalculateSubTotals = level.CalculateSubTotals;
			if (level.CalculateSubTotals)
				transposedParameter.Paging = parameters.Paging;

			return transposedParameter;
		}

		/// <summary>
		/// Copies a drill-down through the copy constructor of its kind. The source series is
		/// rebound to newSeries only when the original had one set.
		/// </summary>
		private static ColumnDrillDown CopyDrillDown(ColumnDrillDown item, ColumnAggregation newSeries)
		{
			if (item == null) throw new ArgumentNullException("item");

			ColumnDrillDown newItem;

			switch (item.Key.Kind)
			{
				case DrillDownKind.Dimension:
					newItem = new ColumnScopeDrillDown((ColumnScopeDrillDown) item);
					break;
				case DrillDownKind.DateTime:
					newItem = new ColumnTimeDrillDown((ColumnTimeDrillDown) item);
					break;
				case DrillDownKind.SwimlaneGroup:
					newItem = new SwimlaneGroupDrillDownColumn((SwimlaneGroupDrillDownColumn) item);
					break;
				case DrillDownKind.ProcessFilterDefinition:
					newItem = new ProcessFilterDefinitionDrillDownColumn((ProcessFilterDefinitionDrillDownColumn) item);
					break;
				case DrillDownKind.ProcessStep:
					newItem = new ProcessStepDrillDownColumn((ProcessStepDrillDownColumn) item);
					break;
				case DrillDownKind.ProcessTransition:
					newItem = new ProcessTransitionDrillDownColumn((ProcessTransitionDrillDownColumn) item);
					break;
				default:
					throw DrillDownKey.UnsupportedKind(item.Key);
			}

			if (newItem.SourceSeries != null)
				newItem.SourceSeries = newSeries;

			return newItem;
		}

		/// <summary>
		/// Copies the request-wide settings onto a transposed request. It merges the level's id
		/// filters into common or custom id filters and remaps the drill-down filter and sorting
		/// onto copied columns. Sorting keeps only drill-down columns that have a copy in
		/// drillDownMapping, so sorts on other columns are dropped.
		/// </summary>
		private static void FillParameter(ReaderParameters parameters,
										  ReaderParameters transposed,
										  IDictionary<DrillDownKey, ColumnDrillDown> drillDownMapping,
										  IDictionary<ColumnAggregation, ColumnAggregation> seriesMapping,
										  TransposedLevel level)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (transposed == null) throw new ArgumentNullException("transposed");
			if (drillDownMapping == null) throw new ArgumentNullException("drillDownMapping");
			if (level == null) throw new ArgumentNullException("level");

			transposed.AllowNullsInDimensionValues = parameters.AllowNullsInDimensionValues;
			transposed.UseFullJoinForResults = parameters.UseFullJoinForResults;

			// Sub-totals, totals and paging are reset here. Callers set them again where they
			// apply.
			transposed.CalculateSubTotals = false;
			transposed.CalculateTotalsMode = CalculateTotalsMode.None;

			// split and merge dimensions filter and custom ids
			var commonFilters = new Dictionary<string, IList<FilterValue>>(parameters.CommonFilters);

			var customIdFilters = new Dictionary<DrillDownKey, List<FilterValue>>();
			foreach (var dimensionIdsFilter in level.DimensionIdsFilters)
			{
				switch (dimensionIdsFilter.Key.Kind)
				{
					case DrillDownKind.Dimension:
						// Dimension filters are keyed by dimension id among the common filters.
						// Add throws when the request already holds a filter for that id.
						commonFilters.Add(dimensionIdsFilter.Key.DimensionId, dimensionIdsFilter.Value);
						break;

					case DrillDownKind.DateTime:
					case DrillDownKind.SwimlaneGroup:
					case DrillDownKind.ProcessFilterDefinition:
					case DrillDownKind.ProcessStep:
					case DrillDownKind.ProcessTransition:
						foreach (var item in dimensionIdsFilter.Value)
							MultiDictionary.Add(customIdFilters, dimensionIdsFilter.Key, item);
						break;
					default:
						throw new ArgumentOutOfRangeException("Kind");
				}
			}

			// When the level adds no custom id filters, the original ones are kept as they are.
			// Otherwise the two sets are merged; Add throws if both contain the same key.
			if (!customIdFilters.Any())
			{
				transposed.CustomIdFilters = parameters.CustomIdFilters;
			}
			else
			{
				parameters.CustomIdFilters.ForEach(item => customIdFilters.Add(item.Key, item.Value.ToList()));
				transposed.CustomIdFilters = customIdFilters.Select(item => Pair.Create(item.Key, item.Value.ToList().AsReadOnlyList<FilterValue>()))
															.ToDictionary()
															.AsReadOnly();
			}

			transposed.CommonFilters = commonFilters.AsReadOnly();

			transposed.ComponentName = parameters.ComponentName;
			transposed.DisplayRecordsOnLatestLevel = parameters.DisplayRecordsOnLatestLevel;
			transposed.DoNotCache = parameters.DoNotCache;

			transposed.DrillDownFilter = parameters.DrillDownFilter;
			if (parameters.DrillDownFilter != null)
			{
				var argument = parameters.DrillDownFilter;
				// The indexer throws unless OrderBy shares its OriginalId with the mapped first
				// result series.
				var newSeries = seriesMapping[argument.OrderBy];
				// Reuses the copied drill-down when one exists for the key, and otherwise copies
				// the filter's own drill-down onto the new series. The result must be a
				// ColumnScopeDrillDown.
				var newDrillDown = (ColumnScopeDrillDown) (drillDownMapping.GetValueOrDefault(argument.DrillDown.Key, null) ?? CopyDrillDown(argument.DrillDown, newSeries));


				transposed.DrillDownFilter = new DrillDownFilter(argument.FilterType, argument.Count, newDrillDown,
																 newSeries, argument.HasValues, argument.Values);
			}

			transposed.EmptyDimensionValue = parameters.EmptyDimensionValue;

			transposed.FinalFilters = parameters.FinalFilters;
			transposed.CustomValueFilters = parameters.CustomValueFilters;

			transposed.CustomCalendar = parameters.CustomCalendar;
			transposed.IsLoggingEnabled = parameters.IsLoggingEnabled;
			transposed.IsScatter = parameters.IsScatter;
			transposed.GeoParameters = parameters.GeoParameters;
			transposed.MetricIdForDrillDownToRecords = parameters.MetricIdForDrillDownToRecords;

			transposed.Paging = default(PagingOptions);
			transposed.ParameterValues = parameters.ParameterValues;

			transposed.ShowAllDimensionValues = parameters.ShowAllDimensionValues;
			transposed.ShowAllTimeIntervals = parameters.ShowAllTimeIntervals;
			transposed.SingleQueryOptimizationMode = parameters.SingleQueryOptimizationMode;

			// fixed sorting ordinal based on another parameter
			transposed.Sorting = parameters.Sorting
										   .Select(item => new {item, source = item.Key as ColumnDrillDown})
										   .Where(a => a.source != null)
										   .Select(a => new {a, drillDown = drillDownMapping.GetValueOrDefault(a.source.Key, null)})
										   .Where(a => a.drillDown != null)
										   .Select(a => Pair.Create<ReaderColumn, SortOptions>(a.drillDown, a.a.item.Value))
										   .ToOrderedDictionary()
										   .AsReadOnly();

			transposed.TimeColumnName = parameters.TimeColumnName;
			transposed.TimeInterval = parameters.TimeInterval;
			transposed.UserFilters = parameters.UserFilters;

			// Runs last, after the drill-downs, filters and sorting have all been assigned.
			transposed.NormalizeDrillDownFilter();
		}



		/// <summary>
		/// Puts the new filter before any existing filters for the key, and then assigns a newly
		/// built read-only dictionary to series.Filters.
		/// </summary>
		private static void AddFilter(ColumnAggregation series, DrillDownKey key, FilterValue filter)
		{
			if (series == null) throw new ArgumentNullException("series");
			if (filter == null) throw new ArgumentNullException("filter");

			IReadOnlyList<FilterValue> currentFilter;

			IEnumerable<FilterValue> newFilterValues = new[] {filter};
			if (series.Filters.TryGetValue(key, out currentFilter))
			{
				newFilterValues = newFilterValues.Concat(currentFilter);
			}

			var newFilter = newFilterValues.ToList().AsReadOnlyList();
			series.Filters = series.Filters.Append(Pair.Create(key, newFilter))
								   .ToDictionary()
								   .AsReadOnly();
		}

		/// <summary>
		/// Holds the transposed requests and the optional paging request, reads them through a
		/// caller-supplied reader, and joins their rows back into the original request's shape.
		/// </summary>
		internal sealed class TransposedRequest : TransposedRequestBase<ReaderParameters>
		{
			public TransposedRequest(Project project,
									 ReaderParameters parameters,
									 Metric metric,
									 IList<ReaderParameters> transposedParameters,
									 IList<DrillDownKey> additionalDrillDowns,
									 DrillDownKey? totalDrillDown = null,
									 ReaderParameters pagingFilter = null,
									 LogWriter log = null)
				: base(parameters, project, metric, transposedParameters, additionalDrillDowns, totalDrillDown, pagingFilter, log)
			{
			}

			/// <summary>
			/// Set after the paging values have been added, so a later GetValues call neither
			/// re-runs the paging request nor adds the filter again.
			/// </summary>
			private bool FilterApplied
			{
				get;
				set;
			}

			/// <summary>
			/// The first total count obtained, taken from the paging request or else from the first
			/// sub-total request. It stays null when neither gives one.
			/// </summary>
			private int? ResultsCount
			{
				get;
				set;
			}

			/// <summary>
			/// The reader returns a table and a total row count for one request. totalResultsCount
			/// is -1 when no count was obtained or the page is empty.
			/// </summary>
			public ResultTable GetValues(Func<ReaderParameters, Tuple<ResultTable, int>> reader, out int totalResultsCount)
			{
				if (reader == null) throw new ArgumentNullException("reader");

				List<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> results;

				if (!this.FilterApplied && this.PagingFilter != null)
				{
					this.Log.Print(String.Format("/* Paging request */"));

					var result = reader(this.PagingFilter);
					// Only the first count is kept, so repeated calls don't overwrite it.
					this.ResultsCount = this.ResultsCount ?? result.Item2;

					// An empty page means no level request can match, so a default result is
					// returned without running them.
					if (result.Item1 == null || !result.Item1.Rows.Any())
					{
						this.Log.Print(String.Format("/* No pagging values was found. Return empty result */"));
						totalResultsCount = -1;
						return ResultProcessing.GetDefaultResult(this.Parameters, null);
					}

					// The page is represented by the first drill-down value of each returned row.
					var values = FilterValue.In(result.Item1.Rows.Select(item => item.DrillDowns[0].Value));

					foreach (var parameter in this.TransposedParameters)
					{
						// The totals request is skipped. It is recognised as having a single
						// drill-down that isn't one of the original request's drill-downs, which
						// is the case when the first level has one key.
						if (this.Parameters.CalculateTotals &&
							parameter.DrillDowns.Count == 1 && !this.Parameters.DrillDowns.Contains(parameter.DrillDowns[0]))
							continue;

						AddFilter(parameter.Series[0], this.PagingFilter.DrillDowns[0].Key, values);
					}

					this.FilterApplied = true;
				}

				this.Log.Print(String.Format("/* Transposed requests */"));

				results = new List<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>(this.TransposedParameters.Count);
				foreach (var parameter in this.TransposedParameters)
				{
					var result = reader(parameter);
					// Only sub-total requests may supply the count, and only when the paging
					// request did not.
					if (parameter.CalculateSubTotals)
						this.ResultsCount = this.ResultsCount ?? result.Item2;

					// A null table counts as no rows, so every request still adds one entry to the
					// join.
					var rows = result.Item1 != null ? result.Item1.Rows : new ItemCollection<ResultRow>();
					var drillDowns = parameter.DrillDowns.Select(drillDown => drillDown.Key).ToItemCollection();

					results.Add(Pair.Create(drillDowns, rows));
				}

				// -1 signals that no total count is known.
				totalResultsCount = this.ResultsCount ?? -1;

				return this.Join(results, this.ResultsCount);
			}

			/// <summary>
			/// Builds one column key per original result series, by index, and delegates to the
			/// base Join with the query form of the original parameters.
			/// </summary>
			private ResultTable Join(IList<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> subResults, int? totalRowsCount)
			{
				if (subResults == null) throw new ArgumentNullException("subResults");

				var seriesKeys = Parameters.Results
										   .Select((item, idx) => ColumnKey.Create(Parameters, Metric, AdditionalDrillDowns, item, idx))
										   .ToList();

				var packageParameters = ReaderParametersConverter.AsQueryParameters(Parameters, Project);
				return this.Join(packageParameters, seriesKeys, subResults, totalRowsCount);
			}
		}

		/// <summary>
		/// Holds the ordered conditions under which transposing is skipped. Each condition pairs a
		/// predicate that is true when the request is unsuitable with the text logged for it.
		/// </summary>
		private static class TransposeRequestFilter
		{
			private static readonly ReadOnlyCollection<Filter<ReaderParameters>> Filters = BuildFilters();
			
			/// <summary>
			/// Returns true only when no condition matches. Only the first matching condition is
			/// logged.
			/// </summary>
			public static bool IsSatisfy(ReaderParameters parameters, LogWriter log = null)
			{
				if (parameters == null) throw new ArgumentNullException("parameters");

				var condition = Filters.FirstOrDefault(item => item.IsSatisfy(parameters));

				if (condition != null)
					PrintSkipCondition(condition.Condition, log);

				return condition == null;
			}

			public static void PrintSkipCondition(string condition, LogWriter log = null)
			{
				if (condition == null) throw new ArgumentNullException("condition");
				log.Print("/* Can't make optimize transpose request. Cause: {0} */", condition);
			}

			/// <summary>
			/// The list order decides which cause is logged. Transposing requires more than five
			/// results, at least one drill-down, at least one series filter, and equal summary
			/// type, mandatory flag, fill type, ObjectId and result filter across results.
			/// </summary>
			private static ReadOnlyCollection<Filter<ReaderParameters>> BuildFilters()
			{
				return new List<Filter<ReaderParameters>>
					   {
						   new Filter<ReaderParameters>(parameters => parameters.IsTransposingDisabled, "parameters.IsTransposingDisabled"),
						   new Filter<ReaderParameters>(parameters => !parameters.UseMetricReaders, "!parameters.UseMetricReaders"),
						   new Filter<ReaderParameters>(parameters => parameters.Series.All(item => !item.Filters.Any()),
														"parameters.Series.All(item=>!item.Filters.Any()"),
						   new Filter<ReaderParameters>(AutoMetricsCheck, String.Format("parameters has {0} with different characteristics", "AutoMetric")),
						   new Filter<ReaderParameters>(parameters => parameters.Results.Count <= 5, "parameters.Results.Count <= 5"),
						   new Filter<ReaderParameters>(parameters => parameters.DrillDowns.Count < 1, "parameters.DrillDowns.Count < 1"),
						   new Filter<ReaderParameters>(parameters => !parameters.Paging.IsEmpty && parameters.DrillDowns.Any(item => item.Key.IsTimed),
														"!parameters.Paging.IsEmpty && pparameters.DrillDowns.Any(item => item.Key.IsTimed)"),
						   new Filter<ReaderParameters>(parameters => parameters.MetricGroups.Any(), "parameters.MetricGroups.Any()"),
						   new Filter<ReaderParameters>(parameters => parameters.Results.Any(item => item.HasHistory), "parameters.Results.Any(item => item.HasHistory)"),
						   new Filter<ReaderParameters>(parameters => !parameters.Results.AllEqual(item => item.SummaryType),
														"!parameters.Results.AllEqual(item => item.SummaryType)"),
						   new Filter<ReaderParameters>(parameters => !parameters.Results.AllEqual(item => item.IsMandatory),
														"!parameters.Results.AllEqual(item => item.IsMandatory)"),
						   new Filter<ReaderParameters>(parameters => !parameters.Results.AllEqual(item => item.AbsentValuesFillType),
														"!parameters.Results.AllEqual(item => item.AbsentValuesFillType)"),
						   new Filter<ReaderParameters>(parameters => !parameters.Results.AllEqual(item => item.ObjectId), "!parameters.Results.AllEqual(item => item.ObjectId)"),
						   new Filter<ReaderParameters>(parameters => !parameters.Results.AllEqual(item => item.ResultFilter),
														"!parameters.Results.AllEqual(item => item.ResultFilter)"),
						   new Filter<ReaderParameters>(SeriesFiltersCheck,
														"Parameters.Results has filters that contains more than 1 values or with type is not WhereIn or Equal")
					   }.ToReadOnlyList();
			}

			/// <summary>
			/// True, meaning skip, when auto-metric series exist and either their roll-up types
			/// differ or their names differ. Requests without auto metrics pass.
			/// </summary>
			private static bool AutoMetricsCheck(ReaderParameters parameters)
			{
				if (parameters == null) throw new ArgumentNullException("parameters");

				if (!parameters.Series.Any(item => item.IsAutoMetric()))
					return false;

				// NOTE : if all autometrics in requests has same Aggregation, check AutoMetric.Name only
				//(or we get len(StatementDocument.IdState) parameters per request + transposer can't build request because all autoMetrics has difference ObjectId)
				var hasSameStatementType = parameters.Series.AllEqual(item => item.RollUpMethod?.RollUpType);

				// Equal roll-up types still require equal names; differing roll-up types always
				// skip.
				return hasSameStatementType ? !parameters.Series.AllEqual(item => item.Name) : true;
			}

			/// <summary>
			/// True when any filter key holds other than exactly one FilterValue, or any
			/// FilterValue has other than one value or isn't WhereIn or Equal. GetLevels relies on
			/// this for Single() and Values[0].
			/// </summary>
			private static bool SeriesFiltersCheck(ReaderParameters parameters)
			{
				if (parameters == null) throw new ArgumentNullException("parameters");
	
				return parameters.Results.Any(item => item.Filters.Values.Any(f => f.Count != 1)) ||
					   parameters.Results.Select(item => item.Filters.Values.SelectMany(f => f))
										 .SelectMany(filters => filters)
										 .Any(item => item.Values.Count != 1 || (item.FilterType != EFilterType.WhereIn && item.FilterType != EFilterType.Equal));
			}
		}
	}
}
