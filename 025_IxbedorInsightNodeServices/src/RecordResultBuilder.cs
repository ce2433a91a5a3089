using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;
using IxbeDor.Insight.DBCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using FilterValue = IxbeDor.Insight.DataProcessing.FilterValue;

namespace Ixbedor.Insight.Node.Services
{
	/// <summary> Execute record report calculation plan to provide results to client. </summary>
	internal sealed class RecordResultBuilder<TModel> : ResultBuilder<TModel, TModel> where TModel : class
	{
		/// <summary>
		/// Relies on the first public method named "Where" on Enumerable being the (source,
		/// predicate) overload taking Func&lt;T, bool&gt;; BuildModelFilter closes it over TModel
		/// and passes a Func&lt;TModel, bool&gt; lambda, so picking the indexed overload would make
		/// Expression.Call throw.
		/// </summary>
		private static readonly MethodInfo WhereInfoGeneric = typeof(Enumerable).GetMethods().First(item => item.Name == "Where");
		/// <summary>
		/// Shared by every compiled filter lambda for this TModel; the same instance must be used
		/// both in the body and as the lambda parameter, or the expression fails to compile.
		/// </summary>
		private static readonly ParameterExpression ParameterRow = Expression.Parameter(typeof(TModel), "row");
		private static readonly ParameterExpression ParameterRows = Expression.Parameter(typeof(IEnumerable<TModel>), "rows");
		/// <summary>
		/// Bound once per TModel so each filter expression can call Accessor.GetDimension(row,
		/// dimensionId) without a reflection lookup per row.
		/// </summary>
		private static readonly MethodInfo GetDimensionMethod = typeof(IObjectAccessor<TModel>).GetMethod(nameof(IObjectAccessor<TModel>.GetDimension));

		/// <summary>
		/// The aggregation factory is passed only when there is a drill-down or raw records are not
		/// shown on the latest level; a plain record listing with no drill-downs gets null, and
		/// null parameters also give null.
		/// </summary>
		public RecordResultBuilder(ModelContainers containers, ObjectQueryParameters parameters, RowContainer<TModel> rows,
			AggregationFactory<TModel> aggregationFactory, LogWriter? log = null)
			// Try use aggregation is there any drilldown in report.
			: base(containers, parameters, rows, parameters is not null && (parameters.DrillDowns.Count > 0 || !parameters.DisplayRecordsOnLatestLevel) ? aggregationFactory : null, log)
		{
		}

		/// <summary> Convert grouped rows into rows for result table. </summary>
		/// <remarks> 
		/// Take grouping "rows" and aggregated results, that was grouped in level. 
		/// And create result table rows. To be in <see cref="ResultTable"/>.
		/// </remarks>
		/// <param name="parts"> Collection of aggregated level(s) with serieses that calculated into it. </param>
		/// <returns> Return filled <see cref="ResultTable"/> with <see cref="ResultRow"/> in it. </returns>
		private ResultTable JoinResults(IEnumerable<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>> parts)
		{
			if (parts is null)
			{
				throw new ArgumentNullException(nameof(parts));
			}

			var joiner = new ResultTablePartsJoiner(Parameters);
			return joiner.JoinLevels(parts);
		}

		/// <summary>
		/// Build a result row with values for each of the requested series.
		/// If a series has a dimension source the value for the series will be taken from the source row's dimension,
		/// otherwise series with a value roll-up get 1 and all others get null.
		/// </summary>
		private ResultRow GetToRecordRow(IEnumerable<DrillDownKey> drillDownKeys, IEnumerable<QuerySeries> series, TModel row)
		{
			if (drillDownKeys is null)
			{
				throw new ArgumentNullException(nameof(drillDownKeys));
			}

			// Prepare drill down part of result row.
			var drillDowns = GetResultDrillDowns(row, drillDownKeys);
			// Per series: a dimension source reads the row's dimension value, a Value roll-up
			// counts the record as 1, anything else stays null so the cell exists but is empty.
			var serieses = series
				.Select(item => new
				{
					item,
					value = item.Source.HasName
						? Accessor.GetDimension(row, item.GetDimensionName())
						: !item.RollUpMethod.IsNullOrEmpty() && item.RollUpMethod.RollUpType == IxbeDor.Insight.DataDefs.KPITypeData.EStatementType.NumberFunctionForEvent
							? (object)1
							: null,
				})
				.Select(b => new ResultCell(b.value));
			return new ResultRow(drillDowns, serieses);
		}

