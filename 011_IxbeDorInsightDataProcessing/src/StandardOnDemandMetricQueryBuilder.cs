/*
 * Builds SQL for standard metrics read on demand from a source database: one query per result key,
 * one batched query for several keys of a metric pool, the load SELECT for a whole pool, and SQL
 * text with named filter parameters. Each path creates a query source for the metric, adds the
 * value and optional weight columns through ApplyResult, adds time and drill-down grouping, then
 * applies source, time, key and external filters before turning the ComplexQuery into a
 * MetricQuery. GroupingResult chooses how value and weight are aggregated from the metric's
 * mappings. GetSqlQuery may use a metric's custom SQL, with its parameters replaced as text,
 * instead of the generated query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Members used here but not declared here, such as Project, DeploySource, CreateSource,
	/// ApplyFilters and ApplyDrillDowns, come from the base builder.
	/// </summary>
	internal sealed class StandardOnDemandMetricQueryBuilder : OnDemandMetricQueryBuilder<StandardMetric>
	{
		#region Constructors

		/// <summary>
		/// The three constructors differ only in the process data they pass to the base; this class
		/// adds no state of its own.
		/// </summary>
		internal StandardOnDemandMetricQueryBuilder(Project project) : base(project) { }

		internal StandardOnDemandMetricQueryBuilder(Project project, ProcessValueTables processResults) : base(project, processResults) { }

		internal StandardOnDemandMetricQueryBuilder(Project project, IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processValues) : base(project, processValues) { }

		#endregion

		#region Methods

		/// <summary>
		/// Builds the query for one result key in a fixed order: base query, key filters, external
		/// filters, then conversion. External filters go last because ApplyExternalFilters may
		/// return a different ComplexQuery that must replace the one held.
		/// </summary>
		internal MetricQuery GetQuery(MetricResultKey key, ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// The cast throws InvalidCastException if the key carries a metric of another kind.
			var metric = (StandardMetric) key.Metric;
			var requestedDimensions = GetRequestedDimensions(key, parameters).ToReadOnlyHashSet();

			var external = new StandardExternalQuerySource(key, Project, parameters);

			// For percentile-rank keys the inner query is built lazily inside a delegate that
			// GetPercentileRankQuery calls, and the outer result is converted with the same key
			// and external source.
			if (key.IsPercentileRank)
				return GetPercentileRankQuery(() =>
				{
					var queryParameters = new QueryParameters(metric, Project, key.Interval, parameters.ParameterValues);
					var baseQuery = GetBaseQuery(metric, key, parameters, queryParameters, requestedDimensions);
					ApplyFilters(key, baseQuery, parameters);
					baseQuery = ApplyExternalFilters(baseQuery, externalQueryFilters);
					return baseQuery.ToMetricQuery(key, external);
				}, metric, parameters).ToMetricQuery(key, external);

			// This repeats the steps inside the delegate above, so a change to one path usually
			// belongs in both.
			var queryParameters1 = new QueryParameters(metric, Project, key.Interval, parameters.ParameterValues);
			var baseQuery1 = GetBaseQuery(metric, key, parameters, queryParameters1, requestedDimensions);
			ApplyFilters(key, baseQuery1, parameters);
			baseQuery1 = ApplyExternalFilters(baseQuery1, externalQueryFilters);
			return baseQuery1.ToMetricQuery(key, external);
		}

		/// <summary>
		/// Collects every dimension id the query has to expose. The HashSet drops duplicates, so a
		/// drill-down on the value dimension, or an external filter on a drill-down dimension, adds
		/// its id once.
		/// </summary>
		private HashSet<string> GetRequestedDimensions(MetricResultKey key, ReaderParameters parameters)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var metricObject = key.ObjectMetadata;
			// Drill-down entries whose key is not a dimension are skipped; the value dimension key
			// is always added, and a null ObjectMetadata value would throw here.
			var dimensionIds = key.DrillDowns.Where(item => item.Key.IsDimension).Select(item => item.Key.DimensionId).Append(metricObject.Value.Key);

			var requestedDimensions = new HashSet<string>(dimensionIds);

			// Time and weight metadata may be null; a null item adds nothing.
			void AddDimension(DimensionMetadata item)
			{
				if (item != null)
					requestedDimensions.Add(item.Key);
			}

			AddDimension(metricObject.Time);
			AddDimension(metricObject.Weight);

			var processKeys = ProcessValueOperations.GetProcessDimensions(key, parameters);
			requestedDimensions.AddRange(processKeys);

			var externalFiltersKeys = OnDemandMetricQueryBuilder.GetExternalFiltersKeys(key, parameters);
			requestedDimensions.AddRange(externalFiltersKeys);

			return requestedDimensions;
		}

		/// <summary>
		/// Returns SQL text for a metric in which every filter of the query definition is an IN
		/// test against a named parameter instead of literal values. Callers replace those names
		/// later, for example through ReplaceQueryParameters.
		/// </summary>
		public string GetParamQuery(Guid metricId, string locale, QueryDefinition queryDefinition)
		{
			if (queryDefinition == null)
				throw new ArgumentNullException(nameof(queryDefinition));

			var metric = (StandardMetric) Project.Metrics[metricId, null];
			// A non-empty string becomes a scope drill-down and any other item is cast to
			// ETimeInterval, so an empty string or a value of another type throws
			// InvalidCastException.
			var drillDowns = queryDefinition.DrillDowns.Select(item =>
			{
				if (item is string scopeId && !string.IsNullOrEmpty(scopeId))
					return new ColumnScopeDrillDown(scopeId, default);

				return (ColumnDrillDown) new ColumnTimeDrillDown((ETimeInterval) item);
			}).ToList();

			// Adds one IN condition per filter id to the given source, then the source's own
			// filters. With addOnlyWhere set, conditions that need aggregation are left out.
			void FillFilters(OnDemandQuerySource querySource, ITypedExpression<ISqlExpression> time, bool addOnlyWhere)
			{
				foreach (var item in queryDefinition.Filters)
				{
					var dimValue = querySource.GetDimension(item);
					// A filter id the source cannot map is skipped, not treated as an error.
					if (dimValue == null)
						continue;

					var hasAggregation = querySource.RootSource.HasAggregation(item, metric);
					if (hasAggregation && addOnlyWhere)
						continue;

					// The right side is the parameter name from QueryUtils.GetParameterName,
					// written as raw SQL so it can be text-replaced afterwards.
					var variable = new SqlDirectExpression(QueryUtils.GetParameterName(item));
					var @operator = SqlOperator.GetIn(dimValue.Expression, variable);
					querySource.Select.AddFilter(@operator, hasAggregation);
				}

				ApplySourceFilters(metric, querySource, time, onlyWhere: addOnlyWhere);
			}

			var agg = new ColumnAggregation(metric.ObjectId(), metric.Name);
			var parameters = new ReaderParameters(Project.SourceId) {Series = new[] {agg}.AsReadOnly(), DrillDowns = drillDowns.ToDrillDownCollection().AsReadOnly(), Locale = locale};
			// The key uses an infinite interval and all browsable dimensions, so no time range
			// limits the generated text.
			var key1 = new MetricResultKey(metric, drillDowns, metric.BrowsableDimensionKeys(), default, DateTimeInterval.Infinity(), agg.Filters, agg.ProcessFilters);
			// Without query parameters or requested dimensions, GetBaseQuery runs with their null
			// defaults.
			var query = GetBaseQuery(metric, key1, parameters);

			// The main select gets only non-aggregated filters, and only when the query reports it
			// needs them.
			if (query.NeedFilterForMain)
				FillFilters(query.QuerySource, query.Time, true);

			// A subquery that aggregates receives aggregated filters as well; one that does not
			// receives only the plain ones.
			foreach (var item in query.SubQueries)
			{
				FillFilters(item.QuerySource, item.Time, !item.HasAggregation);
			}

			// The SQL dialect follows the metric's on-demand connection derived from the deploy
			// source connection.
			var deploy = metric.GetOnDemandConnection(DeploySource.Connection);
			var sql = query.Query.GetSql(deploy);

			return sql;
		}

		/// <summary>
		/// First/last and percentile metrics are delegated to their own builders; every other
		/// metric goes through the standard source, result, time and drill-down sequence below.
		/// </summary>
		private ComplexQuery GetBaseQuery(StandardMetric metric, MetricResultKey key, ReaderParameters parameters, QueryParameters queryParameters = null, IReadOnlyCollection<string> requestedDimensions = null)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			ComplexQuery result = null;
			// The specialised builders may return null, in which case the standard sequence below
			// still runs.
			if (metric.IsFirstLast())
				result = GetFirstLastQuery(metric, key, parameters, queryParameters, requestedDimensions);
			else if (metric.IsPercentile())
				result = GetPercentileQuery(metric, key, parameters, queryParameters, requestedDimensions);

			if (result != null)
			{
				// ApplyResult puts the weight right after the result column; for weighted metrics
				// a NULL column is inserted at index 1 so the special queries keep that column
				// layout.
				if (metric.IsWeighted())
					result.Query.Columns.Insert(1, SqlExtensions.Null.ShadowCopy());

				return result;
			}

			// ApplyResult runs before the drill-downs are applied, so the result column, and the
			// weight column when added, come first in the select.
			var querySource = CreateSource(metric, key, parameters, queryParameters, requestedDimensions);
			var groupResult = ApplyResult(metric, querySource);
			var time = querySource.GetTime(key.TimeShift());
			var dimensions = querySource.GetDimensions();
			var drillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensions, time, parameters.Calendar);
			ApplyDrillDowns(querySource.Select, drillDowns, metric);
			return new ComplexQuery(querySource.Select, groupResult.Result, time, drillDowns, dimensions, querySource)
			{
				Weight = metric.IsWeighted() ? groupResult.Weight : null
			};
		}

		/// <summary>
		/// Builds the SELECT that loads data for every generated metric of a pool and returns it
		/// with the column names in order: browsable dimensions, the time dimension, each generated
		/// metric's value dimension, then collected weight dimensions.
		/// </summary>
		internal (SqlSelect, List<string>) DataLoadQuery(MetricPool metricPool, DateTimeInterval interval = null, IOnDemandTables onDemandTables = null)
		{
			if (metricPool == null)
				throw new ArgumentNullException(nameof(metricPool));

			var metric = metricPool.Template;
			var queryParameters = new QueryParameters(metric, Project, interval);
			var parameters = new ReaderParameters(Project.SourceId);
			var querySource = OnDemandQuerySource.Create(metric, Project, parameters, queryParameters, onDemandTables: onDemandTables);
			var dimensions = metric.BrowsableDimensionKeys();
			// Browsable dimensions missing from the template are dropped; a dimension the source
			// cannot map becomes a typed NULL constant of its nullable meta type, so it still
			// yields a column.
			var dimensionsDic = (from item in dimensions
				let dimensionItem = metricPool.Template.Dimensions.GetItemOrDefault(item, null)
				where dimensionItem != null
				let value = querySource.GetDimension(item) ?? TypedExpression.Typed<SqlConstant>(SqlExtensions.Null, dimensionItem.MetaType(true))
				select Pair.Create(item, value)).ToDictionary();

			IEnumerable<ColumnDrillDown> drillDowns = dimensionsDic.Select(item => new ColumnScopeDrillDown(item.Key, default));

			var time = querySource.GetTime();

			// When data is stored to the database, time is grouped at the storage granulation's
			// initial interval through a time drill-down.
			if (metric.TimeDimensionId != null && metric.StoreDataToDatabase)
			{
				var timeDrillDown = new ColumnTimeDrillDown(metric.StorageSettings.Granulation.InitialInterval);
				drillDowns = drillDowns.Append(timeDrillDown);
			}

			var groupDrillDowns = GetDrillDowns(querySource, drillDowns, dimensionsDic, time);
			ApplyDrillDowns(querySource.Select, groupDrillDowns, metric);

			// Otherwise the raw time expression is selected, and grouped only if the metric allows
			// that dimension inside GROUP BY.
			if (metric.TimeDimensionId!=null && !metric.StoreDataToDatabase)
			{
				querySource.Select.AddColumn(time.Expression);
				if (metric.CanUseInsideGroupBy(metric.TimeDimensionId))
					querySource.Select.GroupBy.Add(time.Expression);
			}


			ApplySourceFilters(metric, querySource, time, interval);

			// Weight dimensions that are also some generated metric's value dimension are not
			// added again as weight columns.
			var dimIds = new HashSet<string>(metricPool.GeneratedMetrics.Select(item => item.Document.ValueDimensionId));

			var weightExpressions = new Dictionary<string, ITypedExpression<ISqlExpression>>();
			// Each generated metric switches the shared source to its own first root source before
			// its result column is added; weight columns are not added here but collected below.
			foreach (var item in metricPool.GeneratedMetrics)
			{
				querySource.ChangeSource(item.Document.DBMapping.RootSources.First());
				var groupResult = ApplyResult(item.Document, querySource, false);
				// Only the first generated metric using a weight dimension contributes its weight
				// expression.
				if (item.Document.WeightDimensionId != null && !weightExpressions.ContainsKey(item.Document.WeightDimensionId) && !dimIds.Contains(item.Document.WeightDimensionId))
					weightExpressions.Add(item.Document.WeightDimensionId, groupResult.Weight);
			}

			var by = metric.TimeDimensionId != null ? dimensions.Append(metric.TimeDimensionId) : dimensions;
			var stringColumns = by.Concat(metricPool.GeneratedMetrics.Select(item => item.Document.ValueDimensionId));
			// Weight columns are appended to the select in the same order as their names.
			foreach (var item in weightExpressions)
			{
				stringColumns = stringColumns.Append(item.Key);
				querySource.Select.AddColumn(item.Value.Expression);
			}

			return (querySource.Select, stringColumns.ToList());
		}

		/// <summary>
		/// Returns one query and the result expressions for the keys. One key gives that key's full
		/// query; several keys share the first key's interval, drill-downs and filters, with one
		/// result expression per key in key order. An empty list gives (null, null).
		/// </summary>
		internal (MetricQuery, IReadOnlyList<ITypedExpression<ISqlExpression>>) GetOptimizedQuery(IReadOnlyList<MetricResultKey> keys, ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
		{
			if (keys == null)
				throw new ArgumentNullException(nameof(keys));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (keys.Count == 0)
				return (null, null);

			var key = keys[0];
			var pool = Project.MetricPools[key.Metric.ParentId, null];
			var requestedDimensions = GetRequestedDimensions(key, parameters);
			// Same steps as the non-percentile path of GetQuery; the result expression is the only
			// key column.
			if (keys.Count == 1)
			{
				var metric = (StandardMetric) key.Metric;
				QueryParameters queryParameters;

				queryParameters = new QueryParameters(metric, Project, key.Interval, parameters.ParameterValues);
				var query = GetBaseQuery(metric, key, parameters, queryParameters, requestedDimensions);
				ApplyFilters(key, query, parameters);
				query = ApplyExternalFilters(query, externalQueryFilters);
				var external = new StandardExternalQuerySource(key, Project, parameters);
				MetricQuery result = query.ToMetricQuery(key, external);

				var keyColumns = new List<ITypedExpression<ISqlExpression>> {query.Result};
				return (result, keyColumns.AsReadOnlyList());
			}
			else
			{
				// The pool template defines the source, and every key's value and weight
				// dimensions are requested so all key results can be computed from one select.
				var metric = pool.Template;
				var queryParameters = new QueryParameters(metric, Project, key.Interval, parameters.ParameterValues);


				var dimensionsIds = keys.Select(item => item.ObjectMetadata.Value.Key);
				var weightDimensionsIds = keys.Where(item => item.ObjectMetadata.Weight != null).Select(item => item.ObjectMetadata.Weight.Key);

				requestedDimensions.AddRange(dimensionsIds);
				requestedDimensions.AddRange(weightDimensionsIds);

				var querySource = CreateSource(metric, key, parameters, queryParameters, requestedDimensions);
				var time = querySource.GetTime(key.TimeShift());
				var dimensions = querySource.GetDimensions(metric.BrowsableDimensionKeys());
				var drillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensions, time, parameters.Calendar);
				ApplyDrillDowns(querySource.Select, drillDowns, metric);

				// The query's own result is a typed NULL using the first key's value type made
				// nullable; the real values are in the returned key columns.
				var type = key.ObjectMetadata.Value.Type.WithIsNullable(true);
				var nullExpression = TypedExpression.Typed<ISqlExpression>(SqlExtensions.Null.ShadowCopy(), type);
				var query = new ComplexQuery(querySource.Select, nullExpression, time, drillDowns, dimensions, querySource);
				ApplyFilters(key, query, parameters);
				query = ApplyExternalFilters(query, externalQueryFilters);


				var keyColumns = new List<ITypedExpression<ISqlExpression>>(keys.Count);
				foreach (var item in keys)
				{
					var itemMetric = (StandardMetric) item.Metric;
					// Switching the root source before each ApplyResult lets every key's value be
					// resolved from its own metric's mapping; weight columns are not added to the
					// select.
					querySource.ChangeSource(itemMetric.DBMapping.RootSources.First());
					var groupResult = ApplyResult(itemMetric, querySource, false);
					keyColumns.Add(groupResult.Result);
				}

				return (query.ToMetricQuery(key), keyColumns.AsReadOnlyList());
			}
		}

		/// <summary>
		/// Uses the metric's custom query for the key's drill-downs and external filter ids when
		/// there is one and the connection is the same database type as the deploy source;
		/// otherwise the EmptyData check and then the base generator run.
		/// </summary>
		protected override ISqlQuery GetSqlQuery(MetricResultKey key, ComplexQuery query, ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (query == null)
				throw new ArgumentNullException(nameof(query));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var filters = OnDemandMetricQueryBuilder.GetExternalFilters(key, parameters).ToList();
			var metric = (StandardMetric) key.Metric;
			var customQuery = metric.FindCustomQuery(key.DrillDowns, filters.Select(item => item.Key));

			if (!string.IsNullOrEmpty(customQuery) && parameters.ConnectionInformation.DatabaseType == DeploySource.Connection.DatabaseType)
			{
				// With drill-down filter values present, the custom query is used only when the
				// key includes those values; without them it is always allowed.
				var canUseCustomQuery = externalQueryFilters?.DrillDownFilterValues == null;
				if (externalQueryFilters?.DrillDownFilterValues != null)
					canUseCustomQuery = key.DrillDownFilterUsage == DrillDownFilterUsage.Include;

				if (canUseCustomQuery && OnDemandMetricQueryBuilder.CanByUsedInCustomQuery(filters, item => item.Value))
				{
					var filterValues = OnDemandMetricQueryBuilder.GetFilterValues(filters);
					// Filter values are written into the custom SQL as text, and the result runs
					// directly on the metric's on-demand connection.
					var sqlQuery = ReplaceQueryParameters(customQuery, key, parameters, filterValues);

					var dbConnection = metric.GetOnDemandConnection(parameters);
					return new SqlDirectQuery(sqlQuery, dbConnection);
				}
			}

			// A metric with the EmptyData strategy and no usable custom query yields null instead of
			// a generated query.
			if (metric.OptimizedQueryStrategy == ECalculationMethod.EmptyData)
				return null;

			return base.GetSqlQuery(key, query, parameters, externalQueryFilters);
		}

		/// <summary>
		/// Returns the shifted From and To as SQL constants.
		/// </summary>
		private static Tuple<ISqlExpression, ISqlExpression> GetTimeInterval(DateTimeInterval interval, DataSource deploySource)
		{
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));

			if (deploySource == null)
				throw new ArgumentNullException(nameof(deploySource));

			// Moves the requested interval back by the deploy source's TimeShift, in hours,
			// before the bounds are written into the filter. For example, a TimeShift of 1
			// moves both bounds one hour earlier.
			var utcInterval = interval.AddInterval(ETimeInterval.Hour1, -deploySource.TimeShift);

			var from = new SqlConstant(utcInterval.From);
			var to = new SqlConstant(utcInterval.To);
			return Tuple.Create(((ISqlExpression) from).AsSqlExpression(),(( (ISqlExpression) to ).AsSqlExpression()));
		}

		/// <summary>
		/// The time filter from the mapping is added before the base filters.
		/// </summary>
		protected override void ApplySourceFilters(StandardMetric metric, OnDemandQuerySource querySource, ITypedExpression<ISqlExpression> time, DateTimeInterval interval = null, bool onlyWhere = false)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			if (querySource == null)
				throw new ArgumentNullException(nameof(querySource));

			if (time == null)
				throw new ArgumentNullException(nameof(time));

			ApplyTimeFilter(metric, querySource, DeploySource, interval, onlyWhere);
			base.ApplySourceFilters(metric, querySource, time, interval, onlyWhere);
		}

		/// <summary>
		/// Adds the first root source's time filter, with concrete bounds when an actual interval
		/// is given. With onlyWhere set, a filter that needs aggregation is skipped.
		/// </summary>
		private static void ApplyTimeFilter(StandardMetric metric, OnDemandQuerySource querySource, DataSource deploySource, DateTimeInterval interval = null, bool onlyWhere = false)
		{
			void AddCondition(ISqlExpression expr, bool hasGroup)
			{
				if (hasGroup && onlyWhere)
					return;

				querySource.Select.AddFilter(expr, hasGroup);
			}

			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			if (querySource == null)
				throw new ArgumentNullException(nameof(querySource));

			if (deploySource == null)
				throw new ArgumentNullException(nameof(deploySource));

			var filterStatement = metric.DBMapping.RootSources.First().TimeFilter;

			if (!filterStatement.IsNullOrEmpty())
			{
				var filterExpression = querySource.GetExpression(filterStatement);
				if (filterExpression != null)
				{
					// Without an actual interval the FromDate and ToDate placeholders are left
					// as they are in the filter expression.
					if (interval.IsActual)
					{
						var (from, to) = GetTimeInterval(interval, deploySource);
						// Replace changes filterExpression itself, so the bounds end up in the
						// expression passed on to AddFilter.
						TimeConstantsReplacer.Replace(filterExpression, from, to);
					}

					var hasAggregation = filterStatement.HasAggregation(metric);
					AddCondition(filterExpression, hasAggregation);
				}
			}
		}

		/// <summary>
		/// Forwards the key's metric id and interval plus the reader's parameter values and
		/// connection information.
		/// </summary>
		public string ReplaceQueryParameters(string select, MetricResultKey key, ReaderParameters parameters, IDictionary<string, IList<object>> filters = null)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));

			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return ReplaceQueryParameters(select, key.Metric.Id, key.Interval, filters, parameters.ParameterValues, parameters.ConnectionInformation);
		}

		/// <summary>
		/// Replaces the metric's query parameters first, then each filter's parameter name with its
		/// value list rendered as SQL. The connection defaults to the deploy source when none is
		/// given.
		/// </summary>
		public string ReplaceQueryParameters(string select, Guid metricId, DateTimeInterval interval = null, IDictionary<string, IList<object>> filters = null, IDictionary<Guid, object> parametersValues = null, ConnectionInformation deploy = null)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));

			var metric = (StandardMetric) Project.Metrics[metricId, null];
			var builder = new StringBuilder(select);

			var queryParameters = new QueryParameters(metric, Project, interval, parametersValues);
			queryParameters.ReplaceParameters(builder);

			if (filters != null && filters.Count > 0)
			{
				var deployInformation = deploy ?? DeploySource.Connection;
				var deploy1 = metric.GetOnDemandConnection(deployInformation);
				foreach (var item in filters)
				{
					var paramName = QueryUtils.GetParameterName(item.Key);
					var value = SqlList.Create(item.Value);
					// StringBuilder.Replace changes every occurrence of the name, so a parameter
					// used twice gets the list twice.
					builder.Replace(paramName, value.GetSql(deploy1));
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Reads the percentile from the transformation expression of the derived field linked to
		/// the value dimension; with no derived field, null is passed.
		/// </summary>
		protected override PercentileDescription GetPercentileDescription(StandardMetric metric)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			var value = MetricValue(metric).Id;
			var link = metric.FindLink(value);
			var df = link.DerivedField(metric);
			return PercentileFinder.GetPercentile(df?.TransformationExpression);
		}

		protected override DimensionItem MetricValue(StandardMetric metric)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			return metric.Dimensions[metric.ValueDimensionId];
		}

		/// <summary>
		/// Appends the result column and, for weighted metrics when asked, the weight column right
		/// after it.
		/// </summary>
		private static GroupingResult ApplyResult(StandardMetric metric, OnDemandQuerySource querySource, bool addWeightToResult = true)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			if (querySource == null)
				throw new ArgumentNullException(nameof(querySource));

			var value = GroupingResult(metric, querySource);

			var select = querySource.Select;
			select.Columns.Add(value.Result.Expression);
			if (metric.IsWeighted() && addWeightToResult)
				select.Columns.Add(value.Weight.Expression);

			return value;
		}

		/// <summary>
		/// Decides the result and weight expressions from how the value and weight dimensions are
		/// mapped. An unmapped value, a value without aggregation, or a double aggregation throws.
		/// </summary>
		private static GroupingResult GroupingResult(StandardMetric metric, OnDemandQuerySource querySource)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));

			var valueColumn = querySource.GetDimension(metric.ValueDimensionId);
			if (valueColumn == null)
				throw new InvalidOperationException($"Expression for Value dimension in metric {metric.ObjectId()} is null.");

			// The weight column is looked up only when the metric has a weight.
			var weightColumn = metric.Weight() != null ? querySource.GetDimension(metric.WeightDimensionId) : null;

			// Describes a dimension's link; a null id gives null, so a metric without weight
			// yields a null weight description.
			var analyzeDimension = Lambda.Func((string dimensionId) =>
			{
				if (dimensionId == null)
					return null;

				var link = metric.FindLink(dimensionId);

				var transformationFunction = link?.Transformation();

				var derivedField = link?.DerivedField(metric);

				// A dimension counts as aggregated when its transformation function aggregates or
				// its derived field's expression does.
				var valueHasAggregation = !transformationFunction.IsNullOrEmpty() && transformationFunction.IsAggregation
				                          || !derivedField.IsNullOrEmpty() && derivedField.TransformationExpression.HasAggregation(metric);

				AggregationKind? transformAggregationKind = null;
				AggregationKind? derivedAggregationKind = null;

				if (!transformationFunction.IsNullOrEmpty() && transformationFunction.IsAggregation)
					transformAggregationKind = transformationFunction.SqlFunction.GetAggregationKind();

				var hasDerivedAggregation = derivedField != null && derivedField.TransformationExpression.HasAggregation(metric);
				if (hasDerivedAggregation)
					derivedAggregationKind = derivedField.TransformationExpression.GetAggregationKind(metric);

				// Aggregating in both the transformation and the derived field is rejected.
				if (transformAggregationKind != null && hasDerivedAggregation)
					throw new ArgumentException($"Incorrect mapping for {dimensionId}. Double aggregation is not allowed: derived field - {derivedAggregationKind}, transformation - {transformAggregationKind}.");

				// The derived field's aggregation kind wins over the transformation's when
				// deciding whether the value is an average.
				var isAverage = (derivedAggregationKind ?? transformAggregationKind) == AggregationKind.Average;
				return new {Link = link, IsAggregate = valueHasAggregation, IsDerivedAggregate = hasDerivedAggregation, IsAverage = isAverage, IsTransformationMapped = derivedField != null};
			});

			// Counts the argument of the input's aggregation, or all rows when no argument is
			// found.
			ISqlExpression GetCount(ISqlCode input)
			{
				var argument = MetricExtensions.GetAggregationArgument(input, querySource.OnDemandConnection);
				if (argument == null)
					return SqlExtensions.CountAll();

				return SqlExtensions.Count(argument);
			}

			var valueDescription = analyzeDimension(metric.ValueDimensionId);
			var weightDescription = analyzeDimension(metric.WeightDimensionId);

			if (valueDescription.Link == null || !valueDescription.IsAggregate)
				throw new ArgumentException("Metric value is not mapped or it does not have an aggregation.");

			// Without a weight link, an averaged value gets a row count as its weight, so averages
			// can be combined later; any other value gets no weight.
			if (weightDescription?.Link == null)
			{
				var result = valueDescription.IsAverage ? TypedExpression.Typed<ISqlExpression>(GetCount(valueColumn.Expression), MetadataType.NullableInt) : null;
				return new GroupingResult(valueColumn, result);
			}

			if (valueDescription.IsAverage)
			{
				if (weightColumn == null)
					throw new ArgumentNullException("weight");

				// The aggregation is stripped from the value, either by taking its argument for
				// derived-field aggregates or by asking the source for the plain dimension.
				var valueColumnWithoutAggregation = valueDescription.IsDerivedAggregate
					? TypedExpression.Typed<ISqlExpression>(MetricExtensions.GetAggregationArgument(valueColumn.Expression, querySource.OnDemandConnection), valueColumn.Type)
					: querySource.GetDimensionWithoutAggregation(metric.ValueDimensionId);

				// An already aggregated weight cannot be fed into GroupAverage, so it is treated
				// as missing.
				var weight = weightDescription.IsAggregate ? null : weightColumn;

				// If the plain value or a plain weight is missing, the columns are returned as
				// mapped, without the weighted average.
				if (valueColumnWithoutAggregation == null || weight == null)
					return new GroupingResult(valueColumn, weightColumn);

				return valueColumnWithoutAggregation.GroupAverage(weight);
			}

			if (weightColumn == null)
				throw new ArgumentNullException("weight");

			// A plain weight column is summed; an aggregated one is used as it is.
			var weightSql = weightDescription.IsAggregate ? weightColumn : TypedExpression.Typed<SqlFunction>(SqlExtensions.Sum(weightColumn.Expression), weightColumn.Type);

			return new GroupingResult(valueColumn, weightSql);
		}
		#endregion
		#region Inners

		/// <summary>
		/// Walks a SQL expression tree and puts the From and To expressions in place of the
		/// FromDate and ToDate parameter names. Instances are created only through Replace.
		/// </summary>
		internal sealed class TimeConstantsReplacer : SqlLayerVisitor<bool>
		{
			private TimeConstantsReplacer(ISqlExpression from, ISqlExpression to)
			{
				if (from == null)
					throw new ArgumentNullException(nameof(from));

				if (to == null)
					throw new ArgumentNullException(nameof(to));

				From = from;
				To = to;
			}

			private ISqlExpression From { get; }
			private ISqlExpression To { get; }

			/// <summary>
			/// The names are built once from the enum names with the same naming rule used for
			/// filter parameters.
			/// </summary>
			private static readonly string FromName = QueryUtils.GetParameterName(ECustomQueryParameter.FromDate.ToString());
			private static readonly string ToName = QueryUtils.GetParameterName(ECustomQueryParameter.ToDate.ToString());

			protected override bool VisitMathExpression(SqlMathExpression value, bool context)
			{
				// Placeholders are swapped in place inside the expression tree. The return value
				// is true once any FromDate or ToDate placeholder has been replaced, here or in
				// a nested item.
				for (var i = 0; i < value.Items.Count; i++)
				{
					var item = value.Items[i];

					// Items that are not direct expressions are searched recursively, and their
					// result is combined with what was found so far.
					if (!(item is SqlDirectExpression expr))
					{
						context = Visit(item, false) || context;
						continue;
					}

					// Matching compares the raw SQL text exactly, and the same From or To instance
					// is put at every matching position.
					if (expr.DefaultExpression == FromName)
					{
						context = true;
						value.Items[i] = From;
						continue;
					}

					if (expr.DefaultExpression == ToName)
					{
						context = true;
						value.Items[i] = To;
					}
				}

				return context;
			}

			/// <summary>
			/// Returns true if at least one time parameter was replaced.
			/// </summary>
			public static bool Replace(ISqlExpression expression, ISqlExpression from, ISqlExpression to)
			{
				if (expression == null)
					throw new ArgumentNullException(nameof(expression));

				var replacer = new TimeConstantsReplacer(from, to);
				return replacer.Visit(expression, false);
			}
		}

		#endregion
	}
}
