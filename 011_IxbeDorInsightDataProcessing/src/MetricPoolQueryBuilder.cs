/*
 * Builds INSERT … SELECT statements that move metric pool data into database tables: raw data
 * loaded with a batch identifier, pre-aggregated rows for an mpat item, and rows regrouped to
 * another time scale. The load path gets its select and field list from
 * StandardOnDemandMetricQueryBuilder and maps each field to a target column. Both aggregation
 * paths share BuildPreagregatedSelect, which returns an aggregate select plus an ordered column
 * map that CreateInsert turns into the insert column list. Every select ends with the BatchId
 * parameter, whose value is bound when the statement runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;

using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class MetricPoolQueryBuilder
	{
		/// <summary>
		/// Guid parameter appended as the last select column in both the load and the aggregate
		/// queries; it is created with no value here.
		/// </summary>
		private static readonly ITypedExpression<ISqlExpression> BatchIdParameter = new SqlParam("BatchId", null, DbType.Guid).Typed(MetadataType.Guid);
		/// <summary>
		/// Target column that receives the BatchId parameter in each insert.
		/// </summary>
		private const string BatchId = "__BatchId";

		/// <summary>
		/// Only GetDataLoadInsert uses the stored project; the aggregation builders are static.
		/// </summary>
		public MetricPoolQueryBuilder(Project project)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			if (project.SolutionConfiguration.DataSource == null)
				throw new ArgumentException("Deploy datasource is not defined.", nameof(project));
			this.Project = project;
		}

		private Project Project { get; }

		public SqlInsert GetDataLoadInsert(MetricPool metricPool, DateTimeInterval interval, IOnDemandTables onDemandTables = null)
		{
			if (metricPool == null)
				throw new ArgumentNullException(nameof(metricPool));
			StandardOnDemandMetricQueryBuilder onDemandTablesHandler = new StandardOnDemandMetricQueryBuilder(this.Project);
			(SqlSelect dataQuery, List<string> fieldList) = onDemandTablesHandler.DataLoadQuery(metricPool, interval, onDemandTables);
			// Appended after the data fields so the select list ends with the batch id, matching
			// the __BatchId column added last to insertColumns below.
			dataQuery.AddColumn(MetricPoolQueryBuilder.BatchIdParameter.Expression);

			MetricPoolObjectMetadata metricPoolMetadata = MetadataService.GetMetricPool(metricPool);
			StandardMetric metric = metricPool.Template;
			DimensionMetadataCollection dimensionsFields = metricPoolMetadata.Fields;
			SqlTable insertTable = new SqlTable(metric.DBName) {AliasPrefix = metric.TableName};
			// Insert columns follow fieldList order, each resolved through the pool's field
			// metadata, so the nth insert column receives the nth select column.
			List<ITypedExpression<SqlColumn>> insertColumns = fieldList.Select(column => new {column, dimension = dimensionsFields[column]})
			                                                           .Select(a => insertTable.CreateColumn(a.dimension)).ToList();

			ITypedExpression<SqlColumn> batchIdParameter = insertTable.CreateColumn(MetricPoolQueryBuilder.BatchId, MetadataType.Guid);
			insertColumns.Add(batchIdParameter);

			return new SqlInsert(insertTable, dataQuery, insertColumns.Expressions().ToArray());
		}

		public static SqlInsert BuildPreagregateTable(MetricPool metricPool, MpatItem mpat, DateTimeInterval interval)
		{
			if (metricPool == null)
				throw new ArgumentNullException(nameof(metricPool));
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));
			if (mpat == null)
				throw new ArgumentNullException(nameof(mpat));
			MetricPoolObjectMetadata metadata = MetadataService.GetMetricPool(metricPool);
			ETimeInterval preAggregationScale = metricPool.Template.PreAggregationScale(mpat);
			// Only the dimensions listed by the mpat item are grouped, plus filtered ones. Scale
			// is left null, so the mpat scale sets the time granularity.
			HashSet<string> dimensions = mpat.DimensionIds.ToHashSet<string>();
			PreaggregatedResult result = MetricPoolQueryBuilder.BuildPreagregatedSelect(metadata, preAggregationScale, dimensions, interval: interval);
			return MetricPoolQueryBuilder.CreateInsert(mpat.DBName, result);
		}

		public static SqlInsert GetGranulationInsert(MetricPool metricPool, ETimeInterval scale, DateTimeInterval interval)
		{
			if (metricPool == null)
				throw new ArgumentNullException(nameof(metricPool));
			if (!metricPool.StoreDataToDatabase)
				throw new ArgumentException("metricPool is not stored");
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));
			MetricPoolObjectMetadata metadata = MetadataService.GetMetricPool(metricPool);
			// Null dimensions means every dimension field is grouped. The insert target is the
			// pool's own table name, the same table the select reads from.
			PreaggregatedResult result = MetricPoolQueryBuilder.BuildPreagregatedSelect(metadata, scale, null, scale, interval);
			return MetricPoolQueryBuilder.CreateInsert(metadata.DbName, result);
		}

		private static SqlInsert CreateInsert(string tableName, PreaggregatedResult result)
		{
			if (tableName == null)
				throw new ArgumentNullException(nameof(tableName));
			if (result == null)
				throw new ArgumentNullException(nameof(result));
			SqlTable table = new SqlTable(tableName);
			// Columns follow the map's insertion order, which is the select list order: weights,
			// then fields, then time, then __BatchId. Each column takes its expression's type.
			IEnumerable<SqlColumn> insertColumns = result.Dimensions.Select(item => table.CreateColumn(item.Key, item.Value.Type).Expression);
			return new SqlInsert(table, result.Select, insertColumns.ToArray());
		}

		/// <summary>
		/// Builds a grouped select over the pool table and a map from target column name to select
		/// expression, kept in select list order.
		/// </summary>
		private static PreaggregatedResult BuildPreagregatedSelect(MetricPoolObjectMetadata metadata, ETimeInterval preAggregationScale, HashSet<string> dimensions = null, ETimeInterval? scale = null, DateTimeInterval interval = null)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));
			SqlTable table = new SqlTable(metadata.DbName);
			var columns = new OrderedDictionary<string, ITypedExpression<ISqlExpression>>();
			var groupBy = new OrderedDictionary<string, ITypedExpression<ISqlExpression>>();
			var weights = new Dictionary<DimensionMetadata, ITypedExpression<ISqlExpression>>();
			// Weights come first so weighted metrics below can find their raw column; the output
			// value of a weight is its sum.
			foreach (DimensionMetadata weightItem in metadata.Weights)
			{
				var column = table.CreateColumn(weightItem);
				var sum = column.Transform(item => item.Sum());
				Add(weightItem, sum);
				weights[weightItem] = column;
			}
			foreach (DimensionMetadata item in metadata.Fields)
			{
				var column = table.CreateColumn(item);
				if (item.Kind == DimensionPurpose.Value)
				{
					var metric = metadata.Metrics[item];
					// A weight is passed only when the metric names one and it was collected
					// above; otherwise the aggregation gets null.
					var weight = metric.Weight != null ? (ITypedExpression<ISqlExpression>) weights.GetValueOrDefault(metric.Weight, null) : null;
					var res = metric.Aggregation.GroupResult(column, weight);
					Add(item, res.Result);
					continue;
				}
				// A dimension is grouped when no set is given, when it is in the set, or when it
				// carries a filter. Fields of other kinds are left out.
				if (item.Kind == DimensionPurpose.Dimension && (dimensions == null || dimensions.Contains(item.Key) || item.Filter != null))
					AddGrouping(item, column);
			}

			ETimeInterval? calculationScale;
			calculationScale = metadata.CalculationInterval.ToTimeInterval();
			ETimeInterval currentScale = scale ?? preAggregationScale;
			if (metadata.Time != null)
			{
				var timeColumn = table.CreateColumn(metadata.Time);
				// Time is cut to the start of the target interval only when that scale differs
				// from the calculation scale. For example, hourly data rolled up to a day puts all
				// hours of one day into one group; equal scales group by the raw time.
				var res = currentScale != calculationScale ? timeColumn.Transform(ToIntervalStart) : timeColumn;
				AddGrouping(metadata.Time, res);
			}
			// Added last and kept out of GROUP BY.
			columns.Add(MetricPoolQueryBuilder.BatchId, BatchIdParameter);
			SqlSelect select = new SqlSelect(table, columns.Values.Expressions(), groupBy.Values.Expressions());
			// The time filter applies only when the pool has time and the interval is given and
			// actual; otherwise the whole table is aggregated.
			if (metadata.Time != null && interval != null && interval.IsActual)
			{
				var tableTimeColumn = table.CreateColumn(metadata.Time.DbName);
				var filter = interval.GetIntervalFilter(tableTimeColumn);
				select.AddFilter(filter);
			}

			return new PreaggregatedResult(select, columns);

			// Output column without grouping, used for aggregated values.
			void Add(DimensionMetadata item, ITypedExpression<ISqlExpression> expr)
			{
				columns.Add(item.DbName, expr);
			}

			// Output column that is also a grouping key.
			void AddGrouping(DimensionMetadata item, ITypedExpression<ISqlExpression> expr)
			{
				columns.Add(item.DbName, expr);
				groupBy.Add(item.DbName, expr);
			}

			// Uses currentScale captured from the enclosing method.
			ISqlExpression ToIntervalStart(ITypedExpression<SqlColumn> item)
			{
				return item.Expression.IntervalStart(currentScale);
			}
		}

		/// <summary>
		/// Pairs the select with its ordered column map. Dimensions holds every output column,
		/// including aggregates and __BatchId.
		/// </summary>
		private sealed class PreaggregatedResult
		{
			public PreaggregatedResult(SqlSelect select, OrderedDictionary<string, ITypedExpression<ISqlExpression>> dimensions)
			{
				if (select == null)
					throw new ArgumentNullException(nameof(select));
				if (dimensions == null)
					throw new ArgumentNullException(nameof(dimensions));
				this.Select = select;
				this.Dimensions = dimensions;
			}

			public SqlSelect Select { get; }

			public OrderedDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }
		}
	}
}
