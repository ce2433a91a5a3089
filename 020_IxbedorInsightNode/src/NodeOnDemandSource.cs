/*
 * Turns one DB mapping query into per-source child queries, then joins their results, filters the
 * joined rows and aggregates them into a single ResultTable. Create builds a join plan whose child
 * parameters come from CreateChildrenParameters, which picks a record, metric pool or
 * translation-table builder by document type. CreateTasks makes one node task per planned
 * parameter set. JoinAndAggregate must receive the results in the join plan's item order. It joins
 * them, applies dimension-id and process filters, then aggregates additive and non-additive levels
 * through RowAggregator, grouping rows with comparers built from drill-down columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Holds the query parameters, join plan, project and aggregate levels, all set once at
	/// construction and read by every later step; instances come only from Create.
	/// </summary>
	internal class NodeOnDemandSource
	{
		#region Services

		/// <summary>
		/// Groups rows with the comparer from CreateRowComparer, using each row as its own key and
		/// element, so rows with equal drill-down columns share a group. Timed columns count as
		/// equal when they fall in the same interval. The comparer is built eagerly, but the
		/// grouping itself runs only when enumerated.
		/// </summary>
		private IEnumerable<IGrouping<ItemCollection<object>, ItemCollection<object>>> GroupBy(
			IEnumerable<DrillDownKey> drillDowns, IEnumerable<ItemCollection<object>> rows, NodeOnDemandRowAccessor accessor)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");
			if (accessor == null)
				throw new ArgumentNullException("accessor");

			var comparer = CreateRowComparer(drillDowns, accessor);
			var groups = rows.GroupBy(item => item, item => item, comparer);

			return groups;
		}

		/// <summary>
		/// An iterator, so the null checks and each aggregation run only when the caller
		/// enumerates, one output row per group. The foreach casts every grouping to ICollection,
		/// which the groupings produced by GroupBy satisfy.
		/// </summary>
		private static IEnumerable<ItemCollection<object>> Aggregate(IEnumerable<IGrouping<ItemCollection<object>, ItemCollection<object>>> sets, RowAggregator aggregator)
		{
			if (sets == null)
				throw new ArgumentNullException("sets");
			if (aggregator == null)
				throw new ArgumentNullException("aggregator");

			foreach (ICollection<ItemCollection<object>> set in sets)
			{
				var result = aggregator.Aggregate(set);
				yield return result;
			}
		}

		/// <summary>
		/// Private; Create is the entry point and builds the join plan passed in here.
		/// </summary>
		private NodeOnDemandSource(
			ObjectQueryParameters parameters, DbMappingJoinPlan joinPlan, Project project, AggregateLevelsBuilder.AggregateLevels levels)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (joinPlan == null)
				throw new ArgumentNullException("joinPlan");
			if (project == null)
				throw new ArgumentNullException("project");
			if (levels == null)
				throw new ArgumentNullException("levels");

			Parameters = parameters;
			JoinPlan = joinPlan;
			Project = project;
			Levels = levels;
		}

		#endregion

		#region Properties
		public Project Project { get; }

		private ObjectQueryParameters Parameters { get; }

		private DbMappingJoinPlan JoinPlan { get; }

		private AggregateLevelsBuilder.AggregateLevels Levels { get; }

		#endregion

		#region Methods

		/// <summary>
		/// The lambda captures parameters and the requested fields found once here. The join plan
		/// calls it for each source, passing that source's part of the split filter, so each child
		/// query keeps only its own fields and filters. useDbMappingTimeFilter is passed to the
		/// join plan unchanged.
		/// </summary>
		public static NodeOnDemandSource Create(
			ObjectQueryParameters parameters, Project project, IDBMappingDocument document, AggregateLevelsBuilder.AggregateLevels levels, bool useDbMappingTimeFilter = true)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (project == null)
				throw new ArgumentNullException("project");
			if (document == null)
				throw new ArgumentNullException("document");
			if (levels == null)
				throw new ArgumentNullException("levels");

			var finder = new OnDemandRequestedFieldsFinder(project);
			var fields = finder.FindDocumentRequestedFields(parameters);
			Func<DBMappingSourceBase, StatementDivider.FilterPart, ObjectQueryParameters> childrenParameters =
				(item, sourceFilter) => CreateChildrenParameters(item, parameters, fields, sourceFilter);
			var joinPlan = DbMappingJoinPlan.Create(document, project, parameters, childrenParameters, useDbMappingTimeFilter);

			return new NodeOnDemandSource(parameters, joinPlan, project, levels);
		}

		/// <summary>
		/// Creates one task per join-plan parameter set, in join-plan order. If any task cannot be
		/// created, the whole method returns null rather than a partial list, so callers must check
		/// for null.
		/// </summary>
		public IList<INodeTask> CreateTasks(NodeCalculation calculation)
		{
			if (calculation == null)
				throw new ArgumentNullException("calculation");

			var tasks = new List<INodeTask>();

			foreach (var pair in JoinPlan.Parameters)
			{
				var task = calculation.CreateTask(pair.Value);
				if (task == null)
					return null;
				tasks.Add(task);
			}
			return tasks;
		}

		/// <summary>
		/// The extractor from the join is used twice: once for the accessor that filters here and
		/// once again inside CalculateCore. Dimension filters run before process filters, and
		/// process filters also write process drill-down values into the surviving rows before
		/// aggregation.
		/// </summary>
		public ResultTable JoinAndAggregate(IList<Tuple<ObjectQueryParameters, ResultTable>> results, INodeOnDemandSource accessorSource, LogWriter log)
		{
			if (results == null)
				throw new ArgumentNullException("results");
			if (accessorSource == null)
				throw new ArgumentNullException("accessorSource");

			var joined = JoinSources(results, accessorSource, log);
			var accessor = accessorSource.CreateAccessor(joined.Item1);
			var rows = ApplyDimensionFilters(accessor, joined.Item2);
			rows = ApplyProcessValueFiltersAndDrilldowns(accessor, rows);

			return CalculateCore(rows, joined.Item1, accessorSource);
		}

		/// <summary>
		/// Returns the input list itself when there are no dimension-id filters. Otherwise a row is
		/// kept only if it passes every compiled predicate. The only call here relies on the
		/// default database type and null format.
		/// </summary>
		private ICollection<ItemCollection<object>> ApplyDimensionFilters(NodeOnDemandRowAccessor accessor, ICollection<ItemCollection<object>> rows,
			EDatabaseType databaseType = EDatabaseType.Unknown_Database, IFormatProvider format = null)
		{
			if (accessor == null)
				throw new ArgumentNullException("accessor");
			if (rows == null)
				throw new ArgumentNullException("rows");

			if (!Parameters.DimensionIdFilters.Any())
				return rows;

			// A filter counts only when its key names one of the query's drill-downs; the
			// predicate then reads that drill-down's column. Other keys are dropped at this point.
			var dimensionFilters = (from item in Parameters.DimensionIdFilters
				let drilldown = Parameters.DrillDowns.GetItemOrDefault(item.Key, null)
				where drilldown != null
				let idx = accessor.DrillDownIndexes[drilldown.Key]
				let lambda = BuildFilter(item.Value, idx, databaseType, format)
				select lambda.Compile()).ToList();

			// For record queries, a filter whose key matches a series source name also filters
			// that series' column, so one key can yield two predicates.
			if (Parameters.IsRecordQuery())
			{
				var seriesFilters = from item in Parameters.DimensionIdFilters
					let series = Parameters.Serieses.FirstOrDefault(s => s.Source.Name == item.Key)
					where series != null
					let idx = accessor.SeriesIndexes[series]
					let lambda = BuildFilter(item.Value, idx, databaseType, format)
					select lambda.Compile();
				dimensionFilters.AddRange(seriesFilters);
			}

			if (dimensionFilters.Any())
				return rows.Where(item => dimensionFilters.All(f => f(item))).ToList();
			return rows;
		}

		/// <summary>
		/// Builds a row predicate: the FilterValues are compiled once and ANDed, and the result is
		/// applied to the column at valueIdx. An empty filter list passes every row, since All over
		/// nothing is true. The shared ItemCollectionAccessor.Parameter binds the column read to
		/// the lambda's row argument.
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<ItemCollection<object>, bool>> BuildFilter(
			IEnumerable<FilterValue> filter, int valueIdx, EDatabaseType databaseType = EDatabaseType.Unknown_Database, IFormatProvider format = null)
		{
			Func<IEnumerable<FilterValue>, System.Linq.Expressions.Expression<Func<object, bool>>> buildPredicate = items =>
			{
				var predicates = items.Select(item => FilterExpressionBuilder.Build(item, databaseType, format).Compile()).ToList();
				return testValue => predicates.All(predicate => predicate(testValue));
			};
			var value = ItemCollectionAccessor.Value(valueIdx, null);

			return System.Linq.Expressions.Expression.Lambda<Func<ItemCollection<object>, bool>>(
				System.Linq.Expressions.Expression.Invoke(buildPredicate(filter), value),
				ItemCollectionAccessor.Parameter);
		}

		/// <summary>
		/// One matcher per process filter value entry; a row stays only if every matcher accepts
		/// it. JoinInnerly also changes accepted rows in place. With no entries, every row is kept
		/// in a new list.
		/// </summary>
		private ICollection<ItemCollection<object>> ApplyProcessValueFiltersAndDrilldowns(NodeOnDemandRowAccessor accessor, IEnumerable<ItemCollection<object>> rows)
		{
			var filtersAndDrilldowns = Parameters.ProcessFilterValues
				.Select(pair => new ProcessFilterAndDrilldowns(pair.Key.ProcessId, pair.CreateView(), JoinPlan.Document, accessor))
				.ToList();

			return rows.Where(row => filtersAndDrilldowns.All(fNdd => fNdd.JoinInnerly(row))).ToList();
		}

		/// <summary>
		/// results are read in order through itemIndex while the nested join items are flattened,
		/// so results must hold exactly one entry per join item in the same order. ToList makes
		/// that counter run once.
		/// </summary>
		private Tuple<NodeOnDemandRowExtractor, IList<ItemCollection<object>>> JoinSources(
			IList<Tuple<ObjectQueryParameters, ResultTable>> results, INodeOnDemandSource accessorSource, LogWriter log)
		{
			if (results == null)
				throw new ArgumentNullException("results");
			if (accessorSource == null)
				throw new ArgumentNullException("accessorSource");

			var joiner = new DbMappingSourcesJoiner(Project);
			var itemIndex = 0;
			// Each source becomes a tuple of join alias, column names from GetNames, and the
			// extracted row values.
			var sources = (from rootItems in JoinPlan.Items
				from joinItem in rootItems
				let tuple = results[itemIndex++]
				let itemNames = GetNames(tuple.Item1)
				let values = RowSetsJoiner.ExtractValues(tuple.Item2.GetRows())
				select Tuple.Create(joinItem.Alias, itemNames, values)).ToList();

			return joiner.Join(JoinPlan, sources, accessorSource.CreateExtractor, log);
		}

		/// <summary>
		/// Processes levels from most to fewest drill-downs. In additive mode each grouped level
		/// regroups the rows produced by the previous grouped level. For example, with levels of 3,
		/// 2 and 0 drill-downs, the 2-key level rolls up the 3-key aggregates, and the 0-key level
		/// gives one total row. Non-additive levels always group the original rows. A ToRecords
		/// level emits the current source without grouping. No levels gives an empty list.
		/// </summary>
		private List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>> Calculate(ICollection<ItemCollection<object>> rows,
			NodeOnDemandRowExtractor extractor, INodeOnDemandSource accessorSource, ICollection<AggregateLevelsBuilder.Level> levels, bool additive)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");
			if (extractor == null)
				throw new ArgumentNullException("extractor");
			if (accessorSource == null)
				throw new ArgumentNullException("accessorSource");
			if (levels == null)
				throw new ArgumentNullException("levels");

			if (!levels.Any())
				return new List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>>();

			var accessor = accessorSource.CreateAccessor(extractor);
			var aggregator = accessorSource.CreateAggregator(accessor);
			IEnumerable<ItemCollection<object>> source = rows;

			return (from level in levels.OrderByDescending(item => item.DrillDowns.Count)
				let sets = level.ToRecords ? null : GroupBy(level.DrillDowns, additive ? source : rows, accessor)
				let aggregations = level.ToRecords ? source : (source = Aggregate(sets, aggregator))
				let subtotal = aggregations.Select(row => accessor.GetRow(row, level, Parameters.Calendar))
				select Pair.Create(level, (ICollection<ResultRow>)subtotal.ToList())).ToList();
		}

		/// <summary>
		/// Both passes start from the same joined rows. Additive level results come before
		/// non-additive ones when the parts are merged into the final table.
		/// </summary>
		private ResultTable CalculateCore(ICollection<ItemCollection<object>> rows, NodeOnDemandRowExtractor extractor, INodeOnDemandSource accessorSource)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");
			if (extractor == null)
				throw new ArgumentNullException("extractor");
			if (accessorSource == null)
				throw new ArgumentNullException("accessorSource");

			var additive = Calculate(rows, extractor, accessorSource, Levels.Additive, true);
			var notAdditive = Calculate(rows, extractor, accessorSource, Levels.NotAdditive, false);
			var joiner = new ResultTablePartsJoiner(Parameters);

			return joiner.JoinLevels(additive.Concat(notAdditive));
		}

		/// <summary>
		/// Makes one series per record dimension, or only the requested ones when requestedFields
		/// is given. A null list means all fields. A series gets an AND result filter when filters
		/// has entries under its dimension key.
		/// </summary>
		private static ObjectQueryParameters CreateRecordParameters(RecordDocument record, ObjectQueryParameters parameters,
			HashSet<string> requestedFields = null, ItemMultiDictionary<DrillDownKey, FilterValue> filters = null, StatementDivider.TimeFilter timeFilter = null)
		{
			if (record == null)
				throw new ArgumentNullException("record");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			var recordId = record.ObjectId();
			var serieses = new List<QuerySeries>();

			foreach (var dimension in record.Dimensions().Where(item => requestedFields == null || requestedFields.Contains(item.Key)))
			{
				var series = new QuerySeries(new ObjectReference(recordId, dimension.Key), dimension.Key, null);
				ItemCollection<FilterValue> dimensionFilters;
				if (filters != null && filters.TryGetValue(DrillDownKey.Dimension(dimension.Key), out dimensionFilters))
					series.ResultFilter = FilterValue.And(dimensionFilters);
				serieses.Add(series);
			}

			// Starts from a copy of the parent parameters, then resets interval options and
			// row-count mode. It uses the time filter's range, or an unbounded range when there is
			// no time filter, and carries the parent's dimension, process and user filters.
			var result = new ObjectQueryParameters(parameters, false, null) { ObjectId = recordId };
			result.TimeInterval = timeFilter != null ? timeFilter.Interval.ToRange() : DateTimeRange.Infinity;
			result.MetricIntervalOptions = MetricIntervalOptions.Default;
			result.CalculateRowCountMode = default(CalculateRowCountMode);
			result.AllSerieses.Add(serieses);
			result.TimeDimensionId = timeFilter?.TimeDimensionId;
			result.DisplayRecordsOnLatestLevel = true;
			result.DimensionIdFilters.Add(parameters.DimensionIdFilters);
			result.ProcessFilters.Add(parameters.ProcessFilters);
			result.ProcessFilterValues.Add(parameters.ProcessFilterValues);
			result.UserFilters.Add(parameters.UserFilters);
			return result;
		}

		/// <summary>
		/// Translation tables get one series per requested dimension, named by the reference text.
		/// Only user filters are carried over; no time range or field filters are applied.
		/// </summary>
		private static ObjectQueryParameters CreateTranslationTableParameters(TranslationTable translationTable, ObjectQueryParameters parameters, HashSet<string> requestedFields)
		{
			if (translationTable == null)
				throw new ArgumentNullException("translationTable");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			var translationId = ObjectId.TranslationTable(translationTable);
			var result = new ObjectQueryParameters(parameters, false, null) { ObjectId = translationId };
			result.AllSerieses.Add(from item in translationTable.Dimensions()
				where requestedFields == null || requestedFields.Contains(item.Key)
				let reference = new ObjectReference(translationId, item.Key)
				select new QuerySeries(reference, reference.ToString(), null));
			result.UserFilters.Add(parameters.UserFilters);
			return result;
		}

		/// <summary>
		/// Adds one drill-down per pool dimension. requestedFields narrows them only when the pool
		/// stores data to the database; otherwise every dimension is kept.
		/// </summary>
		private static ObjectQueryParameters CreateMetricPoolParameters(MetricPool metricPool, ObjectQueryParameters parameters,
			HashSet<string> requestedFields = null, ItemMultiDictionary<DrillDownKey, FilterValue> filters = null, StatementDivider.TimeFilter timeFilter = null)
		{
			if (metricPool == null)
				throw new ArgumentNullException("metricPool");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			var poolId = metricPool.ObjectId();
			var drillDowns = (from dimension in metricPool.Dimensions()
				where !metricPool.StoreDataToDatabase || requestedFields == null || requestedFields.Contains(dimension.Key)
				let key = new DrillDownKey(dimension.Key)
				select new QueryDrillDown(key, null, null, 0, 0, false, default(EAbsentValuesFillType), null, null)).ToList();
			var timeInterval = DateTimeRange.Infinity;
			Metric template = metricPool.Template;

			// A timed template adds one time drill-down: the granulation's initial interval when
			// the pool is stored and the time field is requested, otherwise the raw time
			// dimension. The time range is narrowed only when the filter targets this same time
			// dimension.
			if (template.TimeDimensionId != null)
			{
				if (metricPool.StoreDataToDatabase && (requestedFields == null || requestedFields.Contains(template.TimeDimensionId)))
					drillDowns.Add(new QueryDrillDown(new DrillDownKey(metricPool.Template.StorageSettings.Granulation.InitialInterval),
						null, null, 0, 0, false, default(EAbsentValuesFillType), null, null));
				else
					drillDowns.Add(new QueryDrillDown(new DrillDownKey(template.TimeDimensionId),
						null, null, 0, 0, false, default(EAbsentValuesFillType), null, null));

				if (timeFilter != null && timeFilter.TimeDimensionId == template.TimeDimensionId)
					timeInterval = timeFilter.Interval.ToRange();
			}

			// Final filters keep only the incoming filters whose key equals one of the drill-down
			// keys just built; filters on any other field are left out here.
			var finalFilters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
			if (filters != null)
			{
				foreach (var drillDown in drillDowns)
				{
					ItemCollection<FilterValue> drillDownFilters;
					if (filters.TryGetValue(drillDown.Key, out drillDownFilters))
						finalFilters.Add(drillDown.Key, drillDownFilters);
				}
			}

			// One series per generated metric, referencing the metric with no field. Its result
			// filter is the AND of filters registered under the metric's name, or null when there
			// are none.
			var serieses = (from metric in metricPool.GeneratedMetrics
				let reference = new ObjectReference(ObjectId.Metric(metric.Document), null)
				let resultFilters = filters?.GetValueOrDefault(DrillDownKey.Dimension(metric.Name), null)
				select new QuerySeries(reference, metric.Name, null)
				{
					ResultFilter = resultFilters != null ? FilterValue.And(resultFilters) : null
				}).ToList();

			var result = new ObjectQueryParameters(parameters, false, null) { TimeInterval = timeInterval, ObjectId = poolId };
			result.DrillDowns.Add(drillDowns);
			result.AllSerieses.Add(serieses);
			result.UserFilters.Add(parameters.UserFilters);
			result.DimensionIdFilters.Add(parameters.DimensionIdFilters);
			result.FinalFilters.Add(finalFilters);
			result.ProcessFilters.Add(parameters.ProcessFilters);
			result.ProcessFilterValues.Add(parameters.ProcessFilterValues);
			return result;
		}

		/// <summary>
		/// Merges the source's own split filters, keyed by field dimension, with every parent
		/// series filter. It then looks up the fields requested for this source alias, where a null
		/// result means all fields, and dispatches on the document type. Any other document type
		/// throws ArgumentException.
		/// </summary>
		private static ObjectQueryParameters CreateChildrenParameters(DBMappingSourceBase source, ObjectQueryParameters parameters,
			OnDemandRequestedFieldsFinder.DocumentRequestedFields requestedFields, StatementDivider.FilterPart filterPart = null)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (requestedFields == null)
				throw new ArgumentNullException("requestedFields");

			var filters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
			// With no filter part, a time filter with both values null is used instead of null.
			var timeFilter = filterPart != null ? filterPart.TimeFilter : new StatementDivider.TimeFilter(null, null);

			if (filterPart != null)
			{
				foreach (var fieldFilter in filterPart.Filter)
					filters.Add(DrillDownKey.Dimension(fieldFilter.Field), new[] { fieldFilter.FilterValue });
			}
			filters.Add(parameters.Serieses.SelectMany(item => item.Filters));

			var document = source.SourceDocument.Document;
			var fields = requestedFields.Fields.GetValueOrDefault(source.AliasOrName, null);

			var record = document as RecordDocument;
			if (record != null)
				return CreateRecordParameters(record, parameters, fields, filters, timeFilter);

			var metricPool = document as MetricPool;
			if (metricPool != null)
				return CreateMetricPoolParameters(metricPool, parameters, fields, filters, timeFilter);

			var translationTable = document as TranslationTable;
			if (translationTable != null)
				return CreateTranslationTableParameters(translationTable, parameters, fields);

			throw new ArgumentException(string.Format("Node calculation doesn't support document {0} inside OnDemand StandardMetric", document.Name));
		}

		/// <summary>
		/// Two rows are equal when both are null, or when both have the same count and every
		/// drill-down column matches under its own comparer. With no drill-downs, all non-null rows
		/// of equal length are equal and hash to 1, so everything falls into one group.
		/// </summary>
		private IEqualityComparer<ItemCollection<object>> CreateRowComparer(IEnumerable<DrillDownKey> drillDowns, NodeOnDemandRowAccessor accessor)
		{
			if (drillDowns == null)
				throw new ArgumentNullException("drillDowns");
			if (accessor == null)
				throw new ArgumentNullException("accessor");

			var comparers = (from item in drillDowns
				let idx = accessor.DrillDownIndexes[item]
				let comparer = CreateDrillDownComparer(item)
				select Pair.Create(comparer, idx)).ToList();

			Func<ItemCollection<object>, ItemCollection<object>, bool> equals = (first, second) =>
			{
				if ((first == null ^ second == null) || (first != null && first.Count != second.Count))
					return false;
				if (first == null)
					return true;
				return !comparers.Any(item => !item.Key.Equals(first[item.Value], second[item.Value]));
			};
			// Each column hash is rotated right by its position plus one before the XOR. This
			// keeps equal values in different columns from cancelling out. For two columns with
			// hashes h0 and h1, the result is 1 ^ rotr(h0, 1) ^ rotr(h1, 2).
			Func<ItemCollection<object>, int> hashCode = items =>
			{
				var hash = 1;
				for (var index = 0; index < comparers.Count; index++)
				{
					var pair = comparers[index];
					hash ^= Comparers.RotateRight(pair.Key.GetHashCode(items[pair.Value]), index + 1);
				}
				return hash;
			};

			return Comparers.Create(equals, hashCode);
		}

		/// <summary>
		/// Non-timed drill-downs use the shared dimension comparer. Timed values must be DateTime
		/// and are compared by the start of their interval at the drill-down's frequency in the
		/// query calendar. Two dates in the same period therefore match. Hashing uses the same
		/// interval start, so it agrees with equals; null hashes to -1.
		/// </summary>
		private IEqualityComparer CreateDrillDownComparer(DrillDownKey drillDown)
		{
			if (!drillDown.IsTimed)
				return DimensionComparers.EqualityComparer;

			Func<object, object, bool> equals = (first, second) =>
			{
				if (first == null ^ second == null)
					return false;
				if (first == null)
					return true;

				var firstStart = QueryExtensions.IntervalStart((DateTime)first, drillDown.Frequency, Parameters.Calendar);
				var secondStart = QueryExtensions.IntervalStart((DateTime)second, drillDown.Frequency, Parameters.Calendar);
				return firstStart == secondStart;
			};
			Func<object, int> hashCode = item =>
			{
				var value = (DateTime?)item;
				if (!value.HasValue)
					return -1;
				return QueryExtensions.IntervalStart(value.Value, drillDown.Frequency, Parameters.Calendar).GetHashCode();
			};

			return Comparers.Create(equals, hashCode);
		}

		/// <summary>
		/// Column names follow the order of drill-downs, then series. Timed drill-downs take the
		/// join plan's time field for these parameters, or null if none is recorded. Metric pool
		/// series use the value dimension of the referenced metric, which must be a StandardMetric
		/// or the cast throws.
		/// </summary>
		private IList<string> GetNames(ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			var timeField = JoinPlan.TimeFields.GetValueOrDefault(parameters, null);
			var names = parameters.DrillDowns.Select(item => item.Key.IsTimed ? timeField : item.Key.DimensionId).ToList();
			var seriesNames = parameters.IsMetricPoolQuery()
				? parameters.Serieses.Select(item => ((StandardMetric)Project.Metrics[item.Source.ObjectId]).ValueDimensionId)
				: parameters.Serieses.Select(item => item.Source.Name);

			return names.Concat(seriesNames).ToList();
		}

		#endregion

		#region Propertes Classes

		/// <summary>
		/// Describes how one column is aggregated. AggregationKey is set only when an aggregation
		/// kind is given; otherwise it stays null, and RowAggregator uses the derived or per-row
		/// value instead.
		/// </summary>
		public sealed class ValueDescription
		{
			#region Constructors

			public ValueDescription(
				AggregationKind? aggregation, DimensionMetadata valueField, DimensionMetadata weightField = null, string constValue = null, bool hasDerivedAggregation = false)
			{
				if (aggregation != null)
					AggregationKey = new AggregationKey(aggregation.Value, valueField, weightField, constValue);
				HasDerivedAggregation = hasDerivedAggregation;
			}

			#endregion

			#region Properties

			public bool HasDerivedAggregation { get; private set; }

			public AggregationKey AggregationKey { get; private set; }

			#endregion
		}

		/// <summary>
		/// Holds one aggregation per column slot, indexed like the row columns, so aggregated rows
		/// keep the same layout as the input rows.
		/// </summary>
		public sealed class RowAggregator
		{
			#region Services

			/// <summary>
			/// Slots are sized for drill-downs, series and weights together and filled by the
			/// accessor's column indexes, which must fall within that count. Drill-down columns
			/// keep a row value. Series use their key's aggregation, or the derived or per-row
			/// value when the key is null. Weights always go through the factory.
			/// </summary>
			public static RowAggregator Create(NodeOnDemandRowAccessor accessor,
				IDictionary<QuerySeries, ValueDescription> serieses, IDictionary<NodeOnDemandRowExtractor.ColumnKey, ValueDescription> weights,
				LogWriter log = null)
			{
				if (accessor == null)
					throw new ArgumentNullException("accessor");
				if (serieses == null)
					throw new ArgumentNullException("serieses");
				if (weights == null)
					throw new ArgumentNullException("weights");

				var factory = new NodeOnDemandAggregationFactory(accessor, log);
				var count = accessor.DrillDownIndexes.Count + serieses.Count + weights.Count;
				var aggregators = new IAggregation<ItemCollection<object>>[count];
				var nextAggregators = new IAggregation<IAggregationResult>[count];

				foreach (var valueIdx in accessor.DrillDownIndexes.Values)
				{
					var aggregation = new FirstRowAggregation(valueIdx);
					aggregators[valueIdx] = aggregation;
					nextAggregators[valueIdx] = aggregation.Next();
				}

				foreach (var pair in accessor.SeriesIndexes)
				{
					var column = accessor.SeriesKeys[pair.Key];
					var settings = serieses[pair.Key];
					IAggregation<ItemCollection<object>> aggregation;

					if (settings.AggregationKey == null)
					{
						if (!settings.HasDerivedAggregation)
							aggregation = new FirstRowAggregation(pair.Value);
						else
							aggregation = new DerivedAggregation(accessor.Extractor.GetterByKey[column]);
					}
					else
						aggregation = factory.GetAggregation(settings.AggregationKey);
					aggregators[pair.Value] = aggregation;
					nextAggregators[pair.Value] = aggregation.Next();
				}

				foreach (var pair in accessor.WeightsIndexes)
				{
					var settings = weights[pair.Key];
					var aggregation = factory.GetAggregation(settings.AggregationKey);
					aggregators[pair.Value] = aggregation;
					nextAggregators[pair.Value] = aggregation.Next();
				}
				return new RowAggregator
				{
					Aggregators = aggregators.AsReadOnly(),
					NextAggregators = nextAggregators.AsReadOnly()
				};
			}
			#endregion

			#region Properties

			private IReadOnlyCollection<IAggregation<ItemCollection<object>>> Aggregators { get; set; }

			private IReadOnlyCollection<IAggregation<IAggregationResult>> NextAggregators { get; set; }

			#endregion

			#region Methods

			/// <summary>
			/// Takes a fresh aggregator from each aggregation on every call, so groups never share
			/// state. Every row is fed to every slot, and the results are read back in slot order
			/// to form one output row.
			/// </summary>
			public ItemCollection<object> Aggregate(ICollection<ItemCollection<object>> group)
			{
				if (group == null)
					throw new ArgumentNullException("group");

				var aggregators = Aggregators.Select(item => item.GetAggregator()).ToList();

				foreach (var row in group)
					foreach (var aggregator in aggregators)
						aggregator.Add(row);
				return aggregators.Select(item => item.GetResult().Value).ToItemCollection();
			}

			#endregion
		}
		#endregion

		#region Objects Name Classes
		/// <summary>
		/// Despite its name, this keeps the value of the last row added, or null if no row was
		/// added. For drill-down columns within one group this is the shared key value, but for
		/// timed keys it is whichever date in the interval came last.
		/// </summary>
		private sealed class FirstRowAggregation : IAggregation<ItemCollection<object>>
		{
			#region Fields

			/// <summary>
			/// Column index read from every row.
			/// </summary>
			private readonly int Index;

			#endregion

			#region Constructors

			public FirstRowAggregation(int index)
			{
				Index = index;
			}

			#endregion

			#region Methods

			/// <summary>
			/// Each call returns a new aggregator, so concurrent groups keep separate values.
			/// </summary>
			public IAggregator<ItemCollection<object>> GetAggregator()
			{
				return new Aggregator(Index);
			}

			public IAggregation<IAggregationResult> Next()
			{
				return null;
			}

			#endregion

			#region Classes

			/// <summary>
			/// Stores the last seen column value; each Add overwrites it.
			/// </summary>
			private class Aggregator : IAggregator<ItemCollection<object>>
			{
				#region Fields

				private readonly int Index;

				private object Value;

				#endregion

				#region Constructors

				public Aggregator(int index)
				{
					Index = index;
				}

				#endregion

				#region Methods

				public void Add(ItemCollection<object> item)
				{
					Value = item[Index];
				}

				public IAggregationResult GetResult()
				{
					return new ValueResult(Value);
				}

				public void Reset()
				{
					Value = null;
				}

				#endregion
			}
			#endregion
		}

		/// <summary>
		/// Computes a value from all rows of the group at once, through the extractor's getter,
		/// rather than row by row.
		/// </summary>
		private sealed class DerivedAggregation : IAggregation<ItemCollection<object>>
		{
			#region Fields

			private readonly NodeOnDemandRowExtractor.ValueGetter Getter;

			#endregion

			#region Constructors

			public DerivedAggregation(NodeOnDemandRowExtractor.ValueGetter getter)
			{
				if (getter == null)
					throw new ArgumentNullException("getter");

				Getter = getter;
			}

			#endregion

			#region Methods

			public IAggregator<ItemCollection<object>> GetAggregator()
			{
				return new Aggregator(Getter);
			}

			public IAggregation<IAggregationResult> Next()
			{
				return null;
			}

			#endregion

			#region Classes

			/// <summary>
			/// Buffers every row of the group until GetResult hands the whole list to the getter;
			/// Reset starts a new list.
			/// </summary>
			private class Aggregator : IAggregator<ItemCollection<object>>
			{
				#region Fields

				private readonly NodeOnDemandRowExtractor.ValueGetter Getter;

				#endregion

				#region Constructors

				public Aggregator(NodeOnDemandRowExtractor.ValueGetter getter)
				{
					if (getter == null)
						throw new ArgumentNullException("getter");

					Getter = getter;
					Values = new List<ItemCollection<object>>();
				}
				#endregion

				#region Properties

				private IList<ItemCollection<object>> Values { get; set; }

				#endregion

				#region Methods

				public void Add(ItemCollection<object> row)
				{
					Values.Add(row);
				}

				public IAggregationResult GetResult()
				{
					return new ValueResult(Getter.Get(Values));
				}

				public void Reset()
				{
					Values = new List<ItemCollection<object>>();
				}

				#endregion
			}
			#endregion
		}

		/// <summary>
		/// Wraps an already-computed aggregate value.
		/// </summary>
		private sealed class ValueResult : IAggregationResult
		{
			#region Constructors

			public ValueResult(object value)
			{
				Value = value;
			}
			#endregion

			#region Properties

			public object Value { get; private set; }

			#endregion
		}
		/// <summary>
		/// Lets the shared aggregation factory read columns through the row extractor's getters.
		/// </summary>
		private sealed class NodeOnDemandAggregationFactory : AggregationFactory<ItemCollection<object>>
		{
			#region Fields

			/// <summary>
			/// Selects the Get overload that takes a single row, so the built expression calls the
			/// per-row getter.
			/// </summary>
			private static readonly System.Reflection.MethodInfo GetMethod =
				typeof(NodeOnDemandRowExtractor.ValueGetter).GetMethod("Get", new[] { typeof(ItemCollection<object>) });

			private readonly NodeOnDemandRowAccessor Accessor;

			#endregion

			#region Constructors

			public NodeOnDemandAggregationFactory(NodeOnDemandRowAccessor accessor, LogWriter log = null)
				: base(log)
			{
				if (accessor == null)
					throw new ArgumentNullException("accessor");

				Accessor = accessor;
			}

			#endregion

			#region Methods

			/// <summary>
			/// Builds row =&gt; (dimension type)(source type)getter.Get(row). Converting object to
			/// a value type unboxes and needs the exact boxed type. A source int bound to a decimal
			/// dimension is therefore unboxed as int first and then widened to decimal. The second
			/// conversion is added only when the two types differ.
			/// </summary>
			protected override System.Linq.Expressions.LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension)
			{
				if (dimension == null)
					throw new ArgumentNullException("dimension");

				// The flag is true when the key's value field is not this dimension, such as a
				// weight field, so a different column getter is chosen.
				var columnKey = NodeOnDemandRowExtractor.ColumnKey.From(key, key.Value != dimension);
				var valueGetter = Accessor.Extractor.GetterByKey[columnKey];
				var sourceType = Accessor.DbMapping.SourceFieldType(dimension.Key) ?? dimension.Type;
				var getValue = System.Linq.Expressions.Expression.Call(
					System.Linq.Expressions.Expression.Constant(valueGetter),
					GetMethod,
					ItemCollectionAccessor.Parameter);
				var convertedEnd = System.Linq.Expressions.Expression.Convert(getValue, sourceType.GetRuntimeType());
				if (sourceType != dimension.Type)
					convertedEnd = System.Linq.Expressions.Expression.Convert(convertedEnd, dimension.Type.GetRuntimeType());
				return System.Linq.Expressions.Expression.Lambda(convertedEnd, ItemCollectionAccessor.Parameter);
			}
			#endregion
		}
		#endregion

		#region Services 2
		/// <summary>
		/// Inner-joins rows against one process's filter table. A row matches on the values of its
		/// process key fields, and a match also fills in that process's drill-down columns.
		/// </summary>
		private class ProcessFilterAndDrilldowns
		{
			#region Fields

			private readonly NodeOnDemandRowExtractor.ValueGetter[] columnsWithProcessKeyFields;

			private readonly List<int> processDrilldownsIndexes;

			/// <summary>
			/// Maps the process key values of a row to the drill-down values to write; keys are
			/// compared column by column with each dimension's comparer.
			/// </summary>
			private readonly Dictionary<IList<object>, IReadOnlyList<object>> filterTable;
			#endregion

			#region Constructors

			public ProcessFilterAndDrilldowns(ObjectId processId, ProcessFilterValues.View filter, IDimensionItemsHolder rowsMetadata, NodeOnDemandRowAccessor accessor)
			{
				if (filter == null)
					throw new ArgumentNullException("filter");
				if (rowsMetadata == null)
					throw new ArgumentNullException("rowsMetadata");
				if (accessor == null)
					throw new ArgumentNullException("accessor");

				// Dimensions linked to this process. When there are none, the lookup table is not
				// built and every row is accepted.
				var dimensions = rowsMetadata.Dimensions().Where(d => d.ProcessProperties.Any(pp => pp.ObjectId == processId)).Select(d => d.Key).ToList();

				if (!dimensions.Any())
				{
					columnsWithProcessKeyFields = new NodeOnDemandRowExtractor.ValueGetter[0];
					return;
				}

				var comparers = dimensions.Select(DimensionComparers.GetEqualityComparer).ToArray();
				Func<IList<object>, int> hashCode = row =>
					row.Select((value, colIndex) => comparers[colIndex].GetHashCode(value)).CombineHashCodes();
				Func<IList<object>, IList<object>, bool> equals = (left, right) =>
				{
					for (var colIndex = 0; colIndex < left.Count; colIndex++)
						if (!comparers[colIndex].Equals(left[colIndex], right[colIndex]))
							return false;
					return true;
				};
				filterTable = new Dictionary<IList<object>, IReadOnlyList<object>>(Comparers.Create(equals, hashCode));

				// Entries whose property values are all null are skipped. Duplicate non-null key
				// tuples make Dictionary.Add throw.
				foreach (var propertiesAndDrillDowns in filter.GetPropertiesAndDrillDowns(dimensions))
				{
					var properties = propertiesAndDrillDowns.Properties.ToList();
					if (properties.All(p => p == null))
						continue;
					filterTable.Add(properties, propertiesAndDrillDowns.DrillDowns);
				}

				// Target columns for this process's drill-downs, in the order of their lookup
				// values.
				processDrilldownsIndexes = accessor.DrillDownIndexes
					.Where(a => a.Key.IsProcess && a.Key.ProcessId == processId).Select(a => a.Value).ToList();
				// For each process dimension, the first extractor getter whose column has that
				// dimension id; First throws if none exists.
				columnsWithProcessKeyFields = dimensions.Select(d => accessor.Extractor.GetterByKey
					.First(g => g.Key.DimensionId == d).Value).ToArray();
			}

			#endregion

			#region Methods

			/// <summary>
			/// Rows with no table entry are rejected. For a match, the looked-up drill-down values
			/// are written into the row in place, by position, so the entry must hold at least one
			/// value per process drill-down column.
			/// </summary>
			public bool JoinInnerly(ItemCollection<object> row)
			{
				if (row == null)
					throw new ArgumentNullException("row");

				if (columnsWithProcessKeyFields.Length == 0)
					return true;

				var values = columnsWithProcessKeyFields.GetValuesFrom(row);
				IReadOnlyList<object> columns;

				if (!filterTable.TryGetValue(values, out columns))
					return false;

				for (var processDrilldownIndex = 0; processDrilldownIndex < processDrilldownsIndexes.Count; processDrilldownIndex++)
				{
					var targetIndex = processDrilldownsIndexes[processDrilldownIndex];
					row[targetIndex] = columns[processDrilldownIndex];
				}
				return true;
			}

			#endregion
		}
		#endregion
	}
}