		#region Group & Calculate

		/// <summary>
		/// Aggregate grouped item of one level.
		/// Generics signature is a little hard because this method is hot path for one level result and called one to check is
		/// records to records transformation needed or not. For the best performance the signature is a little bit ugly.
		/// </summary>
		/// <param name="level">Level that should be aggregated.</param>
		/// <param name="groups">Grouped by level <see cref="TModel"/> rows to aggregate.</param>
		/// <returns>Aggregated level.</returns>
		private IEnumerable<Grouping> Aggregate(AggregateLevelsBuilder.Level level, IEnumerable<IGrouping<TModel, TModel>> groups)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groups is null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			// Picks first-stage aggregations, which fold raw TModel rows; the overloads over
			// Grouping use NextAggregations, which fold already aggregated results.
			var aggregations = level.SeriesIndexes.Select(item => this.FirstAggregations[item]).ToList();
			var aggregates = groups
				.Select(rows => new { rows, source = rows as ICollection<TModel> })
				.Select(b => new { b.rows, results = Aggregate(b.rows, aggregations) })
				.Select(b => new { b, resultDrilldowns = GetResultDrillDowns(b.rows.Key, level.DrillDowns) })
				.Select(b => Grouping.Create(b.b.rows.Key, b.resultDrilldowns, b.b.results));
			return aggregates;
		}

