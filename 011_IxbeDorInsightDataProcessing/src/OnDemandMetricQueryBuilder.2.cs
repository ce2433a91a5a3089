/*
 * Builds the SQL for metrics that a plain aggregate can't express: first/last values, percentiles,
 * medians and percentile ranks, with each database type getting its own query shape. Each builder
 * calls CreateSource for one or more OnDemandQuerySource selects, resolves time, dimension and
 * process drill-downs into expressions, and wraps the inner selects in outer selects. The result
 * is a ComplexQuery: the outer select plus its result, time, drill-down and dimension expressions
 * and the subqueries it reads from. Filters are applied afterwards through ApplyFilters and
 * ApplyExternalFilters, which rely on the subqueries being recorded. Process data is joined in by
 * CreateSource from whichever of ProcessTables or ProcessValues the chosen constructor filled.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Subclasses supply the metric's value dimension and its percentile description; every query
    /// builder here depends on those two answers.
    /// </summary>
    internal abstract class OnDemandMetricQueryBuilder<TMetric>
        where TMetric : Metric, IDBMappingDocument
    {
        protected const string MedianFuncName = "Median";
        private const string PercentileFuncName = "Percentile";
        /// <summary>
        /// Session-variable assignment operator, used only by the MySQL query shapes, which number
        /// rows with the variable below.
        /// </summary>
        private static readonly SqlDirectExpression AssignOp = new SqlDirectExpression(":=");
        private static readonly SqlDirectExpression ModOp = new SqlDirectExpression("%");
        private static readonly SqlVariable RowVariable = new SqlVariable("row");
        private static readonly SqlConstant OneHundred = new SqlConstant(DbType.Double, 100.0d);
        /// <summary>
        /// Window count over the whole result set, used in place of a per-group count when a
        /// percentile query has no drill-downs.
        /// </summary>
        private static readonly SqlDirectExpression CountAllOverEmpty = new SqlDirectExpression("COUNT(*) OVER()");

        protected abstract DimensionItem MetricValue(TMetric metric);
        protected abstract PercentileDescription GetPercentileDescription(TMetric metric);

        /// <summary>
        /// Sets ProcessTables and leaves ProcessValues null, so CreateSource can only take the
        /// table-join path for process data.
        /// </summary>
        protected OnDemandMetricQueryBuilder([NotNull] Project project, [NotNull] ProcessValueTables processValueTables) : this(project)
        {
            ProcessTables = processValueTables;
        }

        /// <summary>
        /// Sets ProcessValues and leaves ProcessTables null, so CreateSource applies process
        /// filters through filter values.
        /// </summary>
        protected OnDemandMetricQueryBuilder([NotNull] Project project,
            [NotNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilters)
            : this(project)
        {
            ProcessValues = processFilters;
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the solution's data source document
        /// isn't a DataSource.
        /// </summary>
        protected OnDemandMetricQueryBuilder([NotNull] Project project)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            Project = project;
            DeploySource = (DataSource) project.SolutionConfiguration.DataSource.Document;
        }

        [NotNull]
        protected Project Project { get; }

        [NotNull]
        protected DataSource DeploySource { get; }

        [CanBeNull]
        protected ProcessValueTables ProcessTables { get; }

        [CanBeNull]
        protected IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> ProcessValues { get; }

        /// <summary>
        /// Resolves one drill-down key to an SQL expression, or returns null so GetDrillDowns can
        /// drop it. A process key with no registered drill-down gets a typed NULL column instead,
        /// so the column layout still matches the requested drill-downs.
        /// </summary>
        [CanBeNull]
        private static ITypedExpression<ISqlExpression> GetDrillDown([NotNull] DrillDownKey drillDownKey, [NotNull] OnDemandQuerySource querySource,
            [NotNull] IDictionary<string, ITypedExpression<ISqlExpression>> dimensions, [CanBeNull] ITypedExpression<ISqlExpression> time,
            CalendarOptions calendar = default)
        {
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));

            if (drillDownKey.IsTimed)
            {
                var timeVal = drillDownKey.Frequency;
                // A Default frequency means no time bucketing, so the raw time expression is used.
                if (timeVal == ETimeInterval.Default || time == null)
                    return time;
                // Wraps the time expression in a bucket of the requested frequency, using the
                // calendar options.
                return time.Transform(item => item.Measure(timeVal, calendar));
            }
            if (drillDownKey.IsDimension)
            {
                // Dimension drill-downs reuse the dimension expression already resolved for the
                // source; an unknown id yields null, and the key is dropped.
                return dimensions.GetValueOrDefault(drillDownKey.DimensionId);
            }
            if (drillDownKey.IsProcess)
            {
                var drillDown = querySource.ProcessDrillDowns.GetValueOrDefault(drillDownKey);
                return drillDown ??
                    TypedExpression.Typed(SqlShadowCopy.ShadowCopy(SqlExtensions.Null), drillDownKey.GetMetadataType());
            }

            return null;
        }

        /// <summary>
        /// Sorts drill-downs by GetIndex against the metric's browsable dimensions: process keys
        /// first (-1), then dimensions in browsable order, then time keys. For example, with
        /// browsable keys [a, b], the input [time, b, process, a] comes out as [process, a, b,
        /// time].
        /// </summary>
        [NotNull]
        public static IList<ColumnDrillDown> GetDrillDownsOrder([NotNull] TMetric metric, [NotNull] IEnumerable<ColumnDrillDown> drillDowns)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (drillDowns == null) throw new ArgumentNullException(nameof(drillDowns));
            var dimensionKeys = metric.BrowsableDimensionKeys();

            return drillDowns.Select(item => new {item, idx = GetIndex(item.Key, dimensionKeys)}).OrderBy(a => a.idx).Select(a => a.item).ToList();
        }

        /// <summary>
        /// Unlike GetDrillDownsOrder, this ranks dimensions by the document's dimension-purpose
        /// items and also drops keys that resolve to no expression. The returned dictionary pairs
        /// each ColumnDrillDown with its SQL expression, in sorted order.
        /// </summary>
        [NotNull]
        static protected DrillDownDictionary<ITypedExpression<ISqlExpression>> GetDrillDowns([NotNull] OnDemandQuerySource querySource,
            [NotNull] IEnumerable<ColumnDrillDown> drillDowns, [NotNull] IDictionary<string, ITypedExpression<ISqlExpression>> dimensions,
            [NotNull] ITypedExpression<ISqlExpression> time, [CanBeNull] CalendarOptions calendar = default)
        {
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            if (drillDowns == null) throw new ArgumentNullException(nameof(drillDowns));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));
            if (time == null) throw new ArgumentNullException(nameof(time));
            // Only dimension-purpose items count for ordering. Other dimensions get index -1 and keep
            // their relative order, because OrderBy is stable.
            var dimensionKeys = querySource.Document.Items.Where(item => item.Purpose == DimensionPurpose.Dimension).Select(item => item.Id).ToList();
            return drillDowns.Select(item => new {item, exp = GetDrillDown(item.Key, querySource, dimensions, time, calendar)}).Where(a => a.exp != null)
                .Select(a => new {a, idx = GetIndex(a.item.Key, dimensionKeys)}).OrderBy(a => a.idx).Select(a => Pair.Create(a.a.item, a.a.exp)).ToDrillDownDictionary();
        }

        /// <summary>
        /// Adds every drill-down as a column, but adds it to GROUP BY only in certain cases.
        /// Process drill-downs are always grouped. Time and dimension drill-downs are grouped when
        /// checkGroupBy is false or the metric allows that dimension inside GROUP BY. A time
        /// drill-down on a metric with no time dimension id is never grouped.
        /// </summary>
        static protected void ApplyDrillDowns([NotNull] SqlSelect select, [NotNull] DrillDownDictionary<ITypedExpression<ISqlExpression>> drilldowns,
            [NotNull] IDBMappingDocument metric, bool checkGroupBy = true)
        {
            if (select == null) throw new ArgumentNullException(nameof(select));
            if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            foreach (var drillDown in drilldowns)
            {
                select.Columns.Add(drillDown.Value.Expression);
                // Time drill-downs are checked against the metric's time dimension; non-dimension,
                // non-time keys end up with a null id.
                var dimensionId = drillDown.Key.Key.IsTimed ? metric.TimeDimensionId :
                    drillDown.Key.Key.IsDimension ? drillDown.Key.Key.DimensionId : null;
                if (drillDown.Key.Key.IsProcess || (dimensionId != null && (!checkGroupBy || metric.CanUseInsideGroupBy(dimensionId))))
                    select.GroupBy.Add(drillDown.Value.Expression);
            }
        }

        /// <summary>
        /// Gives the sort rank used by both ordering helpers. For example, dimension "c" in [a, b,
        /// c] ranks 2, a process key ranks -1, and a time key ranks its frequency's numeric value
        /// plus 1000, so it follows dimension positions below 1000.
        /// </summary>
        private static int GetIndex([NotNull] DrillDownKey drillDown, [NotNull] ICollection<string> dimensionNames)
        {
            if (dimensionNames == null) throw new ArgumentNullException(nameof(dimensionNames));
            if (drillDown.IsTimed) return (int) drillDown.Frequency + 1000;
            if (!drillDown.IsDimension) return -1;
            return dimensionNames.IndexOf(drillDown.DimensionId);
        }

        /// <summary>
        /// Applies metric filters to the main source only when the main query owns one
        /// (NeedFilterForMain). Each subquery is filtered too; a subquery without aggregation gets
        /// onlyWhere, so its aggregated data filters are skipped.
        /// </summary>
        internal void ApplyFilters([NotNull] MetricResultKey key, [NotNull] ComplexQuery query, [NotNull] ReaderParameters parameters)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            if (query.NeedFilterForMain)
                ApplyFilters(key, query.QuerySource, query.Time, parameters);

            foreach (var subQuery in query.SubQueries)
                ApplyFilters(key, subQuery.QuerySource, subQuery.Time, parameters, !subQuery.HasAggregation);
        }

        /// <summary>
        /// Adds the source's data filters, then ANDs the key's summary-type condition on the time
        /// column and the external dimension filters into the WHERE clause. The key's metric must
        /// be a TMetric; the cast throws otherwise.
        /// </summary>
        private void ApplyFilters([NotNull] MetricResultKey key, [NotNull] OnDemandQuerySource querySource, [NotNull] ITypedExpression<ISqlExpression> time,
            [NotNull] ReaderParameters parameters, bool onlyWhere = false)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            if (time == null) throw new ArgumentNullException(nameof(time));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var metric = (TMetric) key.Metric;

            ApplySourceFilters(metric, querySource, time, key.Interval, onlyWhere);

            var columnExpression = key.GetSummaryTypeFilter(time.Expression);

            // Each external filter becomes a single-element FilterValue array keyed by dimension,
            // the shape BuildOperands expects; dimensions are resolved through the source for its
            // database type.
            var filters = OnDemandMetricQueryBuilder.GetExternalFilters(key, parameters).Select(item => Pair.Create(item.Key, new[] {item.Value}));
            var externalFilters = FilterValueExtensions.BuildOperands<string, FilterValue[]>(querySource.GetDimension, querySource.OnDemandConnection.DatabaseType, filters);
            
            querySource.Select.Where.AndAdd(columnExpression);
            querySource.Select.Where.AndAdd(externalFilters);
        }

        /// <summary>
        /// For each mapping source with a non-empty data filter that the source can translate,
        /// calls AddFilter, passing whether the filter contains aggregation. Filters the source
        /// can't translate (null expression) are skipped silently.
        /// </summary>
        protected virtual void ApplySourceFilters([NotNull] TMetric metric, [NotNull] OnDemandQuerySource querySource, [NotNull] ITypedExpression<ISqlExpression> time,
            [CanBeNull] DateTimeInterval interval = null, bool onlyWhere = false)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));

            // An aggregated filter needs a grouped select, so it is dropped when the caller asked
            // for WHERE-only filtering.
            void ApplyDataFilter(ISqlExpression expr, bool hasGroup)
            {
                if (hasGroup && onlyWhere) return;
                querySource.Select.AddFilter(expr, hasGroup);
            }

            metric.MappingSources()
                .Where(item => !item.DataFilter.IsNullOrEmpty()).Select(item => new {item, filter = querySource.GetExpression(item.DataFilter)})
                .Where(a => a.filter != null).Select(a => Pair.Create(a.filter, a.item.DataFilter.HasAggregation(metric))).ForEach(item => ApplyDataFilter(item.Key, item.Value));
        }

        /// <summary>
        /// Joins precomputed process result tables into the source select, one per process filter
        /// key. Keys without both a builder and a result table are skipped. Any process-transition
        /// drill-down switches the lookup to the step tables rather than the instance tables.
        /// </summary>
        private static void ApplyProcesses(ReaderParameters parameters, MetricResultKey key, ProcessValueTables processResults, OnDemandQuerySource querySource)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (processResults == null) throw new ArgumentNullException(nameof(processResults));
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            var dimensions = querySource.Document.Dimensions();
            var dimensionValues = querySource.GetDimensions();
            var drillDownProcessesMap = key.DrillDowns.GetProcessDrilldownsMap();

            var resultTables = key.DrillDowns.Any(drilldown => drilldown.Key.Kind == DrillDownKind.ProcessTransition)
                ? processResults.Steps
                : processResults.Instances;
            var processFilterKeys = key.GetProcessFilterKeys(parameters);

            foreach (var filterKey in processFilterKeys)
            {
                var processBuilder = processResults.Builders.FindValue(filterKey);
                if (processBuilder == null) continue;
                var processResult = resultTables.FindValue(filterKey);
                if (processResult == null) continue;
                // The process's requested drill-downs tell the builder whether to expose
                // drill-down columns, and each one is registered in ProcessDrillDowns for later
                // lookup by GetDrillDown.
                var drillDowns = drillDownProcessesMap.GetValueOrDefault(filterKey.ProcessId, Sequence.EmptyReadOnlyList<ColumnDrillDown>());
                var withExternalDrilldowns = drillDowns.Any();
                processBuilder.ApplyProcesses(querySource.Select, processResult, dimensionValues, dimensions, withExternalDrilldowns);
                // ToDictionary throws if the same drill-down key appears twice for one process.
                querySource.ProcessDrillDowns.AddRange(drillDowns.ToDictionary(item => item.Key, item => processResult.DrillDowns[item.Key].AsSimple()));
            }
        }

        /// <summary>
        /// Alternative to the table path: for each process filter key that has filter values, asks
        /// those values to add their own conditions and drill-downs to the select, for the
        /// connection's database type. Keys with no filter values are skipped.
        /// </summary>
        private void ApplyProcesses(ReaderParameters parameters, MetricResultKey key, [NotNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilters,
            [NotNull] OnDemandQuerySource querySource)
        {
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            if (processFilters == null) throw new ArgumentNullException(nameof(processFilters));
            var dimensions = querySource.Document.Dimensions();
            var dimensionValues = querySource.GetDimensions();
            var drillDownProcessesMap = key.DrillDowns.GetProcessDrilldownsMap();

            var processFilterKeys = key.GetProcessFilterKeys(parameters);

            foreach (var filterKey in processFilterKeys)
            {
                var filterValues = processFilters.FindValue(filterKey);
                if (filterValues == null) continue;
                var drillDowns = drillDownProcessesMap.GetValueOrDefault(filterValues.Key.ProcessId, Sequence.EmptyReadOnlyList<ColumnDrillDown>());
                var withExternalDrilldowns = drillDowns.Any();
                var process = Project.Processes[filterValues.Key.ProcessId];
                var newDrillDowns = filterValues.ApplyProcesses(process, querySource.Select, parameters, dimensionValues, dimensions, withExternalDrilldowns, querySource.OnDemandConnection.DatabaseType);
                querySource.ProcessDrillDowns.AddRange(newDrillDowns);
            }
        }

        /// <summary>
        /// Only the drill-down filter of the external filters is applied here; the same query
        /// object is returned, modified in place.
        /// </summary>
        protected ComplexQuery ApplyExternalFilters(ComplexQuery query, ExternalQueryFilters externalQueryFilters = null)
        {
            if (externalQueryFilters == null) return query;

            if (externalQueryFilters.DrillDownFilterValues != null)
                ApplyDrillDownFilter(query, externalQueryFilters.DrillDownFilterValues);

            return query;
        }

        /// <summary>
        /// Runs the callback on the main select only when NeedFilterForMain holds, and on every
        /// subquery select, each with its own dimension map.
        /// </summary>
        private static void ApplyFilters(ComplexQuery query, Action<SqlSelect, IDictionary<string, ITypedExpression<ISqlExpression>>> apply)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (apply == null) throw new ArgumentNullException(nameof(apply));

            if (query.NeedFilterForMain)
                apply(query.Query, query.Dimensions);

            foreach (var subQuery in query.SubQueries)
                apply(subQuery.Select, subQuery.Dimensions);
        }
        
        /// <summary>
        /// The database type is taken from the main source, or from the first subquery when the
        /// main query has none; First throws if there are neither. A select whose dimension map
        /// lacks the filtered dimension is left unfiltered.
        /// </summary>
        private static void ApplyDrillDownFilter(ComplexQuery query, DrillDownFilterValues filterValues = null)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (filterValues == null) throw new ArgumentNullException(nameof(filterValues));

            var source = query.QuerySource ?? query.SubQueries.First().QuerySource;
            var databaseType = source.OnDemandConnection.DatabaseType;

            ApplyFilters(query, (select, dimensions) =>
            {
                var dimensionExpr = dimensions.GetValueOrDefault(filterValues.DimensionKey);
                if (dimensionExpr != null)
                {
                    var sqlExpression = filterValues.ToFilterValue().ToSqlExpression(dimensionExpr, databaseType);
                    select.AddWhere(sqlExpression);
                }
            });
        }

        /// <summary>
        /// The base version only applies external filters; key and parameters are checked for
        /// subclasses that override it.
        /// </summary>
        protected virtual ISqlQuery GetSqlQuery([NotNull] MetricResultKey key, [NotNull] ComplexQuery query, [NotNull] ReaderParameters parameters, ExternalQueryFilters externalQueryFilters = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            query = ApplyExternalFilters(query, externalQueryFilters);

            return query.Query;
        }

        /// <summary>
        /// Creates the source select and joins process data into it. Tables are preferred, but only
        /// when the metric and connection allow a join filter; otherwise filter values are used.
        /// When neither applies, no process data is added.
        /// </summary>
        protected OnDemandQuerySource CreateSource(IDBMappingDocument metric, MetricResultKey key, ReaderParameters parameters, QueryParameters queryParameters, IReadOnlyCollection<string> dimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var querySource = OnDemandQuerySource.Create(metric, Project, parameters, queryParameters, dimensions);

            if (ProcessTables != null && OnDemandMetricQueryBuilder.CanApplyJoinFilter(metric, parameters.ConnectionInformation))
                ApplyProcesses(parameters, key, ProcessTables, querySource);
            else if (ProcessValues != null)
                ApplyProcesses(parameters, key, ProcessValues, querySource);

            return querySource;
        }

        /// <summary>
        /// Any transformation name other than "FIRST" is treated as Last. SQL Server and Oracle
        /// share one query shape and MySQL gets another; any other database type throws.
        /// </summary>
        internal ComplexQuery GetFirstLastQuery([NotNull] TMetric metric, [NotNull] MetricResultKey key, [NotNull] ReaderParameters parameters,
            QueryParameters queryParameters = null, IReadOnlyCollection<string> requestedDimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var connection = metric.GetOnDemandConnection(parameters);
            var dimension = MetricValue(metric);
            var type = metric.FindLink(dimension.Id).Transformation().Name == "FIRST" ? AggregationKind.First : AggregationKind.Last;

            switch (connection.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                case EDatabaseType.Oracle:
                    return GetFirstLastGenteral(type, metric, key, parameters, queryParameters, requestedDimensions);
                case EDatabaseType.MySql5:
                    return GetFirstLastMySql(type, metric, key, parameters, queryParameters, requestedDimensions);
                default:
                    throw new ArgumentException("First Last functions is not supported for this database type.");
            }
        }

        /// <summary>
        /// Builds an inner select holding the drill-downs, a label computed by FirstLastHelper from
        /// the drill-downs, time and kind, and the value column. The outer select groups by the
        /// aliased drill-downs and reduces them to one value per group. The main QuerySource is
        /// null, so filtering reaches the inner select only as a non-aggregated subquery
        /// (WHERE-only).
        /// </summary>
        private ComplexQuery GetFirstLastGenteral(AggregationKind type,  TMetric metric, MetricResultKey key, ReaderParameters parameters, QueryParameters queryParameters = null, IReadOnlyCollection<string> dimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (key == null) throw new ArgumentNullException(nameof(key));
            
            var querySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var wtime = querySource.GetTime(key.TimeShift());
            var wDimensions = querySource.GetDimensions();
            var drilldowns = GetDrillDowns(querySource, key.DrillDowns, wDimensions, wtime, parameters.Calendar);
            var wdimension = MetricValue(metric);
            var wdimExpr = querySource.GetDimension(wdimension.Id);
            var result = FirstLastHelper.GetSqlServerSourceLabel(drilldowns.Values, wtime, type);

            var select = querySource.Select;
            ApplyDrillDowns(select, drilldowns, metric);
            select.AddColumns(new[] { result.Expression, wdimExpr.Expression });

            var wresult = result.Alias(select);
            var wdimensionValue = wdimExpr.Alias(select);

            var wbResult = FirstLastHelper.SqlServerResult(wresult, wdimensionValue, type);

            // Drill-downs and dimensions are re-aliased against the inner select so the outer
            // query and later wrappers refer to its output columns.
            var returnedDimension = wDimensions.Alias(select).ToDictionary();
            var returnedDrillDowns = drilldowns.Alias(select).ToDrillDownDictionary();
            var groupBy = returnedDrillDowns.Values.Expressions().ToList();

            var query = new SqlSelect(select, groupBy.Prepend(wbResult.Expression), groupBy);

            var subQuery = new OnDemandSubQuery(querySource, wtime, drilldowns, wDimensions, false);

            return new ComplexQuery(query, wbResult, wtime.Alias(select), returnedDrillDowns, returnedDimension, null, new[] { subQuery });
        }

        /// <summary>
        /// Builds a correlated scalar subquery: a second source takes the top row of the value
        /// ordered by time in first or last direction. It is matched to the outer source by
        /// equality on every drill-down, and the outer select returns it as a column. Two separate
        /// sources are created so the subquery and the outer select have independent FROM clauses.
        /// </summary>
        [NotNull]
        private ComplexQuery GetFirstLastMySql(AggregationKind type, [NotNull] TMetric metric, [NotNull] MetricResultKey key,
            [NotNull] ReaderParameters parameters, [CanBeNull] QueryParameters queryParameters = null, [CanBeNull] IReadOnlyCollection<string> dimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (key == null) throw new ArgumentNullException(nameof(key));

            var wQuerySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var wtime = wQuerySource.GetTime(key.TimeShift());
            var wDimensions = wQuerySource.GetDimensions();
            var wdrilldowns = GetDrillDowns(wQuerySource, key.DrillDowns, wDimensions, wtime, parameters.Calendar);
            var wdimension = MetricValue(metric);
            var wdimExpr = wQuerySource.GetDimension(wdimension.Id);
            var sort = FirstLastHelper.Sort(wtime, type);

            wQuerySource.Select.TopRecordsCount = 1;
            wQuerySource.Select.AddColumn(wdimExpr.Expression);
            wQuerySource.Select.OrderItems.Add(sort);
            var querySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var time = querySource.GetTime(key.TimeShift());
            var dimensionValues = querySource.GetDimensions();
            var sourceDrillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensionValues, time, parameters.Calendar);

            querySource.Select.AddColumn(wQuerySource.Select);
            // Without drill-downs every outer row would carry the same subquery value, so the
            // outer select is limited to one row; otherwise its existing limit is kept.
            querySource.Select.TopRecordsCount = sourceDrillDowns.Count == 0 ? 1 : querySource.Select.TopRecordsCount;
            ApplyDrillDowns(querySource.Select, sourceDrillDowns, metric);

            if (key.DrillDowns.Any())
            {
                // Pairs each drill-down of the subquery with the same key on the outer source and
                // ANDs their equality conditions, nullable-aware when the key requires it. For
                // example, keys region and month give subRegion = outerRegion AND subMonth =
                // outerMonth.
                var on = wdrilldowns.Select(item => new {item, left = item.Value}).Select(a => new {a, right = sourceDrillDowns[a.item.Key]})
                    .Select(a => new {a, nullable = a.a.item.Key.Key.UseNullableEquiJoin(parameters)})
                    .Select(a => a.a.a.left.Expression.GetEqualsCondition(a.a.right.Expression, a.nullable)).JoinMany(SqlExtensions.OpAnd).ToSqlMath();
                wQuerySource.Select.AddWhere(on);
            }

            var subQuery = new OnDemandSubQuery(wQuerySource, wtime, wdrilldowns, wDimensions, false);

            return new ComplexQuery(querySource.Select, TypedExpression.Typed(wQuerySource.Select, wdimension.MetaType(false)), time, sourceDrillDowns, dimensionValues, querySource, new[] { subQuery });
        }

        /// <summary>
        /// Oracle uses its native percentile functions; every other type, including MySql5, takes
        /// the general window-function form.
        /// </summary>
        internal ComplexQuery GetPercentileQuery([NotNull] TMetric metric, [NotNull] MetricResultKey key, [NotNull] ReaderParameters parameters,
            QueryParameters queryParameters = null, IReadOnlyCollection<string> dimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var connection = metric.GetOnDemandConnection(parameters);

            switch (connection.DatabaseType)
            {
                case EDatabaseType.MySql5:
                    // Window functions (MariaDB, MySQL 8): the MySQL form numbers rows with a session
                    // variable over an ordered derived table, whose ORDER BY MariaDB drops.
                    return GetPercentileQueryGeneral(metric, key, parameters, queryParameters, dimensions);
                case EDatabaseType.Oracle:
                    return GetPercentileQueryForOracle(metric, key, parameters, queryParameters, dimensions);
                default:
                    return GetPercentileQueryGeneral(metric, key, parameters, queryParameters, dimensions);
            }
        }
        
        /// <summary>
        /// Takes a factory rather than a query because the MySQL form needs three separately
        /// mutated copies of the value query, while the general form needs one.
        /// </summary>
        protected ComplexQuery GetPercentileRankQuery([NotNull] Func<MetricQuery> getQuery, [NotNull] TMetric metric, [NotNull] ReaderParameters parameters)
        {
            if (getQuery == null) throw new ArgumentNullException(nameof(getQuery));
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var connection = metric.GetOnDemandConnection(parameters);
            
            if (connection.DatabaseType == EDatabaseType.MySql5)
                return GetPercentileRankForMySql(getQuery);
            return GetPercentileRankGeneral(getQuery);
        }

        /// <summary>
        /// Rewrites the metric's statement so Percentile(p, x) becomes PERCENTILE_DISC(p / 100)
        /// ordered ascending by x and Median(x) becomes MEDIAN(x). The result is one grouped select
        /// with the result in the first column. Any other special function in the statement throws.
        /// </summary>
        [NotNull]
        private ComplexQuery GetPercentileQueryForOracle([NotNull] TMetric metric, [NotNull] MetricResultKey key, [NotNull] ReaderParameters parameters,
            [CanBeNull] QueryParameters queryParameters = null, [CanBeNull] IReadOnlyCollection<string> dimensions = null)
        {
            var querySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var desc = GetPercentileDescription(metric);
            var innerExpr = querySource.GetExpression(desc.Argument);
            var percentileValue = desc.Percent != null ? querySource.GetExpression(desc.Percent) : null;
            var resultType = MetadataType.Get(metric.ResultType(), true);
            var result = TypedExpression.Typed(querySource.GetExpression(desc.Statement, element =>
            {
                if (!(element is SpecialAggregationFunctionOperand func))
                    return null;

                if (func.Name == PercentileFuncName)
                {
                    var percentileNumber = SqlExtensions.Math(percentileValue, SqlOperator.Divide, new SqlConstant(DbType.Double, 100));
                    var order = new SqlOrderBy(innerExpr, SqlOrderByDirection.Ascending);

                    return percentileNumber.PercentileDisc(order);
                }

                if (func.Name == MedianFuncName)
                    return innerExpr.Median();

                throw new ArgumentException($"Unknown special function {func.Name}");
            }), resultType);

            var wtime = querySource.GetTime(key.TimeShift());
            var wDimensions = querySource.GetDimensions();
            var drilldowns = GetDrillDowns(querySource, key.DrillDowns, wDimensions, wtime, parameters.Calendar);

            ApplyDrillDowns(querySource.Select, drilldowns, metric);

            // The result goes in front of the drill-down columns ApplyDrillDowns added, matching
            // the result-first layout the other builders produce.
            querySource.Select.Columns.Insert(0, result.Expression);

            return new ComplexQuery(querySource.Select, result, wtime, drilldowns, wDimensions, querySource);
        }

        [NotNull]
        private ComplexQuery GetPercentileQueryForMySql([NotNull] TMetric metric, [NotNull] MetricResultKey key, [NotNull] ReaderParameters parameters,
           [CanBeNull] QueryParameters queryParameters = null, [CanBeNull] IReadOnlyCollection<string> dimensions = null)
        {
            var countTable = BuildCountTableForMySql(metric, key, parameters, queryParameters, dimensions);
            var mainSource = countTable.Item1;
            var orderTable = BuildOrderTableForMySql(metric, key, parameters, queryParameters, dimensions);
            var orderSource = orderTable.Item1;
            var desc = GetPercentileDescription(metric);
            var orderKeyExprs = new List<ISqlExpression>(mainSource.DrillDowns.Count);
            var orderTableCond = new SqlMathExpression();
            var mainTableCond = new SqlMathExpression();
            var wKeyMap = new DrillDownDictionary<ITypedExpression<ISqlExpression>>();
            var mainTableSelect = new SqlSelect(orderSource.QuerySource.Select);
            var resultSelect = new SqlSelect(mainTableSelect);

            (ITypedExpression<ISqlExpression> resultColumn, ITypedExpression<ISqlExpression> currentResultColumn) WrapColumn(
                ITypedExpression<ISqlExpression> column, SqlSelect baseSelect, bool inResult)
            {
                var wResultColumn = column.Alias(baseSelect);
                mainTableSelect.AddColumn(wResultColumn.Expression);
                var wcResultColumn = wResultColumn.Alias(mainTableSelect);

                if (inResult)
                    resultSelect.AddColumn(wcResultColumn.Expression);

                return (resultColumn: wResultColumn, currentResultColumn: wcResultColumn);
            }

            // For every drill-down: carry its column up to the result, join the order and count
            // tables on it, and build the @key variable assignment and comparison used to detect a
            // new group.
            foreach (var drillDown in orderSource.DrillDowns)
            {
                var wResultColumn = WrapColumn(drillDown.Value, orderSource.Select, true);
                wKeyMap.Add(drillDown.Key, wResultColumn.currentResultColumn);

                var countTableDrilldown = mainSource.DrillDowns[drillDown.Key].Alias(mainSource.Select).Expression;
                var useNullableEquiJoin = drillDown.Key.Key.UseNullableEquiJoin(parameters);
                var condition = wResultColumn.resultColumn.Expression.GetEqualsCondition(countTableDrilldown, useNullableEquiJoin);
                // A nullable equi-join condition is wrapped in its own expression so it is ANDed
                // as one parenthesised unit.
                mainTableCond.AndAdd(useNullableEquiJoin ? new ISqlOperand[] { new SqlMathExpression(condition) } : condition);

                var drillDownVar = KeyAsVariable(drillDown.Key.Key);
                orderKeyExprs.Add(SqlExtensions.Math(drillDownVar, AssignOp, countTableDrilldown));
                var drillDownCond = drillDownVar.MakeEquals(countTableDrilldown, useNullableEquiJoin);
                orderTableCond.AndAdd(drillDownCond);
            }

            var dimensionValues = new Dictionary<string, ITypedExpression<ISqlExpression>>();

            // Dimensions that are already drill-downs reuse that column; the others are carried
            // into mainTableSelect but kept out of the result select's columns.
            foreach (var dimensionKey in orderSource.Dimensions)
            {
                if (!wKeyMap.TryGetValue(dimensionKey.Key, out var res))
                {
                    var wResultColumn = WrapColumn(dimensionKey.Value, orderSource.Select, false);
                    res = wResultColumn.currentResultColumn;
                }
                dimensionValues[dimensionKey.Key] = res;
            }

            mainTableSelect.AddJoin(SqlJoinType.Inner, countTable.Item1.Select, mainTableCond);


            // A FROM-less select that sets @row to zero is joined in with no condition, so
            // numbering starts from zero for this query.
            var mainTableSelect2 = new SqlSelect(null, new[] { SqlExtensions.Math(RowVariable, AssignOp, SqlExtensions.Zero) });
            var mainTableJoin2 = new SqlJoin(SqlJoinType.Inner, mainTableSelect2, null, true);
            mainTableSelect.JoinedTables.Add(mainTableJoin2);

            ISqlExpression rowVariable;
            if (!orderSource.DrillDowns.Any())
            {
                // With no drill-downs every row simply increments @row, giving 1, 2, 3 … over the
                // whole ordered table.
                var rowExpr = SqlExtensions.Math(RowVariable, AssignOp, RowVariable, SqlOperator.Add, SqlExtensions.One);
                mainTableSelect.Columns.Insert(0, rowExpr);

                rowVariable = rowExpr.Reference(mainTableSelect);
            }
            else
            {
                // With drill-downs, @row is updated in WHERE through a CASE that increments it
                // while every @key variable still equals the current row's count-table keys. The
                // @key assignments are added as columns after WHERE runs, so the comparison sees
                // the previous row's keys. The CASE supplies the value used when a new group
                // starts.
                var incRowExpr = SqlExtensions.Math(RowVariable, SqlOperator.Add, SqlExtensions.One);
                var rowCondition = new SqlCase(SqlExtensions.One, Pair.Create((ISqlExpression) orderTableCond, (ISqlExpression) incRowExpr));
                var rowExpr = SqlExtensions.Math(RowVariable, AssignOp, rowCondition);
                mainTableSelect.Where.AndAdd(rowExpr, SqlOperator.IsNotNull);

                mainTableSelect.Columns.Insert(0, RowVariable);

                rowVariable = RowVariable.Reference(mainTableSelect);
            }

            var countResult = WrapColumn(countTable.Item2, mainSource.Select, false).currentResultColumn.Expression;
            var wOrderKeyExpr = WrapColumn(orderTable.Item2, orderTable.Item1.Select, false).currentResultColumn;

            // Median keeps the one or two middle rows of each group and averages them, grouped by
            // the drill-down columns. A percentile keeps the single row whose number equals the
            // count table's target row.
            if (desc.IsMedian)
            {
                wOrderKeyExpr = wOrderKeyExpr.Transform(item=>item.Average());
                resultSelect.GroupBy.AddRange(wKeyMap.Values.Expressions());

                var wIndexInPercentileCond = GetRowConditionForMedian(rowVariable, countResult);
                resultSelect.Where.AndAdd(wIndexInPercentileCond);
            }
            else
            {
                resultSelect.Where.AndAdd(rowVariable, SqlOperator.Equal, countResult);
            }

            mainTableSelect.AddColumns(orderKeyExprs);
            resultSelect.Columns.Insert(0, wOrderKeyExpr.Expression);

            // This shape has no time column of its own, so a typed NULL of nullable date-time
            // stands in for the time expression.
            var statement = TypedExpression.Typed(SqlShadowCopy.ShadowCopy(SqlExtensions.Null), MetadataType.NullableDateTime);

            return new ComplexQuery(resultSelect, wOrderKeyExpr, statement, wKeyMap, dimensionValues, null, new[] { mainSource, orderSource });
        }

        private static SqlVariable KeyAsVariable(DrillDownKey key)
        {
            string suffix;
            switch (key.Kind)
            {
                case DrillDownKind.Dimension:
                    suffix = key.DimensionId;
                    break;
                case DrillDownKind.DateTime:
                    suffix = key.Frequency.ToString();
                    break;
                case DrillDownKind.SwimlaneGroup:
                case DrillDownKind.ProcessFilterDefinition:
                case DrillDownKind.ProcessStep:
                case DrillDownKind.ProcessTransition:
                    var processFilterDefinitionId = key.ProcessFilterDefinitionIdOrNull();
                    suffix = (processFilterDefinitionId ?? key.ProcessId).Id.ToString("N");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(key));
            }

            return new SqlVariable($"key_{suffix}");
        }

        /// <summary>
        /// Window-function form. The inner select numbers rows by the statement value within each
        /// drill-down partition and adds the partition count, the statement and the percent. The
        /// outer select keeps rows whose number equals the target row, or for a median the middle
        /// rows, which are averaged.
        /// </summary>
        private ComplexQuery GetPercentileQueryGeneral([NotNull] TMetric metric, [NotNull] MetricResultKey key,
            [NotNull] ReaderParameters parameters, QueryParameters queryParameters = null, IReadOnlyCollection<string> requestedDimensions = null)
        {
            var querySource = CreateSource(metric, key, parameters, queryParameters, requestedDimensions);

            var select = querySource.Select;
            var desc = GetPercentileDescription(metric);
            var innerExpr = querySource.GetExpression(desc.Argument);
            var percentileExpr = !desc.IsMedian ? querySource.GetExpression(desc.Percent) : null;
            var statementExpr = desc.IsMedian ? innerExpr : querySource.GetExpression(desc.Statement);
            var wtime = querySource.GetTime(key.TimeShift());
            var wDimensions = querySource.GetDimensions();
            var drilldowns = GetDrillDowns(querySource, key.DrillDowns, wDimensions, wtime, parameters.Calendar);
            var orderKeyExprs = drilldowns.Values.Expressions().ToArray();
            // The row number is ordered ascending by the value and keyed by all drill-down
            // expressions, so numbering restarts for each drill-down combination.
            var wPercentile = SqlExtensions.RowNumber(new SqlOrderBy(statementExpr, SqlOrderByDirection.Ascending), orderKeyExprs);

            var cntSt = drilldowns.Count != 0 ? (ISqlExpression) SqlExtensions.CountAll(orderKeyExprs) : CountAllOverEmpty;

            // Dimension drill-downs aren't added separately because their expressions are already
            // among the dimension values; only time and process drill-downs need their own
            // columns.
            var columns = drilldowns.Where(item => item.Key.Key.IsTimed || item.Key.Key.IsProcess).Select(item => item.Value.Expression)
                .Concat(wDimensions.Values.Expressions()).Append(wPercentile).Append(cntSt).Append(statementExpr);
            columns = percentileExpr != null ? columns.Append(percentileExpr) : columns;
            select.AddColumns(columns);

            var subMain = new OnDemandSubQuery(querySource, wtime, drilldowns, wDimensions, true);
            var wresult = drilldowns.Alias(select).ToDrillDownDictionary();
            var wdimensions = wDimensions.Alias(select).ToDictionary();
            var wstatement = statementExpr.Reference(select);
            var medianReplace = desc.IsMedian ? MedianReplaceExpression(wstatement) : null;
            // For a median, the metric's statement is rebuilt with Median replaced by AVG of the
            // inner value column, so a statement like Median(x) * 2 becomes AVG(value) * 2 over
            // the middle rows.
            var resultExpr = !desc.IsMedian ? wstatement : querySource.GetExpression(desc.Statement, medianReplace);
            var wpercentile = wPercentile.Reference(select);
            var wtotalcount = cntSt.Reference(select);
            var wpercentcount = percentileExpr?.Reference(select);

            var cond = desc.IsMedian
                ? GetRowConditionForMedian(wpercentile, wtotalcount)
                : new ISqlOperand[] { wpercentile, SqlOperator.Equal, GetPercentileRow(wpercentcount, wtotalcount) };
            // Only the median form groups, by the drill-down columns; a percentile selects one
            // matching row per group, so its outer select has no GROUP BY.
            var wresultExpr = desc.IsMedian ? wresult.Values.Expressions().ToList() : null;
            var resultOrderKey = (wresultExpr ?? wresult.Values.Expressions()).Prepend(resultExpr);
            var mainsel = new SqlSelect(select, resultOrderKey, wresultExpr, null, cond);

            var wtime2 = wtime.Alias(select);
            var wmetricType = MetricValue(metric).MetaType(false);
            var wresult2 = TypedExpression.Typed(resultExpr, wmetricType);

            return new ComplexQuery(mainsel, wresult2, wtime2, wresult, wdimensions, null, new[] { subMain });
        }

        /// <summary>
        /// Used as a statement rewriter: it returns null for any element it leaves alone and
        /// replaces only Median calls.
        /// </summary>
        private static Func<BaseExpressionElement, ISqlExpression> MedianReplaceExpression(SqlReference wresultExpr)
        {
            return element =>
            {
                if (!(element is SpecialAggregationFunctionOperand func) || func.Name != MedianFuncName)
                    return null;

                return wresultExpr.Average();
            };
        }

        private static ComplexQuery GetPercentileRankForMySql(Func<MetricQuery> getQuery)
        {
            if (getQuery == null)
                throw new ArgumentNullException(nameof(getQuery));
            var valuesQuery = getQuery();
            valuesQuery.Select.OrderItems.Clear();
            valuesQuery.Select.OrderItems.Add(new SqlOrderBy(valuesQuery.Result.Expression, SqlOrderByDirection.Ascending));

            // @row starts at -2 through a joined FROM-less select; the WHERE clause below
            // increments it once per row.
            var initRow = new SqlSelect(null, new[] { SqlExtensions.Math(RowVariable, AssignOp, new SqlConstant(-2)) });
            var initRowJoin = new SqlJoin(SqlJoinType.Inner, initRow, null, true);
            var groupCount = SqlExtensions.CountAll();
            // For each value group the rank column is @row plus half the group's size when the
            // group has more than one row, else the size itself.
            var rankExpr = SqlExtensions.Math(RowVariable, SqlExtensions.OpAdd,
                new SqlCase(Pair.Create((ISqlExpression) SqlExtensions.Math(groupCount, SqlExtensions.OpGreaterThan, SqlExtensions.One),
                    (ISqlExpression) SqlExtensions.Math(groupCount, SqlExtensions.OpMultiply, new SqlConstant(0.5))), groupCount));
            var wvalue = valuesQuery.Result.Alias(valuesQuery.Select);
            var rowFilter = new ISqlOperand[]
            {
                SqlExtensions.Math(RowVariable, AssignOp, RowVariable, SqlOperator.Add, SqlExtensions.One), SqlExtensions.OpIsNotNull
            };
            var rankSelect = new SqlSelect(valuesQuery.Select, new[] { wvalue.Expression, rankExpr }, new[] { wvalue.Expression }, new[] { initRowJoin }, rowFilter);
            var rankValue = wvalue.Alias(rankSelect).Expression;
            var rankRef = rankExpr.Reference(rankSelect);

            // The second copy's columns are replaced with a constant so it only feeds COUNT(*)
            // with the same filters and grouping.
            var countSource = getQuery().Select;
            countSource.Columns.Clear();
            countSource.Columns.Add(SqlExtensions.One);
            var totalCount = SqlExtensions.CountAll();
            var countSelect = new SqlSelect(countSource, new[] { totalCount });
            var totalCountRef = totalCount.Reference(countSelect);

            var mainQuery = getQuery();
            var wresultMain = mainQuery.Result.Alias(mainQuery.Select);
            var wtimeMain = mainQuery.Time.Alias(mainQuery.Select);
            var wdimensionsMain = mainQuery.Dimensions.Alias(mainQuery.Select).ToDictionary();
            var wdrilldownsMain = mainQuery.DrillDowns.Alias(mainQuery.Select).ToDrillDownDictionary();

            var percentRank = SqlExtensions.Math(rankRef, SqlOperator.Divide, totalCountRef);
            var mainColumns = new[] { percentRank }.Concat(wdrilldownsMain.Values.Expressions());
            var joins = new[]
            {
                new SqlJoin(SqlJoinType.Inner, countSelect, SqlExtensions.Math(SqlExtensions.One, SqlExtensions.OpEqual, SqlExtensions.One), false),
                new SqlJoin(SqlJoinType.Inner, rankSelect, SqlExtensions.Math(rankValue, SqlExtensions.OpEqual, wresultMain.Expression), false)
            };
            var mainSelect = new SqlSelect(mainQuery.Select, mainColumns, null, joins);

            return new ComplexQuery(mainSelect, percentRank.Typed(MetadataType.Float), wtimeMain, wdrilldownsMain, wdimensionsMain);
        }

        /// <summary>
        /// Window form of percentile rank. For example, with values 10, 20, 20, 30, value 10 gets
        /// (RANK 1 - 1 + 1) / 4 = 0.25. Value 20 gets (2 - 1 + 2 / 2.0) / 4 = 0.5, since its count
        /// of equal values is 2. The sum is cast to float before dividing.
        /// </summary>
        private static ComplexQuery GetPercentileRankGeneral(Func<MetricQuery> getQuery)
        {
            if (getQuery == null)
                throw new ArgumentNullException(nameof(getQuery));
            var wmetricQuery = getQuery();
            var wdimensions = wmetricQuery.Dimensions.Alias(wmetricQuery.Select).ToDictionary();
            var wdrilldowns = wmetricQuery.DrillDowns.Alias(wmetricQuery.Select).ToDrillDownDictionary();
            var wtime = wmetricQuery.Time.Alias(wmetricQuery.Select);
            var wvalueResult = wmetricQuery.Result.Alias(wmetricQuery.Select);

            var orderKey = new SqlOrderBy(wvalueResult.Expression);
            var rankExpr = SqlExtensions.Math(SqlExtensions.Rank(orderKey), SqlExtensions.OpSubtract, SqlExtensions.One);
            var cntCombine = SqlExtensions.CountAll(wvalueResult.Expression);
            var duplicateCount = new SqlCase(
                    Pair.Create((ISqlExpression) SqlExtensions.Math(cntCombine, SqlExtensions.OpGreaterThan, SqlExtensions.One),
                        (ISqlExpression) SqlExtensions.Math(cntCombine, SqlExtensions.OpDivide, new SqlConstant(2.0))),
                    SqlExtensions.One);
            var cntAll = SqlExtensions.CountAll(SqlExtensions.One);
            var finalValueExpr = SqlExtensions.Math(
                    SqlExtensions.Math(rankExpr, SqlExtensions.OpAdd, duplicateCount).ToFloat(), SqlExtensions.OpDivide, cntAll);

            var mainSelectExprs = TypedExpression.Expressions(wdrilldowns.Values).Prepend(finalValueExpr);
            var mainSelect = new SqlSelect(wmetricQuery.Select, mainSelectExprs);
            var wfinalValueExpr = finalValueExpr.Typed(MetadataType.Float);

            return new ComplexQuery(mainSelect, wfinalValueExpr, wtime, wdrilldowns, wdimensions);
        }

        /// <summary>
        /// Builds one grouped row per drill-down combination holding the target row number: the
        /// percentile row from the percent and COUNT(*), or for a median the plain count, which
        /// GetRowConditionForMedian later turns into middle rows.
        /// </summary>
        private Tuple<OnDemandSubQuery, ITypedExpression<ISqlExpression>> BuildCountTableForMySql([NotNull] TMetric metric, [NotNull] MetricResultKey key,
            [NotNull] ReaderParameters parameters, [CanBeNull] QueryParameters queryParameters = null, [CanBeNull] IReadOnlyCollection<string> dimensions = null)
        {
            if (metric == null) throw new ArgumentNullException(nameof(metric));
            if (key == null) throw new ArgumentNullException(nameof(key));

            var querySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var desc = GetPercentileDescription(metric);
            var percentileExpr = desc.Percent != null ? querySource.GetExpression(desc.Percent) : null;
            var countExpr = !desc.IsMedian ? GetPercentileRow(percentileExpr) : SqlExtensions.CountAll();
            var time = querySource.GetTime(key.TimeShift());
            var dimensionValues = querySource.GetDimensions();
            var drillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensionValues, time, parameters.Calendar);

            ApplyDrillDowns(querySource.Select, drillDowns, metric);
            querySource.Select.AddColumn(countExpr);

            return Tuple.Create(new OnDemandSubQuery(querySource, time, drillDowns, dimensionValues, true), TypedExpression.Typed(countExpr, MetadataType.Int));
        }

        /// <summary>
        /// Builds the ungrouped ordered table: the argument value first, then non-dimension
        /// drill-downs and the metric's browsable dimensions, sorted by every drill-down and then
        /// by value, so MySQL numbering runs in value order within each group.
        /// </summary>
        private Tuple<OnDemandSubQuery, ITypedExpression<ISqlExpression>> BuildOrderTableForMySql([NotNull] TMetric metric, [NotNull] MetricResultKey key,
            [NotNull] ReaderParameters parameters, [CanBeNull] QueryParameters queryParameters = null, [CanBeNull] IReadOnlyCollection<string> dimensions = null)
        {
            var querySource = CreateSource(metric, key, parameters, queryParameters, dimensions);
            var desc = GetPercentileDescription(metric);
            var resultType = MetadataType.Get(metric.ResultType(), true);
            var argument = TypedExpression.Typed(querySource.GetExpression(desc.Argument), resultType);
            var time = querySource.GetTime(key.TimeShift());
            var dimensionValues = querySource.GetDimensions(metric.BrowsableDimensionKeys());
            var drillDowns = GetDrillDowns(querySource, key.DrillDowns, dimensionValues, time, parameters.Calendar);

            var orderItems = drillDowns.Values.Append(argument).Select(item => item.ToOrderBy(SqlOrderByDirection.Ascending));
            var columns = drillDowns.Where(item => !item.Key.Key.IsDimension).Select(item => item.Value)
                .Concat(dimensionValues.Values).Prepend(argument).Expressions();

            var select = querySource.Select;
            select.AddColumns(columns);
            select.OrderItems.AddRange(orderItems);

            return Tuple.Create(new OnDemandSubQuery(querySource, time, drillDowns, dimensionValues, false), argument);
        }

        /// <summary>
        /// Picks middle rows from ROUND(count / 2) and that value plus 1 minus count % 2. For 6
        /// rows that is rows 3 and 4. For any odd count both tests name the same row.
        /// </summary>
        private static ISqlOperand[] GetRowConditionForMedian([NotNull] ISqlExpression rowNumber, [NotNull] ISqlExpression rowsCount)
        {
            if (rowNumber == null) throw new ArgumentNullException(nameof(rowNumber));
            if (rowsCount == null) throw new ArgumentNullException(nameof(rowsCount));

            var middleRow = GetPercentileRow(new SqlConstant(50), rowsCount);
            var secondMiddleRow = SqlExtensions.Math(middleRow, SqlExtensions.OpAdd, SqlExtensions.One, SqlExtensions.OpSubtract,
                SqlExtensions.Math(rowsCount, ModOp, new SqlConstant(2)));

            return new ISqlOperand[]
            {
                SqlExtensions.Math(rowNumber, SqlExtensions.OpEqual, middleRow),
                SqlExtensions.OpOr,
                SqlExtensions.Math(rowNumber, SqlExtensions.OpEqual, secondMiddleRow)
            };
        }

        /// <summary>
        /// Target row is ROUND(percent / 100 * count, 0); for example percent 90 over 20 rows gives
        /// row 18. With no count given, COUNT(*) of the current select is used.
        /// </summary>
        private static ISqlExpression GetPercentileRow([NotNull] ISqlExpression percentile, [CanBeNull] ISqlExpression rowsCount = null)
        {
            if (percentile == null) throw new ArgumentNullException(nameof(percentile));

            rowsCount = rowsCount ?? SqlExtensions.CountAll();
            return SqlExtensions.Round(SqlExtensions.Math(percentile, SqlExtensions.OpDivide, OneHundred, SqlExtensions.OpMultiply, rowsCount), SqlExtensions.Zero);
        }

        /// <summary>
        /// One select feeding a ComplexQuery, kept with its own time, drill-downs and dimensions so
        /// filters can later be applied to it. HasAggregation tells ApplyFilters whether aggregated
        /// filters may be added to it.
        /// </summary>
        internal sealed class OnDemandSubQuery
        {
            public OnDemandSubQuery(OnDemandQuerySource querySource, ITypedExpression<ISqlExpression> time, DrillDownDictionary<ITypedExpression<ISqlExpression>> drilldowns,
                Dictionary<string, ITypedExpression<ISqlExpression>> dimensions, bool hasGroup)
            {
                if (querySource == null) throw new ArgumentNullException(nameof(querySource));
                if (time == null) throw new ArgumentNullException(nameof(time));
                if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
                if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));
                QuerySource = querySource;
                Time = time;
                DrillDowns = drilldowns.AsReadOnly();
                Dimensions = dimensions.AsReadOnly();
                HasAggregation = hasGroup;
            }

            public OnDemandQuerySource QuerySource { get; }

            public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

            public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }

            public ITypedExpression<ISqlExpression> Time { get; }

            public bool HasAggregation { get; }

            public SqlSelect Select => QuerySource.Select;
        }

        /// <summary>
        /// The finished query plus the typed expressions for its result, time, drill-downs and
        /// dimensions, and the subqueries it wraps. QuerySource is set only when the outer select
        /// is itself a filterable source.
        /// </summary>
        internal sealed class ComplexQuery
        {
            public ComplexQuery(SqlSelect query, ITypedExpression<ISqlExpression> result, ITypedExpression<ISqlExpression> time, DrillDownDictionary<ITypedExpression<ISqlExpression>> drillDowns, Dictionary<string, ITypedExpression<ISqlExpression>> dimensions, OnDemandQuerySource querySource = null, IEnumerable<OnDemandSubQuery> subqueries = null)
            {
                if (query == null) throw new ArgumentNullException(nameof(query));
                if (result == null) throw new ArgumentNullException(nameof(result));
                if (time == null) throw new ArgumentNullException(nameof(time));
                if (drillDowns == null) throw new ArgumentNullException(nameof(drillDowns));
                if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

                Query = query;
                Result = result;
                Time = time;
                QuerySource = querySource;
                DrillDowns = drillDowns.AsReadOnly();
                Dimensions = dimensions.AsReadOnly();
                SubQueries = subqueries.ToReadOnlyList();
            }

            public SqlSelect Query { get; }

            public ITypedExpression<ISqlExpression> Result { get; }

            /// <summary>
            /// Not set by the constructor; it stays null unless assigned afterwards and is passed
            /// through to MetricQuery.
            /// </summary>
            public ITypedExpression<ISqlExpression> Weight { get; internal set; }

            public ITypedExpression<ISqlExpression> Time { get; }

            public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }

            public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

            public ReadOnlyCollection<OnDemandSubQuery> SubQueries { get; }

            public OnDemandQuerySource QuerySource { get; }

            /// <summary>
            /// Time is required by the constructor, so in practice this is true exactly when the
            /// query was built with its own QuerySource.
            /// </summary>
            public bool NeedFilterForMain => Time != null && QuerySource != null;

            /// <summary>
            /// External results come from the main source, or else from the first subquery that has
            /// one; if none exists, null is passed.
            /// </summary>
            internal MetricQuery ToMetricQuery([NotNull] MetricResultKey key, [CanBeNull] ExternalQuerySource external = null)
            {
                if (key == null) throw new ArgumentNullException(nameof(key));
                return new MetricQuery(Query, Result, Weight,
                    Time, DrillDowns, Dimensions, (QuerySource ?? SubQueries?.Where(item => item.QuerySource != null).Select(item => item.QuerySource).FirstOrDefault())?.ExternalResults.Results, external);
            }
        }

        /// <summary>
        /// Describes the single Percentile or Median call in a metric statement: the whole
        /// statement, the value argument and, for Percentile only, the percent argument.
        /// </summary>
        public sealed class PercentileDescription
        {
            public PercentileDescription([NotNull] string name, [NotNull] BaseStatement statement, [NotNull] BaseStatement argument, [CanBeNull] BaseStatement percent)
            {
                // A null or empty name throws ArgumentNullException, not ArgumentException.
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException(nameof(name));
                if (statement == null)
                    throw new ArgumentNullException(nameof(statement));
                if (argument == null)
                    throw new ArgumentNullException(nameof(argument));
                Name = name;
                Statement = statement;
                Percent = percent;
                Argument = argument;
            }

            public string Name { get; }

            public BaseStatement Statement { get; }

            public BaseStatement Percent { get; }

            public BaseStatement Argument { get; }

            public bool IsMedian => Name == MedianFuncName;
        }

        /// <summary>
        /// Walks a statement looking for Percentile or Median calls. Each match overwrites the
        /// previous description, so the last match visited is the one returned; null means the
        /// statement has none.
        /// </summary>
        public sealed class PercentileFinder : StatementVisitorBase
        {
            public static PercentileDescription GetPercentile([NotNull] BaseStatement statement)
            {
                if (statement == null)
                    throw new ArgumentNullException(nameof(statement));
                PercentileDescription percentile = null;
                new PercentileFinder {FindAction = func =>
                {
                    var wname = func.Name;
                    BaseStatement myPercent = null;
                    // Percentile's first argument is the percent, and for both functions the last
                    // argument is the value being ranked.
                    if (func.Name == "Percentile")
                        myPercent = func.ArgumentsStatements[0];
                    var wargument = func.ArgumentsStatements[func.ArgumentsStatements.Count - 1];
                    percentile = new PercentileDescription(wname, statement, wargument, myPercent);
                }}.Visit(statement);
                return percentile;
            }

            private Action<SpecialAggregationFunctionOperand> FindAction { get; set; }

            public override void Visit(SpecialAggregationFunctionOperand func)
            {
                if (func.Name == "Percentile" || func.Name == "Median")
                    FindAction?.Invoke(func);
                // The base visit still runs after a match, so calls nested inside the function's
                // arguments are also found.
                base.Visit(func);
            }

            public static bool HasPercentile(BaseStatement statement)
            {
                // Runs a full search of the statement; a null statement counts as having no
                // percentile.
                return statement != null && GetPercentile(statement) != null;
            }
        }
    }
}