		/// <summary>
		/// Aggregate grouped item of one level.
		/// Generics signature is a little hard because this method is hot path for one level result and called one to check is
		/// records to records transformation needed or not. For the best performance the signature is a little bit ugly.
		/// </summary>
		/// <param name="level">Level that should be aggregated.</param>
		/// <param name="groups">Grouped by level <see cref="Grouping"/> list.</param>
		/// <returns>Aggregated level.</returns>
		private IEnumerable<Grouping> Aggregate(AggregateLevelsBuilder.Level level, IEnumerable<IGrouping<Grouping, Grouping>> groups)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groups is null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			// Next-stage aggregations combine partial results from the previous level, so this
			// path is only valid when the series are additive.
			var nextAggregations = level.SeriesIndexes.Select(item => this.NextAggregations[item]).ToList();
			var aggregates = groups
				.Select(rows => new { rows, source = rows as ICollection<TModel> })
				.Select(b => new { b.rows, results = Aggregate(b.rows, nextAggregations) })
				.Select(b => new { b, resultDrilldowns = GetResultDrillDowns(b.rows.Key.Key, level.DrillDowns) })
				.Select(b => Grouping.Create(b.b.rows.Key.Key, b.resultDrilldowns, b.b.results));
			return aggregates;
		}

		/// <summary>
		/// Regroupe level when grouping already on first level and we want to add one or more drill down to current level.
		/// </summary>
		private ICollection<Grouping> AggregateFirst(AggregateLevelsBuilder.Level level, IEnumerable<TModel> rows, CancellationToken cancellationToken = default)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}

			// Dummy optimization when verbose log disabled. Measure high precision execution time has cost!
			if (Log.IsVerboseEnabled())
			{
				// The groups are materialised inside the measurement so the timing covers the
				// grouping itself and not just building a deferred query.
				var groups = Measure("Grouping   ", () => GroupBy(level.DrillDowns, rows).AsCollection());
				return Measure("Aggregating", () => Aggregate(level, groups), item => item.AsCollection());
			}
			else
			{
				var groups = GroupBy(level.DrillDowns, rows);
				return Aggregate(level, groups).AsCollection();
			}
		}

		/// <summary>
		/// Regroupe level when grouping already on first level and we want to add one or more drill down to current level.
		/// </summary>
		private ICollection<Grouping> AggregateNext(AggregateLevelsBuilder.Level level, IEnumerable<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groupings is null)
			{
				throw new ArgumentNullException(nameof(groupings));
			}

			// Dummy optimization when verbose log disabled. Measure high precision execution time has cost!
			if (Log.IsVerboseEnabled())
			{
				// Same reason: without AsCollection the deferred GroupBy would run later, inside
				// the aggregation timing.
				var groups = Measure("Re-Grouping       ", () => GroupBy(level.DrillDowns, groupings), item => item.AsCollection());
				return Measure("Re-Aggregating    ", () => Aggregate(level, groups), item => item.AsCollection());
			}
			else
			{
				var groups = GroupBy(level.DrillDowns, groupings);
				return Aggregate(level, groups).AsCollection();
			}
		}

		#endregion

		#region Calculate One Null Level in info

		/// <inheritdoc/>
		protected override ResultTable CalculateCore(CancellationToken cancellationToken = default)
		{
			// The levels are split into additive ones, which may be built from the previous
			// level's groupings, and non-additive ones, which always regroup the source rows.
			var aggregateLevels = AggregateLevelsBuilder.BuildForRecord(Parameters, true);
			var hasMultiLevelReport = aggregateLevels.LevelsCount > 1;

			// With more than one level the filtered rows are enumerated once per level, so they
			// are materialised to run the select and filters once; a single level can stay lazy.
			IEnumerable<TModel> filteredRows = hasMultiLevelReport ? Select(cancellationToken).AsCollection() : Select(cancellationToken);
			var rows = filteredRows.AsParallel();
			// Additive levels run first only for ordering of parts; both calls get the same rows,
			// and each chains its own aggregates.
			var additiveParts = Calculate(aggregateLevels.Additive, rows, true, cancellationToken);
			var notAdditiveParts = Calculate(aggregateLevels.NotAdditive, rows, false, cancellationToken);

			var parts = additiveParts.Concat(notAdditiveParts);
			var joined = Log.IsVerboseEnabled()
				? Measure("Join result parts", () => JoinResults(parts))
				: JoinResults(parts);
			var project = Containers.Projects[Parameters.SourceId];
			// Applied after joining so it sees the joined result rows, and to partial rows one
			// group at a time; their keys are kept as they are.
			var metricFilter = DrillDownToRecordGridFilter.Build(Parameters, project);
			if (metricFilter is not null)
			{
				// A new table is built holding only Rows and PartialRows, so any other state of
				// the joined table is not carried over.
				joined = new ResultTable
				{
					Rows = { joined.Rows.Where(metricFilter) },
					PartialRows = { joined.PartialRows.Select(partial => new KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(partial.Key, partial.Value.Where(metricFilter).AsItemCollection())) },
				};
			}

			// Translations and post-processing run here only on the fast path for non auto-metric
			// queries; otherwise the joined table is returned unprocessed.
			if (NodeConfiguration.UseRecordFastCalculation && !Parameters.IsAutoMetricQuery())
			{
				this.ApplyTranslations(joined, cancellationToken);

				return Log.IsVerboseEnabled()
					? Measure("Postprocessing result", () => PostProcessing(joined, project))
					: PostProcessing(joined, project);
			}
			else
			{
				return joined;
			}
		}

		#endregion

		#region Select

		/// <inheritdoc />
		protected override IEnumerable<TModel> SelectCore(CancellationToken cancellationToken = default)
		{
			var rowFilters = GetFilters();
			var timeDimension = !string.IsNullOrEmpty(Parameters.TimeDimensionId) ? Parameters.TimeDimensionId : null;
			// The main interval comes first, followed by one interval per summary type filter;
			// Rows.Select gets them all in one call.
			var timeInterval = new List<DateTimeRange>() { Parameters.TimeInterval };
			var timeTypeIntervals = Parameters.GetSummaryTypeFilters();
			timeInterval.AddRange(timeTypeIntervals);
			var rows = Rows.Select(timeInterval, rowFilters, null, timeDimension, Log, cancellationToken);

			// fast calculation should have filter by drill-downs
			if (NodeConfiguration.UseRecordFastCalculation)
			{
				var filters = this.GetTranslationDependentFilters(Parameters);
				var filterExpression = this.BuildModelFilter(Metadata, Parameters, filters, Containers, cancellationToken: cancellationToken);
				if (filterExpression != null)
				{
					// Compiled and run once per query; ToList materialises the result so the
					// translation lookups in the block are not repeated on later enumerations.
					rows = filterExpression.Compile().Invoke(rows).ToList();
					Log.Print($"Executed rows filtration by translation depended filters");
				}
			}

			// Dimension filters from series and final filters run after the translation filter, on
			// raw dimension values.
			return ApplyDimensionFilters(rows);
		}

		private IEnumerable<TModel> ApplyDimensionFilters(IEnumerable<TModel> rows, EDatabaseType databaseType = EDatabaseType.MS_SQL_Server, IFormatProvider? format = null)
		{
			Func<IEnumerable<FilterValue>, Expression<Func<object, bool>>> buildFilter = (items) =>
			{
				// All filter values for one dimension must pass (AND); an empty list matches every
				// row, because All is true on empty input.
				var predicats = items.Select(item => ((Expression<Func<object, bool>>)FilterExpressionBuilder.Build(item, databaseType, format)).Compile()).ToList();
				return testValue => predicats.All(predicate => predicate(testValue));
			};
			var accessor = Expression.Constant(this.Accessor);

			var predicates =
				this.Parameters.AllSerieses.SelectMany(series => series.Filters)
				.Where(filter => filter.Key.IsDimension)
				.Select(filter => Pair.Create(filter.Key.DimensionId, filter.Value));
			var finalFilters =
				this.Parameters.FinalFilters.Where(item => item.Key.IsDimension && this.Parameters.DrillDowns.Contains(item.Key))
				.Select(item => Pair.Create(item.Key.DimensionId, item.Value));
			var filters = predicates.Concat(finalFilters)
				.Select(item => new { item, dimension = this.Metadata.Dimensions[item.Key] })
				.Select(b => new { b, value = Expression.Call(accessor, GetDimensionMethod, ParameterRow, Expression.Constant(b.item.Key)) })
				.Select(b => new { b, newFilter = buildFilter(b.b.item.Value) })
				.Select(b => new { b, invoke = Expression.Invoke(b.newFilter, b.b.value) })
				.Select(b => new { b, lambda = Expression.Lambda<Func<TModel, bool>>(b.invoke, ParameterRow) })
				.Select(b => b.lambda.Compile())
				.ToList();
			// With no filters the sequence is returned untouched, so no per-row delegate is added.
			if (filters.Any())
			{
				rows = rows.Where(item => filters.All(f => f(item)));
			}
			return rows;
		}

		private IReadOnlyDictionary<string, ICollection<IxbeDor.Insight.DataProcessing.FilterValue>> GetTranslationDependentFilters(ObjectQueryParameters parameters)
		{
			if (parameters is null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var dimensions = this.Metadata.Metadata.Dimensions;
			// Only final filters on dimensions that have a translation take part; unknown
			// dimension ids give null and are dropped, not thrown.
			IEnumerable<KeyValuePair<string, FilterValue>> filters = parameters.FinalFilters.Select(item => new { item, dimension = dimensions.GetItemOrDefault(item.Key.DimensionId, null) })
				.Where(b => b.dimension?.Translation is not null)
				.SelectMany(b => b.item.Value, (b, filter) => Pair.Create(b.item.Key.DimensionId, filter));
			// Series result filters are added only when the parameters allow filtering before
			// aggregation; otherwise they would change aggregated values.
			if (parameters.CanApplySeriesFiltersBeforeAggregation())
			{
				var seriesFilters = parameters.Serieses
					.Where(series => series.Translation is not null && series.ResultFilter is not null && dimensions.Contains(series.Source.Name))
					.Select(series => Pair.Create(series.Source.Name, series.ResultFilter));
				filters = filters.Concat(seriesFilters);
			}

			// Filters are grouped by key, so several values for one dimension or series end up in
			// one list and are ANDed later.
			return filters
				.GroupBy(item => item.Key, item => item.Value)
				.Select(group => Pair.Create(group.Key, group.ToReadOnlyList() as ICollection<FilterValue>))
				.ToDictionary();
		}

		private void ApplyTranslations(ResultTable result, CancellationToken cancellationToken = default)
		{
			if (result is null)
			{
				throw new ArgumentNullException(nameof(result));
			}

			var translationExp = new TranslationTableExpressions(Containers, Parameters, Log);
			var applyTranslations = translationExp.Build(cancellationToken);
			using (Log.StartStopwatch("Apply translations"))
			{
				// Partial rows carry their own drill-down keys per part; without them the whole
				// table uses the query's drill-down keys.
				if (result.HasPartialRows)
				{
					foreach (var item in result.PartialRows)
					{
						applyTranslations(item.Key, item.Value);
					}
				}
				else
				{
					applyTranslations(Parameters.DrillDowns.Keys(), result.Rows);
				}
				if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
				{
					// Totals are translated as one row with no drill-down keys, so only series
					// cells are affected.
					applyTranslations(Enumerable.Empty<DrillDownKey>(), new List<ResultRow> { new ResultRow(null, result.TotalCells) });
				}
			}
		}

		#endregion

		#region Calculate

		private List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>> Calculate(ICollection<AggregateLevelsBuilder.Level> levels
			, IEnumerable<TModel> rows, bool isAdditive, CancellationToken cancellationToken = default)
		{
			if (levels is null)
			{
				throw new ArgumentNullException(nameof(levels));
			}
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}

			var parts = new List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>>(levels.Count);
			ICollection<Grouping>? aggregates = null;
			foreach (var level in levels)
			{
				// Aggregate records by extended groupping and aggregate each new aggregator record with all series/series.aggregator pairs.
				ICollection<ResultRow> resultLevelRecords;
				if (level.ToRecords)
				{
					resultLevelRecords = DrillDownToRecords(rows, level);
				}
				else
				{
					// An additive level reuses the previous level's groupings and regroups them;
					// the first level, or any non-additive one, groups the source rows. A records
					// level leaves aggregates unchanged, so the next additive level chains from
					// the last aggregated one.
					aggregates = isAdditive && aggregates is not null
						? AggregateNext(level, aggregates, cancellationToken)
						: AggregateFirst(level, rows, cancellationToken);

					resultLevelRecords = aggregates.Select(item => item.Row).AsCollection();
				}
				parts.Add(Pair.Create(level, resultLevelRecords));
			}
			return parts;
		}

		#endregion

		#region DrillDown To Records

		private ICollection<ResultRow> DrillDownToRecords(IEnumerable<TModel> rows, AggregateLevelsBuilder.Level level)
		{
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}

			Func<ICollection<ResultRow>> createLevel = () =>
				rows.Select(item => GetToRecordRow(level.DrillDowns, level.Series, item)).AsCollection();
			// Strategy creating records level.
			ICollection<ResultRow> records = Log.IsVerboseEnabled()
				? Measure("To records   ", () => createLevel())
				: createLevel();
			return records;
		}

		#endregion

		#region RecordResultBuilder

		#region RecordResultBuilder override

		/// <inheritdoc/>
		protected override IEnumerable<TModel> Wrap(IEnumerable<TModel> rows)
		{
			return rows;
		}

		/// <inheritdoc/>
		protected override TModel GetModel(TModel row)
		{
			return row;
		}

		#endregion

		#region Calculate (parallel grouping)

		private List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>> Calculate(ICollection<AggregateLevelsBuilder.Level> levels
			, ParallelQuery<TModel> rows, bool isAdditive, CancellationToken cancellationToken = default)
		{
			if (levels is null)
			{
				throw new ArgumentNullException(nameof(levels));
			}
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}

			var parts = new List<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>>(levels.Count);
			ICollection<RecordResultBuilder<TModel>.Grouping>? aggregates = null;
			foreach (var level in levels)
			{
				// Aggregate records by extended groupping and aggregate each new aggregator record with all series/series.aggregator pairs.
				if (level.ToRecords)
				{
					// Strategy creating records level.
					var records = DrillDownToRecords(rows, level);
					parts.Add(Pair.Create(level, records));
				}
				else
				{
					// Same chaining as the sequential overload; the prior groupings are
					// parallelised again for regrouping.
					aggregates = isAdditive && aggregates is not null
						? AggregateNext(level, aggregates.AsParallel(), cancellationToken)
						: AggregateFirst(level, rows, cancellationToken);
					var resultLevelRecords = aggregates.Select(item => item.Row).AsCollection();

					parts.Add(Pair.Create(level, resultLevelRecords));
				}
			}
			return parts;
		}

		/// <summary>
		/// Aggregate grouped item of one level.
		/// Generics signature is a little hard because this method is hot path for one level result and called one to check is
		/// records to records transformation needed or not. For the best performance the signature is a little bit ugly.
		/// </summary>
		/// <param name="level">Level that should be aggregated.</param>
		/// <param name="groups">Grouped by level <see cref="TModel"/> rows to aggregate.</param>
		/// <returns>Aggregated level.</returns>
		private ParallelQuery<Grouping> Aggregate(AggregateLevelsBuilder.Level level, ParallelQuery<IGrouping<TModel, TModel>> groups)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groups is null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			var aggregations = level.SeriesIndexes.Select(item => this.FirstAggregations[item]).ToList();
			var aggregates = groups
				.Select(rows => new { rows, source = rows as ICollection<TModel> })
				.Select(b => new { b.rows, results = Aggregate(b.rows, aggregations) })
				.Select(b => new { b, resultDrilldowns = GetResultDrillDowns(b.rows.Key, level.DrillDowns) })
				.Select(b => Grouping.Create(b.b.rows.Key, b.resultDrilldowns, b.b.results));
			return aggregates;
		}

		/// <summary>
		/// Aggregate grouped item of one level.
		/// Generics signature is a little hard because this method is hot path for one level result and called one to check is
		/// records to records transformation needed or not. For the best performance the signature is a little bit ugly.
		/// </summary>
		/// <param name="level">Level that should be aggregated.</param>
		/// <param name="groups">Grouped by level <see cref="Grouping"/> list.</param>
		/// <returns>Aggregated level.</returns>
		private ParallelQuery<Grouping> Aggregate(AggregateLevelsBuilder.Level level, ParallelQuery<IGrouping<Grouping, Grouping>> groups)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groups is null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			var nextAggregations = level.SeriesIndexes.Select(item => this.NextAggregations[item]).ToList();
			var aggregates = groups
				.Select(rows => new { rows, results = Aggregate(rows, nextAggregations) })
				.Select(b => new { b, resultDrilldowns = GetResultDrillDowns(b.rows.Key.Key, level.DrillDowns) })
				.Select(b => Grouping.Create(b.b.rows.Key.Key, b.resultDrilldowns, b.b.results));
			return aggregates;
		}

		/// <summary>
		/// Regroupe level when grouping already on first level and we want to add one or more drill down to current level.
		/// </summary>
		private ICollection<Grouping> AggregateFirst(AggregateLevelsBuilder.Level level, ParallelQuery<TModel> rows, CancellationToken cancellationToken = default)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}

			// Dummy optimization when verbose log disabled. Measure high precision execution time has cost!
			if (Log.IsVerboseEnabled())
			{
				var groups = Measure("Grouping          ", () => GroupBy(level.DrillDowns, rows));
				var aggregates = Measure("Aggregating       ", () => Aggregate(level, groups));
				// Without ToList the parallel query would not run inside the measured block; this
				// timing covers the actual execution.
				return Measure("Parallel executing", () => aggregates.ToList());
			}
			else
			{
				var groups = GroupBy(level.DrillDowns, rows);
				return Aggregate(level, groups).ToList();
			}
		}

		/// <summary>
		/// Regroupe level when grouping already on first level and we want to add one or more drill down to current level.
		/// </summary>
		private ICollection<Grouping> AggregateNext(AggregateLevelsBuilder.Level level, ParallelQuery<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}
			if (groupings is null)
			{
				throw new ArgumentNullException(nameof(groupings));
			}

			// Dummy optimization when verbose log disabled. Measure high precision execution time has cost!
			if (Log.IsVerboseEnabled())
			{
				var groups = Measure("Re-Grouping       ", () => GroupBy(level.DrillDowns, groupings));
				var aggregates = Measure("Re-Aggregating    ", () => Aggregate(level, groups));
				return Measure("Parallel executing", () => aggregates.ToList());
			}
			else
			{
				var groups = GroupBy(level.DrillDowns, groupings);
				return Aggregate(level, groups).ToList();
			}
		}

		private ICollection<ResultRow> DrillDownToRecords(ParallelQuery<TModel> rows, AggregateLevelsBuilder.Level level)
		{
			if (rows is null)
			{
				throw new ArgumentNullException(nameof(rows));
			}
			if (level is null)
			{
				throw new ArgumentNullException(nameof(level));
			}

			Func<ICollection<ResultRow>> createLevel = () =>
				rows.Select(item => GetToRecordRow(level.DrillDowns, level.Series, item)).ToList();
			// Strategy creating records level.
			ICollection<ResultRow> records = Log.IsVerboseEnabled()
				? Measure("To records parallel", () => createLevel())
				: createLevel();
			return records;
		}

		#endregion

		#endregion

		#region Post processing result

		/// <summary> Common result filter/paging/ordering post processing transformations. </summary>
		private ResultTable PostProcessing(ResultTable result, Project project)
		{
			if (result is null)
			{
				throw new ArgumentNullException(nameof(result));
			}
			if (project is null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			// Ordering runs before final and mandatory filters and paging runs last, so pages are
			// cut from the sorted, filtered rows.
			result = this.ApplyOrderBy(result);
			result = this.ApplyFinalFilter(result);
			result = this.ApplyMandatoryFilter(result);
			result = this.ApplyPaging(result);

			var resultOptions = new ResultProcessingParameters(this.Parameters, project, this.Log);
			return ResultProcessing.Process(result, resultOptions);
		}

		private ResultTable ApplyFinalFilter(ResultTable input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			using (Log.StartStopwatch("FinalFilter"))
			{
				var result = ResultProcessing.WithFinalFilter(input, this.Parameters, this.Log);
				// Counts are only compared to log when the filter dropped rows.
				var countBefore = ResultProcessing.CalculateTotalRowsCount(input);
				var countAfter = ResultProcessing.CalculateTotalRowsCount(result);
				if (countBefore != countAfter)
				{
					Log.Print("/* FinalFilter: {0} row(s) -> {1} row(s) */", countBefore, countAfter);
				}
				return result;
			}
		}

		private ResultTable ApplyMandatoryFilter(ResultTable input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			using (Log.StartStopwatch("Mandatory"))
			{
				var project = this.Containers.Projects[this.Parameters.SourceId];
				var result = ResultProcessing.WithMandatoryFilter(input, project, this.Parameters, this.Log);
				var countBefore = ResultProcessing.CalculateTotalRowsCount(input);
				var countAfter = ResultProcessing.CalculateTotalRowsCount(result);
				if (countBefore != countAfter)
				{
					Log.Print("/* Mandatory: {0} row(s) -> {1} row(s) */", countBefore, countAfter);
				}
				return result;
			}
		}

		private ResultTable ApplyOrderBy(ResultTable input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			using (Log.StartStopwatch("OrderBy"))
			{
				var project = this.Containers.Projects[this.Parameters.SourceId];
				return ResultProcessing.WithOrderBy(input, project, this.Parameters, this.Log);
			}
		}

		private ResultTable ApplyPaging(ResultTable input)
		{
			if (input is null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			using (Log.StartStopwatch("Paging"))
			{
				return ResultProcessing.WithPaging(input, this.Parameters, this.Log);
			}
		}

		#endregion

		private Expression<Func<IEnumerable<TModel>, IEnumerable<TModel>>>? BuildModelFilter(
			ModelMetadata metadata,
			ObjectQueryParameters parameters,
			IReadOnlyDictionary<string, ICollection<FilterValue>> filters,
			ModelContainers modelContainers,
			EDatabaseType databaseType = EDatabaseType.MS_SQL_Server,
			IFormatProvider? format = null,
			CancellationToken cancellationToken = default)
		{
			Func<IEnumerable<FilterValue>, Expression<Func<object, bool>>> buildFilter = (items) =>
			{
				var predicats = items.Select(item => ((Expression<Func<object, bool>>)FilterExpressionBuilder.Build(item, databaseType, format)).Compile()).ToList();
				return testValue => predicats.All(predicate => predicate(testValue));
			};

			// Only translated drill-downs with a filter for their dimension take part; each tuple
			// is (dimension, translation, predicate).
			var dimensionsInDrillDowns = parameters.DrillDowns
					.Where(item => item.Translation is not null && filters.ContainsKey(item.Key.DimensionId))
					.Select(item => new { item, itemFilters = filters[item.Key.DimensionId] })
					.Select(b => new { b, dimension = metadata.Dimensions[b.item.Key.DimensionId] })
					.Select(b => new { b, newFilter = buildFilter(b.b.itemFilters) })
					.Select(b => Tuple.Create(b.b.dimension, b.b.b.item.Translation.Value, b.newFilter)).ToList();
			// Series filters are keyed by the series' source dimension name, the dimension they
			// filter.
			var dimensionsInSeries = parameters.Serieses
					.Where(item => item.Translation is not null && filters.ContainsKey(item.Source.Name))
					.Select(item => new { item, itemFilters = filters[item.Source.Name] })
					.Where(b => b.itemFilters != null)
					.Select(b => new { b, dimension = metadata.Dimensions[b.item.Source.Name] })
					.Select(b => new { b, newFilter = buildFilter(b.b.itemFilters) })
					.Select(b => Tuple.Create(b.b.dimension, b.b.b.item.Translation.Value, b.newFilter)).ToList();
			if (dimensionsInDrillDowns.Count == 0 && dimensionsInSeries.Count == 0)
			{
				return null;
			}

			var translationExpr = new TranslationTableExpressions(modelContainers, parameters, null);

			// Distinct ensures each translation table is loaded into only one block variable, even
			// when used by both drill-downs and series.
			var columns = dimensionsInDrillDowns.Select(item => item.Item2)
				.Concat(dimensionsInSeries.Select(item => item.Item2))
				.Distinct();

			var assigns = new List<Expression>();
			Func<Expression, Expression> addToBody = (item) =>
			{
				assigns.Add(item);
				return item;
			};
			var accessor = Expression.Constant(this.Accessor);

			// Each translation gets a block variable assigned once before the Where call, so the
			// lookup table is built once per invocation, not per row.
			var translations = columns
			.Select(item => new { item, translationItem = translationExpr.GetTranslation(item, cancellationToken) })
			.Select(b => new { b, parameter = Expression.Parameter(b.translationItem.Item2.Type, b.item.Name + b.item.ObjectId) })
			.Select(b => new { b, assign = addToBody(Expression.Assign(b.parameter, Expression.Invoke(b.b.translationItem.Item1))) })
			.Select(b => Pair.Create(b.b.b.item, Tuple.Create(b.b.parameter, b.b.b.translationItem.Item2)))
			.ToDictionary();

			// convert query value to target type
			Func<Expression, Type, Expression> convert = (source, type) => source.Type != type ? Expression.Convert(source, type) : source;

			// For each row, the raw dimension value is translated; when no translation exists, the
			// coalesce falls back to the raw value, so the filter still tests something.
			var filterClauses = dimensionsInDrillDowns.Concat(dimensionsInSeries)
				.Select(item => new { item, value = Expression.Call(accessor, GetDimensionMethod, ParameterRow, Expression.Constant(item.Item1.Metadata.Key)) })
				.Select(b => new { b, unboxed = Expression.Unbox(b.value, b.item.Item1.Metadata.Type.GetRuntimeType()) })
				.Select(b => new { b, translation = translations[b.b.item.Item2] })
				.Select(b => new { b, translatoinValue = b.translation.Item2.GetValueOrDefault(b.translation.Item1, convert(b.b.unboxed, b.translation.Item2.KeyType), null) })
				.Select(b => new { b, filterValue = Expression.Coalesce(Expression.Convert(b.translatoinValue, typeof(object)), b.b.b.b.value) })
				.Select(b => Expression.Invoke(b.b.b.b.b.item.Item3, b.filterValue));

			Expression? andClauseExpresssion = null;
			foreach (var filterClause in filterClauses)
			{
				// Clauses are joined with AndAlso, so a row must pass every translated filter and
				// evaluation stops at the first failure.
				var andClause = andClauseExpresssion is null ? (Expression)filterClause : Expression.AndAlso(andClauseExpresssion, filterClause);
				andClauseExpresssion = andClause;
			}

			if (andClauseExpresssion is not null)
			{
				var whereRowFilter = WhereInfoGeneric.MakeGenericMethod(typeof(TModel));
				var caller = Expression.Call(null, whereRowFilter, ParameterRows, Expression.Lambda<Func<TModel, bool>>(andClauseExpresssion, ParameterRow));
				assigns.Add(caller);
			}

			// The block returns its last expression, the Where call; it is always present here
			// because at least one clause exists once the early null return is passed.
			var expression = Expression.Lambda<Func<IEnumerable<TModel>, IEnumerable<TModel>>>(
				Expression.Block(
					translations.Select(item => item.Value.Item1).ToList(),
					assigns),
				ParameterRows);
			return expression;
		}
	}
}
