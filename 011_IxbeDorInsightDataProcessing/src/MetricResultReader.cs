/*
 * Reads metric data. It builds the reader queries for a request and opens a connection with retry.
 * It runs the preparation inserts, then the main, subtotal, others, totals and sub-aggregation
 * selects, turns their rows into result rows, and passes them to ResultProcessing. OLAP external
 * results are read straight from the MDX reader into object arrays, and their caption values are
 * written into translation tables after the rows are read. Geo shape layers are read through the
 * same connection and temporary-table path. Every temporary table gathered during a request is
 * dropped in a finally block when the request ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DataProcessing.Processes;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing {
    /// <summary>
    ///     Executes queries and reads result data for a given metric.
    /// </summary>
    public sealed class MetricResultReader : ObjectResultReader {
        public MetricResultReader(IServiceProvider services, LogWriter log) : base(services, log) {
        }

        /// <summary>
        /// Both result dictionaries in ReadResults use this comparer, so rows are grouped by
        /// drill-down key set. Dictionary.Add throws if two queries produce key sets that this
        /// comparer treats as equal.
        /// </summary>
        private static readonly IEqualityComparer<ItemCollection<DrillDownKey>> DrillDownKeysComparer = Comparers.Collection<DrillDownKey>();

        /// <summary>
        /// Runs the prepared selects in a fixed order: main, subtotals, others, totals,
        /// sub-aggregations. The local ReadSingle receives a code from 0 to 4 that decides where
        /// the rows go. totalRowsCount is -1 when no count could be found.
        /// </summary>
        private ResultTable ReadResults(Project project, ReaderParameters parameters, DeployConnectionContext connection, MetricQueries queries,
            ICollection<SqlDropTable> temporaryTables, bool skipProcessResults, ExternalQueryFilters externalFilters, out int totalRowsCount) {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            if (queries == null)
                throw new ArgumentNullException(nameof(queries));

            // These locals are written by the ReadSingle closure. They are read only after every
            // query has run.
            var resultValues = new Dictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(DrillDownKeysComparer);
            IList<ResultCell> othersValues = null;
            IList<ResultCell> totalValues = null;
            int? totalRowsAmount = null;
            var subaggregationValues = new Dictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(DrillDownKeysComparer);
            var olapTranslationIds = new Dictionary<TranslationOptions, HashSet<object>>();

            // These names are used only in the log line. The keys are the same codes passed to
            // ReadSingle.
            var queryNames = new Dictionary<int, string> {
                {0, "General Data"},
                {1, "SubTotals Data"},
                {2, "Others Data"},
                {3, "Totals Data"},
                {4, "SubAggregations Data"},
            };

            // This counter is passed by ref into every ReadSubResult call. The dashboard row limit
            // therefore applies to the rows of all queries together, not to each query alone.
            var rowCount = 0;
            void ReadSingle(MetricMultiQuery query, int totals) {
                // A database-side row count is tried only for the main query (code 0), and only
                // when the parameters support it for this database type.
                var tryUseRowCount = totals == 0 && parameters.IsCalculateRowCountSupported(queries.ConnectionInformation.DatabaseType);
                var hasOlapMetricMultiResult = query.Queries.OfType<OlapMetricMultiResult>().Any();
                // A null holder means the count must still be read. ReadSubResult fills it from
                // column 0 of the first row only while it has no value. Presetting -1 turns that
                // off, which happens whenever the query contains an OLAP multi result.
                int? rowCountHolder = tryUseRowCount && !hasOlapMetricMultiResult ? (int?)null : -1;
                Log.Print("/* Executing query for {0}{1} */", queryNames[totals], query.RequestedDrillDowns.Any() ? " by " + string.Join(", ", query.RequestedDrillDowns.Select(item => item.Key)) : null);

                var values = ReadSubResult(query, parameters, connection, temporaryTables, externalFilters, queries, project, olapTranslationIds, ref rowCountHolder, ref rowCount);

                // Main and subtotal rows share one dictionary, keyed by the keys of the
                // drill-downs that were requested.
                if(totals == 0 || totals == 1) {
                    var resultKey = query.RequestedDrillDowns.Select(item => item.Key).ToItemCollection();
                    resultValues.Add(resultKey, values);
                    var requestPagingOptions = parameters.Paging;
                    // A page shorter than the page size is taken as the last page. For example,
                    // StartIndex 40, Size 20 and 7 rows returned give a total of 47. Subtotal
                    // reads (code 1) can also set the total through this branch, and the latest
                    // read wins.
                    if(!requestPagingOptions.IsEmpty && values.Count < requestPagingOptions.Size) {
                        // Calculating amount of rows based on last part amount. 
                        totalRowsAmount = requestPagingOptions.StartIndex + values.Count;
                    }
                    else if(tryUseRowCount) {
                        // This is the count read from the first row. It stays null when the query
                        // returned no rows, and the final total then becomes -1.
                        totalRowsAmount = rowCountHolder;
                    }
                }
                else if(totals == 4) {
                    var resultKey = query.RequestedDrillDowns.Select(item => item.Key).ToItemCollection();
                    subaggregationValues.Add(resultKey, values);
                }
                else if(totals == 2 && values.Any()) {
                    // Single() throws if the others query returns more than one row. The Any()
                    // check makes an empty result leave othersValues null.
                    othersValues = values.Single().Values;
                }
                else if(totals == 3 && values.Any()) {
                    totalValues = values.Single().Values;
                }
            }

            // Read first query.
            if (queries.Query != null) {
                ReadSingle(queries.Query, 0);
            }

            // Read subtotals queries.
            foreach (var current in queries.SubTotals) {
                ReadSingle(current, 1);
            }

            // Read others query.
            if (queries.Others != null) {
                ReadSingle(queries.Others, 2);
            }

            // Read totals query.
            if (queries.Totals != null) {
                ReadSingle(queries.Totals, 3);
            }

            // Read subaggregation queries.
            foreach (var current in queries.SubAggregations) {
                ReadSingle(current, 4);
            }

            // -1 means the total is unknown to the caller.
            totalRowsCount = totalRowsAmount ?? -1;

            // Pairs each requested result's position with its time interval from the main query. A
            // result with no interval gets the default value. The list is null when there is no
            // main query.
            List<KeyValuePair<int, DateTimeInterval>> intervals = queries.Query != null
                ? parameters.Results.Select((item, idx) => Pair.Create(idx, queries.Query.TimeIntervals.GetValueOrDefault(item))).ToList()
                : null;
            var columns = parameters.AsQueryParameters(project);
            var totalResult = new ResultTable(null, totalValues, othersValues, intervals, totalRowsCount);
            totalResult.PartialRows.Add(resultValues);
            var processingParameters = new ResultProcessingParameters(columns, project, skipProcessResults, parameters.FirstChartDrillDown, Log);
            // Sub-aggregation rows go to processing separately. They are not added to PartialRows.
            return ResultProcessing.Process(totalResult, processingParameters, subaggregationValues);
        }

        /// <summary>
        /// Gets the query, select and connection to use, runs the query's preparation inserts, then
        /// reads the select. Each row becomes one ResultRow: first its drill-downs, in the order
        /// they were requested, then one cell per requested result. totalRows and rowCount are
        /// shared with the caller through ref.
        /// </summary>
        private ItemCollection<ResultRow> ReadSubResult(MetricMultiQuery query, ReaderParameters parameters, DeployConnectionContext connection, ICollection<SqlDropTable> temporaryTables, ExternalQueryFilters externalFilters, MetricQueries queries, Project project, IDictionary<TranslationOptions, HashSet<object>> olapTranslationIds, ref int? totalRows, ref int rowCount) {
            var values = new ItemCollection<ResultRow>();

            // For external sources, the query and connection may be replaced here. That is why
            // executeQuery, not query, supplies the columns below.
            var (select, executeQuery, connectionContext) = GetExecutionInfo(query, connection, externalFilters, queries.ConnectionInformation);

            // Temporary tables created here go into the caller's temporaryTables collection.
            // External sub-queries are read through ReadExternal, which shares olapTranslationIds
            // with the rest of this ReadResults call.
            QueryExecution.ExecuteInsert(connectionContext, executeQuery.Queries, temporaryTables, externalFilters,
                                         externalContext => ReadExternal(externalContext, connectionContext, queries, project, olapTranslationIds));

            // Cells are built in parameters.Results order, so cell i always belongs to the i-th
            // requested result.
            var queryColumns = parameters.Results.Select(item => QueryColumn.CreateAggregation(item, executeQuery.Columns)).ToList();
            // Requested drill-downs that have no column in the executed query are skipped. Such
            // rows then carry fewer drill-downs than were requested.
            var drillDownColumns = executeQuery.RequestedDrillDowns
                                       .Where(drilldown => executeQuery.Columns.DrillDowns.ContainsKey(drilldown))
                                       .Select(drilldown => QueryColumn.CreateDrillDown(drilldown, executeQuery.Columns))
                                       .ToList();

            using (var reader = QueryExecution.ExecuteReaderWithDefaultLogging(connectionContext, select)) {
                // indexedValue returns the current row's value for a column expression of
                // executeQuery.Select.
                var indexedValue = CreateIndexAccessor(reader, executeQuery.Select);

                while (reader.Read()) {
                    if(parameters.IsCalculateRowCountSupported(connectionContext.Value.DatabaseType) && !totalRows.HasValue) {
                        totalRows = Convert.ToInt32(reader.GetValue(0)); // metrics executes count in 1 query
                    }

                    var value = new ResultRow();

                    foreach (var drillDownColumn in drillDownColumns) {
                        var columnValue = indexedValue(drillDownColumn.Value);

                        // Only columns made by CreateDrillDown have a key. An aggregation column
                        // reaching this point is an error.
                        if (drillDownColumn.DrillDownKey == null)
                            throw new InvalidOperationException($"drillDown.{nameof(drillDownColumn.DrillDownKey)} == null");
                        var drillDownKey = drillDownColumn.DrillDownKey.Value;

                        ResultDrillDown drillDown;
                        // The DateTime, ProcessStep and ProcessTransition branches use direct
                        // casts. The value read must already be a DateTime (or null), a boxed int,
                        // or a string.
                        switch (drillDownKey.Kind) {
                            case DrillDownKind.Dimension:
                            case DrillDownKind.SwimlaneGroup:
                            case DrillDownKind.ProcessFilterDefinition:
                                var translation = drillDownColumn.Translation != null ? indexedValue(drillDownColumn.Translation) : null;
                                drillDown = new ResultDrillDown(columnValue, translation);
                                break;

                            case DrillDownKind.DateTime:
                                drillDown = new ResultDrillDown((DateTime?)columnValue, drillDownKey.Frequency);
                                break;

                            case DrillDownKind.ProcessStep:
                                drillDown = new ResultDrillDown((int)columnValue, null);
                                break;

                            case DrillDownKind.ProcessTransition:
                                drillDown = new ResultDrillDown((string)columnValue, null);
                                break;

                            default:
                                throw DrillDownKey.UnsupportedKind(drillDownKey);
                        }

                        value.DrillDowns.Add(drillDown);
                    }

                    var cells = new ResultCell[queryColumns.Count];

                    for (var columnsIndex = 0; columnsIndex < queryColumns.Count; columnsIndex++) {
                        var qryColumn = queryColumns[columnsIndex];
                        var columnValue = indexedValue(qryColumn.Value);

                        var content = columnValue;
                        // Values are converted only when the column fills absent values with a
                        // fixed value and this value is not that fixed value. They are then
                        // converted to the type recorded in OriginalResultTypes. If there is no
                        // recorded type or the conversion fails, the raw value is kept.
                        if (qryColumn.Column.AbsentValuesFillType == EAbsentValuesFillType.FixedValue && !Equals(columnValue, qryColumn.Column.FixedValue)) {
                            if (query.OriginalResultTypes.TryGetValue((ColumnAggregation)qryColumn.Column, out var metadataType)) {
                                if (ValueConverter.TryConvertValue(columnValue, metadataType.Kind, out var convertedValue)) {
                                    content = convertedValue;
                                }
                            }
                        }

                        var translation = indexedValue(qryColumn.Translation);
                        // Returns null when the column has no sub-aggregations. Otherwise the
                        // sequence is deferred and reads through indexedValue only when it is
                        // enumerated.
                        var subAggregations = GetSubAggregations(qryColumn, indexedValue);
                        cells[columnsIndex] = new ResultCell(content, translation, null, subAggregations);
                    }

                    value.Values.AddRange(cells);
                    values.Add(value);

                    // Dashboard requests that are not flat stop once the shared count reaches
                    // MaxNumberOfRows. The check runs before the increment, so one extra row is
                    // read before the throw. The exception reports the page size, not the limit.
                    if(!parameters.FlatResult && parameters.Source == EDataRequestSource.Dashboard && parameters.MaxNumberOfRows <= rowCount) {
                        throw new TooManyRowsException(parameters.Paging.Size);
                    }

                    // The increment comes after the limit check. rowCount therefore counts the
                    // rows already added before the current one.
                    rowCount++;
                }
            }

            return values;
        }

        /// <summary>
        /// Chooses the select, the query and the connection for one multi-query. If the query's
        /// external source applies to the current filters, the source must be a
        /// SingleQueryExternalQuerySource, because the cast throws otherwise. That source then
        /// rebuilds the query with the effective filters and supplies its own connection. If no
        /// external source applies, the alternate single-query connection is used when the current
        /// connection cannot run the query as a single query.
        /// </summary>
        [NotNull]
        private static Tuple<ISqlQuery, MetricMultiQuery, DeployConnectionContext> GetExecutionInfo([NotNull] MetricMultiQuery query, [NotNull] DeployConnectionContext connection,
                                                                                                    ExternalQueryFilters externalFilters, ConnectionInformation externalSingleQueryConnection) {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var executeQuery = query;
            ISqlQuery select = query.Select;

            if (query.External.ShouldApply(externalFilters)) {
                var source = (MetricReadersQueryBuilder.SingleQueryExternalQuerySource)query.External;
                var effectiveFilters = source.EffectiveFilters(externalFilters);
                var (actualQuery, actualConnection) = source.BuildMultiQuery(effectiveFilters);
                executeQuery = actualQuery;
                connection = connection.ChangeValue(actualConnection);

                // PrepareForLogging(100) may return a different filter object. When it does, a
                // second query is built from it only so the log can show it: the real select is
                // wrapped and still runs unchanged.
                var logFilters = effectiveFilters?.PrepareForLogging(100);
                var logQuery = !ReferenceEquals(logFilters, effectiveFilters) ? source.BuildMultiQuery(logFilters).Item1.Select : null;
                if (logQuery != null) {
                    select = actualQuery.Select.WrapQueryForLogging(() => logQuery);
                }
            }
            else if (externalSingleQueryConnection != null && !externalSingleQueryConnection.CanMakeSingleQuery(connection.Value)) {
                connection = connection.ChangeValue(externalSingleQueryConnection);
            }

            return Tuple.Create(select, executeQuery, connection);
        }

        /// <summary>
        /// Outer entry point. It builds the queries, returns default when the builder returns null,
        /// and otherwise opens a connection and runs the inner GetValues inside a retry context.
        /// Each retry attempt creates its own drop-table collection. Exceptions are logged against
        /// the component name. An InsightException is rethrown only when it is critical, and every
        /// other exception becomes a default (null) result, so callers must handle null.
        /// </summary>
        private T GetValues<T>(ReaderParameters parameters, Project project, Func<MetricQueries, DeployConnectionContext, IList<SqlDropTable>, ExternalQueryFilters, T> read, bool skipLoggingParameters = false) {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (read == null)
                throw new ArgumentNullException(nameof(read));

            // Example: for T = ResultTable the name is
            // "MetricResultReader::GetValues<ResultTable>". For a generic T, BuildTypeName expands
            // its arguments.
            var operationName = $"{nameof(MetricResultReader)}::{nameof(GetValues)}<{BuildTypeName(typeof(T))}>";
            // Parameters are turned into a log string lazily, and only when skipLoggingParameters
            // is false.
            using (Log.Begin(operationName, !skipLoggingParameters ? Lazy.Create(() => parameters.ToLogString(project)) : null)) {
                try {
                    var queries = DataProcessingQueryBuilder.BuildReadersQuery(project, parameters, Log);
                    if (queries == null) {
                        return default;
                    }

                    using (var connection = new DeployConnectionContext(parameters.ConnectionInformation, project.FilePathSettings, Log))
                    using (Log.StartStopwatch(operationName))
                    using (var retryContext = RetryContext.Create(parameters.ConnectionInformation, Log)) {
                        return QueryExecution.Retry(retryContext, () => GetValues(parameters, project, connection, queries, read));
                    }
                }
                catch (InsightException ex) {
                    Log.PrintComponentException(ex, parameters.ComponentName, true);
                    if (ex.IsCritical) {
                        throw;
                    }

                    return default;
                }
                catch (Exception ex) {
                    Log.PrintComponentException(ex, parameters.ComponentName, true);
                    return default;
                }
            }
        }

        /// <summary>
        /// Recursive. Dictionary&lt;string, int&gt; has Name "Dictionary`2", which gives
        /// "Dictionary&lt;String, Int32&gt;". The text from the last backtick onward is cut off,
        /// and each generic argument is formatted the same way.
        /// </summary>
        private static string BuildTypeName(Type type) {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Non-generic types and open generic parameters keep their plain Name, so the
            // recursion ends.
            if (!type.IsGenericType || type.IsGenericParameter) {
                return type.Name;
            }

            var name = type.Name.Substring(0, type.Name.LastIndexOf('`'));
            var arguments = Array.ConvertAll(type.GetGenericArguments(), BuildTypeName);
            return $"{name}<{string.Join(", ", arguments)}>";
        }

        /// <summary>
        /// Inner step, run once per retry attempt. It builds the external filters, which may fill
        /// process tables. It then fills translation tables, then result tables, and then calls
        /// read with the same queries, connection, drop tables and filters. The finally block drops
        /// every table in dropTables, even when a step or read throws.
        /// </summary>
        private T GetValues<T>(ReaderParameters parameters, Project project, DeployConnectionContext connection, MetricQueries queries,
            Func<MetricQueries, DeployConnectionContext, IList<SqlDropTable>, ExternalQueryFilters, T> read) {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (queries == null)
                throw new ArgumentNullException(nameof(queries));
            if (read == null)
                throw new ArgumentNullException(nameof(read));

            var dropTables = new SqlDropTableCollection();

            try {
                // A real key is taken from the filter's dimension id only when both a drill-down
                // filter result and a request drill-down filter exist.
                var drillDownFilterKey = queries.DrillDownFilterResult != null && parameters.DrillDownFilter != null
                    ? parameters.DrillDownFilter.DrillDown.Key.DimensionId
                    : string.Empty;
                var shouldApplyDrillDownFilter = queries.ShouldApplyExternalDrillDownFilter(drillDownFilterKey, connection.Deploy);
                var externalFilters = ExternalQueryFilters(project, connection, queries, dropTables);

                if (queries.TranslationTableResults.Any()) {
                    QueryExecution.ExecuteInsert(connection, queries.TranslationTableResults.Values, dropTables, externalFilters);
                }

                if (queries.Results.Any()) {
                    var olapTranslationIds = new Dictionary<TranslationOptions, HashSet<object>>();

                    // This callback is passed to ExecuteInsert. It acts only on the result that is
                    // reference-equal to DrillDownFilterResult. It stores the values read on the
                    // shared externalFilters, so later inserts and the read callback see them.
                    Action<IQueryResult<ISqlQuery>> readDrillDownFilter = null;
                    if (shouldApplyDrillDownFilter) {
                        readDrillDownFilter = result => {
                            if (ReadDrillDownFilterValues(connection, result, queries.DrillDownFilterResult, drillDownFilterKey, out var filterValues, Log)) {
                                externalFilters.DrillDownFilterValues = new DrillDownFilterValues(drillDownFilterKey, filterValues, true);
                            }
                        };
                    }

                    QueryExecution.ExecuteInsert(connection, queries.Results, dropTables, externalFilters,
                                                 context => ReadExternal(context, connection, queries, project, olapTranslationIds), null, readDrillDownFilter);
                }

                // By the time read runs, every translation and result table of this request has
                // been filled.
                using (Log.StartStopwatch("Read main results")) {
                    return read(queries, connection, dropTables, externalFilters);
                }
            }
            finally {
                QueryExecution.ExecuteBatch(connection, dropTables);
            }
        }

        /// <summary>
        /// Builds the filters shared by this request. When process instance tables exist and step
        /// tables are also present, instance tables are filled first with the process filter off,
        /// and then the step tables are filled. Only the last fill, whichever it is, sets
        /// ProcessFilterValues. The process filter is applied if any instance qualifies.
        /// </summary>
        private ExternalQueryFilters ExternalQueryFilters([NotNull] Project project, [NotNull] DeployConnectionContext connection, [NotNull] MetricQueries queries, SqlDropTableCollection dropTables) {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (queries == null)
                throw new ArgumentNullException(nameof(queries));

            var shouldApplyProcessFilter = queries.ProcessValueTables.Instances
                .Any(item => queries.ShouldApplyExternalProcessFilter(item.Key.ProcessId, item.Value.Properties.Keys, project));

            var externalFilters = new ExternalQueryFilters();
            if (queries.ProcessValueTables.Instances.Any()) {
                var processValues = queries.ProcessValueTables.Instances;
                if (queries.ProcessValueTables.Steps.Any()) {
                    ProcessReader.FillProcessDrillDownsResultTable(project, processValues, connection, dropTables, false);
                    processValues = queries.ProcessValueTables.Steps;
                }

                externalFilters.ProcessFilterValues = ProcessReader.FillProcessDrillDownsResultTable(project, processValues, connection, dropTables, shouldApplyProcessFilter);
            }

            return externalFilters;
        }

        /// <summary>
        /// Returns true and assigns values to out parameter if provided result is the drilldown filter <see cref="MetricResult"/>. Otherwise returns false and assigns null to out parameter.
        /// </summary>
        /// <param name="connection"> Database connection.</param>
        /// <param name="result"> Query request.</param>
        /// <param name="drilldownFilterResult"> Drilldown filter metric result.</param>
        /// <param name="drilldownKey"> Name of drilldown from which values will be selected.</param>
        /// <param name="values"> Selected values.</param>
        /// <param name="log"> LogWriter instance.</param>
        private static bool ReadDrillDownFilterValues([NotNull] DeployConnectionContext connection, [NotNull] IQueryResult<ISqlQuery> result, [CanBeNull] MetricResult drilldownFilterResult, [CanBeNull] string drilldownKey, [CanBeNull] out IReadOnlyCollection<object> values, LogWriter log = null) {
            if (result == null) {
                throw new ArgumentNullException(nameof(result));
            }

            if (result is MetricResult metricResult && ReferenceEquals(drilldownFilterResult, result)) {
                values = ReadDrillDownFilterValues(connection, metricResult, drilldownKey, log);
                return true;
            }

            values = null;
            return false;
        }

        /// <summary>
        /// Selects the drill-down expression from the filter result and collects the first column
        /// of every row. DBNull becomes null, and values are kept in reader order with any
        /// duplicates. drilldownKey must exist in result.DrillDowns.
        /// </summary>
        private static IReadOnlyCollection<object> ReadDrillDownFilterValues([NotNull] DeployConnectionContext connection, [NotNull] MetricResult result, [NotNull] string drilldownKey, LogWriter log = null) {
            if (result == null) {
                throw new ArgumentNullException(nameof(result));
            }

            var values = new List<object>();
            ITypedExpression<SqlColumn> drillDown = result.DrillDowns[drilldownKey];
            var select = result.GetSelect(drillDown.Expression);
            using (var reader = QueryExecution.ExecuteReaderWithDefaultLogging(connection, select)) {
                while (reader.Read()) {
                    object value = !reader.IsDBNull(0) ? reader[0] : null;
                    values.Add(value);
                }
            }

            return values;
        }

        /// <summary>
        /// Chooses how an external query's rows are read. A MetricResult of OLAP kind and an
        /// OlapMetricMultiResult go through the MDX reader. Everything else uses the generic
        /// external read.
        /// </summary>
        private IEnumerable<object[]> ReadExternal(
            [NotNull] QueryExecution.ExternalQueryContext context, [NotNull] DeployConnectionContext connection,
            [NotNull] MetricQueries queries, [NotNull] Project project,
            [NotNull] IDictionary<TranslationOptions, HashSet<object>> olapTranslationIds) {
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            if (queries == null) {
                throw new ArgumentNullException(nameof(queries));
            }

            if (project == null) {
                throw new ArgumentNullException(nameof(project));
            }

            if (context.QueryResult is MetricResult metricResult) {
                switch (metricResult.Key.Kind) {
                    case MetricKind.Olap:
                        return ReadOlapResults(context, connection, queries, project, olapTranslationIds);

                    default:
                        return QueryExecution.ReadExternalResults(context, true);
                }
            }

            if (context.QueryResult is OlapMetricMultiResult) {
                return ReadOlapResults(context, connection, queries, project, olapTranslationIds);
            }

            return QueryExecution.ReadExternalResults(context, true);
        }

        /// <summary>
        /// Reads all OLAP rows first, then inserts the caption rows gathered during that read into
        /// their translation tables. translationValues is a lazy filter over dictionaries that the
        /// appender fills, so it has to be enumerated after ReadResultsIterator has finished, and
        /// that function returns a full list.
        /// </summary>
        [NotNull, ItemNotNull]
        private IEnumerable<object[]> ReadOlapResults(
            [NotNull] QueryExecution.ExternalQueryContext context, [NotNull] DeployConnectionContext connection,
            [NotNull] MetricQueries queries, [NotNull] Project project, [NotNull] IDictionary<TranslationOptions, HashSet<object>> olapTranslationIds) {
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            if (queries == null) {
                throw new ArgumentNullException(nameof(queries));
            }

            if (project == null) {
                throw new ArgumentNullException(nameof(project));
            }

            // A reader with no fields yields no rows, and no translation rows are written.
            if (context.DataReader.FieldCount == 0) {
                return Enumerable.Empty<object[]>();
            }

            IReadOnlyList<OlapMetric> metrics = ((OlapExternalQuerySource)context.Source).Metrics;

            ReadOnlyCollection<ColumnDrillDown> drillDowns = context.ExternalQuery.DrillDowns.Keys;
            // Translation properties are resolved from the first metric only. Its OLAP document
            // and dimensions are assumed for every metric in the source.
            Tuple<Action<IDataReader>, Dictionary<TranslationOptions, Dictionary<object, object>>> tuple = MdxPropertiesValues(metrics.First(), context.DataReader, project, queries, drillDowns, olapTranslationIds);
            var mdxPropertiesAppender = tuple.Item1;
            IEnumerable<KeyValuePair<TranslationOptions, Dictionary<object, object>>> translationValues =
                tuple.Item2.Where(item => item.Value.Any());

            var results = ReadResultsIterator(context, metrics, project, mdxPropertiesAppender);

            // Fill translations.
            foreach (KeyValuePair<TranslationOptions, Dictionary<object, object>> item in translationValues) {
                var translation = queries.TranslationTableResults[item.Key];
                // Each inserted row is a pair: the member id, then its caption. It is written into
                // the translation table's columns in their declared order.
                var translationInsert = new SqlFastInsert(translation.Table.Name, true);
                translation.Columns.ForEach(column => translationInsert.AddColumn(column.Name, column.Type, column.Length));
                item.Value.ForEach(row => translationInsert.AddRow(new[] {row.Key, row.Value}));

                QueryExecution.ExecuteNonQuery(connection, translationInsert);
            }

            return results;
        }

        /// <summary>
        /// Resolves, once, the reader column ordinals for each distinct translation: the
        /// dimension's UNIQUE_NAME column and its caption column. It returns a per-row action that
        /// records id-to-caption pairs, together with the dictionaries that action fills.
        /// GetOrdinal throws if the reader lacks either column.
        /// </summary>
        private static Tuple<Action<IDataReader>, Dictionary<TranslationOptions, Dictionary<object, object>>> MdxPropertiesValues(
            [NotNull] Metric metric, [NotNull] IDataReader reader, [NotNull] Project project, [NotNull] MetricQueries queries,
            [NotNull] IEnumerable<ColumnDrillDown> drillDowns, [NotNull] IDictionary<TranslationOptions, HashSet<object>> olapTranslationIds) {
            if (metric == null)
                throw new ArgumentNullException(nameof(metric));
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (drillDowns == null)
                throw new ArgumentNullException(nameof(drillDowns));

            var document = project.OlapDocuments[metric.ParentId];
            var dimensions = document.DimensionFields();

            // With no MdxTextProperty the caption column is the dimension's CAPTION property.
            // Otherwise it is the hierarchy name followed by the matching level property's name,
            // with "/" replaced by "_".
            string CreateCaptionMdxExpression(DimensionItem item) => string.IsNullOrEmpty(item.MdxTextProperty)
                                                                         ? DimensionProperty(item, "CAPTION")
                                                                         : $"[{dimensions.GetFieldByFullName(item.DBName).Hierarchy}].{dimensions.GetFieldByFullName(item.DBName).LevelProperties.First(p => p.UniqueName == item.MdxTextProperty).Name.Replace("/","_")}";
            // Drill-downs are grouped by their TranslationOptions. The first drill-down of each
            // group supplies the dimension, so each translation table is filled once.
            var translations = (from item in drillDowns.Where(item => item.HasTranslation())
                                group item by item.Translation into unique
                let drilldown = unique.First()
                let dimension = metric.Dimensions[drilldown.Key.DimensionId]
                let translation = queries.TranslationTableResults[drilldown.Translation]
                let idName = DimensionProperty(dimension, "UNIQUE_NAME")
                let propertyName = CreateCaptionMdxExpression(dimension)
                let idIndex = reader.GetOrdinal(idName)
                let valueIndex = reader.GetOrdinal(propertyName)
                select new {
                    Options = drilldown.Translation, IdIndex = idIndex, ValueIndex = valueIndex,
                }).ToList();

            var values = translations.ToDictionary(item => item.Options, item => new Dictionary<object, object>());

            void ReadMdxProperties(IDataReader internalReader) {
                foreach (var translation in translations) {
                    var translationValues = values[translation.Options];

                    object id = internalReader.GetValue(translation.IdIndex);
                    // olapTranslationIds outlives this call and is shared across the external
                    // reads of one request. An id already recorded in an earlier read is not added
                    // again, so the same id is never inserted twice into one table. The first
                    // caption seen for an id is the one kept.
                    var uniqueIds = olapTranslationIds.GetOrAdd(translation.Options, () => new HashSet<object>());
                    if (uniqueIds.Add(id)) {
                        var property = internalReader.GetValue(translation.ValueIndex);
                        translationValues[id] = property;
                    }
                }
            }

            return Tuple.Create((Action<IDataReader>)ReadMdxProperties, values);
        }

        /// <summary>
        /// Despite its name, this function reads eagerly into a list. Each row array holds the
        /// drill-downs in request order followed by the measures in metric order. For example, 2
        /// drill-downs and 3 metrics give [dd0, dd1, m0, m1, m2]. After each row is stored, the
        /// appender runs while the reader is still on that row.
        /// </summary>
        [NotNull, ItemNotNull]
        private IEnumerable<object[]> ReadResultsIterator(
            [NotNull] QueryExecution.ExternalQueryContext context, [NotNull] IReadOnlyCollection<OlapMetric> metrics,
            [NotNull] Project project, [NotNull] Action<IDataReader> mdxPropertiesAppender) {
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            if (metrics == null) {
                throw new ArgumentNullException(nameof(metrics));
            }

            if (project == null) {
                throw new ArgumentNullException(nameof(project));
            }

            if (mdxPropertiesAppender == null) {
                throw new ArgumentNullException(nameof(mdxPropertiesAppender));
            }

            var results = new List<object[]>();
            IDataReader reader = context.DataReader;
            ExternalQuerySource source = context.Source;
            ReadOnlyCollection<ColumnDrillDown> drillDowns = context.ExternalQuery.DrillDowns.Keys;
            // A single field while drill-downs are expected is treated as an empty result.
            if (reader.FieldCount == 0 || reader.FieldCount == 1 && drillDowns.Any()) {
                return results;
            }

            OlapMetric metric = metrics.First();
            OlapDocument document = project.OlapDocuments[metric.ParentId];
            DataSourceOlapFieldList olapFields = document.DimensionFields();
            // Only non-timed drill-downs get a column ordinal, taken from the field's UNIQUE_NAME
            // column. Timed ones are parsed from the reader instead.
            var drillDownIndexes = (from drilldown in drillDowns
                                    where !drilldown.Key.IsTimed
                                    let dimension = document.Dimensions[drilldown.Name]
                                    select new {drilldown, dimension})
                                   .Select(item => new {item, field = olapFields.GetFieldByFullName(item.dimension.DBName)})
                                   .Select(item => new {item, fieldName = FieldProperty(item.field, "UNIQUE_NAME")})
                                   .Select(item => new {
                                       item.item,
                                       index = reader.GetOrdinal(item.fieldName),
                                   }).ToDictionary(item => item.item.item.drilldown.Key, item => item.index);

            // Memoized, so one parser is created per time interval and reused on every row. Each
            // parser reads the current row of the reader.
            var dateParsers = Lambda.Memoize((ETimeInterval interval) => document.CreateParser(reader, interval));

            DateTimeDuration timeShift = source.Key.TimeShift();

            var resultLength = metrics.Count + drillDowns.Count;
            var measureIndexes = metrics.Select(item => new {item, measure = item.MeasureField(document)})
                .Select(item => reader.GetOrdinal(item.measure.FullName)).ToList();

            while (context.DataReader.Read()) {
                var index = 0;
                var result = new object[resultLength];

                foreach (var drillDown in drillDowns) {
                    if (drillDown.Key.IsTimed) {
                        var parser = dateParsers(drillDown.Key.Frequency);
                        var date = parser();

                        // The parsed date is shifted by the source's time shift before it is
                        // stored.
                        result[index] = date + timeShift;
                    }
                    else {
                        var drillDownIndex = drillDownIndexes[drillDown.Key];
                        result[index] = reader.GetValue(drillDownIndex);
                    }

                    index++;
                }

                foreach (var measureIndex in measureIndexes) {
                    result[index++] = reader.GetValue(measureIndex);
                }

                results.Add(result);
                mdxPropertiesAppender.Invoke(reader);
            }

            return results;
        }

        #region Shapes

        /// <summary>
        /// Runs through the shared GetValues path with parameter logging off. The external filters
        /// argument is ignored for shapes.
        /// </summary>
        public GeometryLayer GetGeoShapeValues(ReaderParameters parameters, [CanBeNull] Project project = null) {
            return GetValues(parameters, project, (q, c, t, f) => ReadGeoShapeLayers(parameters, q, c, t),
                             skipLoggingParameters: true);
        }

        /// <summary>
        /// Database errors (DbException or IxbeDorDBException) are logged and give back an empty
        /// layer that carries only the layer id. Other exceptions reach GetValues, which logs them
        /// and returns null.
        /// </summary>
        private GeometryLayer ReadGeoShapeLayers(ReaderParameters parameters, MetricQueries queries, DeployConnectionContext connection, ICollection<SqlDropTable> temporaryTables) {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            if (queries == null)
                throw new ArgumentNullException(nameof(queries));

            var generalDataQuery = queries.GeoShapeQuery;
            try {
                using (Log.StartStopwatch($"ReadGeoShapeLayers(\"{generalDataQuery.LayerId}\")")) {
                    return ReadGeoShapeLayer(generalDataQuery, connection, temporaryTables);
                }
            }
            catch (Exception ex) when (ex is DbException || ex is IxbeDorDBException) {
                Log.PrintComponentException(ex, parameters.ComponentName, true);
                return new GeometryLayer {
                    Id = generalDataQuery.LayerId,
                };
            }
        }

        /// <summary>
        /// Fills the query's temporary tables with empty external filters, then reads one
        /// GeometryShape per row. Every column is optional. Timing is split between running the
        /// query and reading the rows, and both are logged with the shape count.
        /// </summary>
        [NotNull]
        private GeometryLayer ReadGeoShapeLayer([NotNull] GeoShapeQuery query, [NotNull] DeployConnectionContext connection, ICollection<SqlDropTable> temporaryTables) {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var externalFilters = new ExternalQueryFilters();
            QueryExecution.ExecuteInsert(connection, query.Queries, temporaryTables, externalFilters);

            var shapes = new List<GeometryShape>(500);

            // Maps each selected column expression to its ordinal in the select, so values can be
            // looked up in the array that GetValues fills.
            var indexes = query.Select.Columns.Select(Pair.Create).ToDictionary();
            // Returns -1 for a null expression or one that is not selected. ConvertValue and
            // ConvertNullableValue then return their default.
            int Index(ISqlExpression expr) => expr != null ? indexes.GetValueOrDefault(expr, -1) : -1;

            var idIndex = Index(query.Columns.Id);
            var codeIndex = Index(query.Columns.Code);
            var nameIndex = Index(query.Columns.Name);
            var centerXIndex = Index(query.Columns.CenterX);
            var centerYIndex = Index(query.Columns.CenterY);
            var x1Index = Index(query.Columns.X1);
            var y1Index = Index(query.Columns.Y1);
            var x2Index = Index(query.Columns.X2);
            var y2Index = Index(query.Columns.Y2);
            var scaleIndex = Index(query.Columns.Scale);
            var geometryIndex = Index(query.Columns.Geometry);
            var geometry1Index = Index(query.Columns.Geometry1);
            var geometry2Index = Index(query.Columns.Geometry2);
            var geometry3Index = Index(query.Columns.Geometry3);
            var keyIndex = Index(query.Columns.Key);
            var valueIndex = Index(query.Columns.Value);

            var readQuery = Stopwatch.StartNew();
            var readData = new Stopwatch();
            using (var reader = QueryExecution.ExecuteReaderWithDefaultLogging(connection, query.Select)) {
                readQuery.Stop();
                readData.Start();
                while (reader.Read()) {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    var shape = new GeometryShape {
                        Id = ConvertValue(values, idIndex, item => Convert.ToInt32(item, CultureInfo.InvariantCulture)),
                        Code = ConvertValue(values, codeIndex, item => Convert.ToString(item, CultureInfo.InvariantCulture)),
                        Name = ConvertValue(values, nameIndex, item => Convert.ToString(item, CultureInfo.InvariantCulture)),
                    };

                    shape.Center = new GeometryPoint {
                        X = ConvertValue(values, centerXIndex, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                        Y = ConvertValue(values, centerYIndex, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                    };

                    shape.Bounds = new GeometryRect {
                        X1 = ConvertValue(values, x1Index, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                        Y1 = ConvertValue(values, y1Index, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                        X2 = ConvertValue(values, x2Index, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                        Y2 = ConvertValue(values, y2Index, item => Convert.ToDouble(item, CultureInfo.InvariantCulture)),
                    };

                    shape.MinScale = ConvertNullableValue(values, scaleIndex, item => Convert.ToInt32(item, CultureInfo.InvariantCulture));
                    // Missing or DBNull geometry becomes the shared empty array, not null.
                    shape.Geometry = ConvertValue(values, geometryIndex, item => (byte[])item, EmptyBytes);
                    shape.Geometry1 = ConvertValue(values, geometry1Index, item => (byte[])item, EmptyBytes);
                    shape.Geometry2 = ConvertValue(values, geometry2Index, item => (byte[])item, EmptyBytes);
                    shape.Geometry3 = ConvertValue(values, geometry3Index, item => (byte[])item, EmptyBytes);

                    shape.Key = ConvertValue(values, keyIndex, item => Convert.ToString(item, CultureInfo.InvariantCulture));
                    shape.Value = ConvertNullableValue(values, valueIndex, item => Convert.ToDouble(item, CultureInfo.InvariantCulture));

                    shapes.Add(shape);
                }

                readData.Stop();
            }

            Log.Print("/* Shapes: {0}, Executing time: {1}, Read time: {2} */", shapes.Count, readQuery.Elapsed, readData.Elapsed);
            return new GeometryLayer {
                Id = query.LayerId,
                GeometryShapes = shapes.ToArray(),
            };
        }

        /// <summary>
        /// Empty default for absent geometry columns, shared by every shape.
        /// </summary>
        private static readonly byte[] EmptyBytes = Array.Empty<byte>();

        /// <summary>
        /// Returns defaultValue when the column is absent (index &lt; 0) or DBNull. Otherwise the
        /// raw value goes to read, so a plain null value is passed through to read.
        /// </summary>
        private static T ConvertValue<T>(IReadOnlyList<object> values, int index, Func<object, T> read, T defaultValue = default) {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (read == null) throw new ArgumentNullException(nameof(read));

            if (index < 0 || Convert.IsDBNull(values[index])) {
                return defaultValue;
            }

            return read(values[index]);
        }

        /// <summary>
        /// Same as ConvertValue, but for value types. An absent column or DBNull gives null instead
        /// of 0, which is how MinScale and Value can be unset.
        /// </summary>
        private static T? ConvertNullableValue<T>(IReadOnlyList<object> values, int index, Func<object, T> read, T? defaultValue = default) where T : struct {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (read == null) throw new ArgumentNullException(nameof(read));

            if (index < 0 || Convert.IsDBNull(values[index])) {
                return defaultValue;
            }

            return read(values[index]);
        }

        #endregion

        /// <summary>
        /// If transposing is allowed and the transposer returns a request, each sub-request is read
        /// with result processing skipped. Each sub-request yields its result and row total, and
        /// the transposed request combines them into totalRows. Otherwise one read is made. A null
        /// from GetValues becomes the default result, and totals then stays 0 because ReadResults
        /// never ran.
        /// </summary>
        protected override ResultTable GetValuesCore(ReaderParameters parameters, Project project, out int totalRows) {
            int totals = 0;
            var transposedRequest = !parameters.IsTransposingDisabled ? ReadersRequestTransposer.GetTransparedRequest(parameters, project, Log) : null;
            if (transposedRequest != null) {
                Log.Print("/*** Executing the transposed reader parameters case. ***/");
                return transposedRequest.GetValues(item => {
                    int tmpTotals = 0;
                    // The arguments are evaluated left to right, so GetValues (and with it
                    // ReadResults) sets tmpTotals before tmpTotals is copied into the tuple.
                    return Tuple.Create(GetValues(item, project, (q, c, d, f) => ReadResults(project, item, c, q, d, true, f, out tmpTotals), skipLoggingParameters: false), tmpTotals);
                }, out totalRows);
            }

            var result = GetValues(parameters, project, (q, c, d, f) => ReadResults(project, parameters, c, q, d, false, f, out totals), skipLoggingParameters: true) ?? ResultProcessing.GetDefaultResult(parameters);
            totalRows = totals;

            return result;
        }

        /// <summary>
        /// Example: DBName "[Product].[Category]" with name "UNIQUE_NAME" gives
        /// "[Product].[Category].[UNIQUE_NAME]".
        /// </summary>
        private static string DimensionProperty(DimensionItem item, string name) {
            return $"{item.DBName}.[{name}]";
        }

        /// <summary>
        /// Same pattern as DimensionProperty, but built on the field's FullName.
        /// </summary>
        private static string FieldProperty(DataSourceOlapField field, string name) {
            return $"{field.FullName}.[{name}]";
        }

        /// <summary>
        /// Drilldown or Aggregation query Result.
        /// </summary>
        private sealed class QueryColumn {
            /// <summary>
            /// DrillDownKey is set only when the column is a ColumnDrillDown. It stays null for
            /// aggregations, and ReadSubResult relies on this to reject misplaced aggregation
            /// columns.
            /// </summary>
            private QueryColumn(ReaderColumn column, ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> translation = null, IDictionary<AggregationKind, ITypedExpression<ISqlExpression>> subAggregations = null) {
                if (column == null)
                    throw new ArgumentNullException(nameof(column));

                Column = column;
                Value = value;
                Translation = translation;
                var drillDown = column as ColumnDrillDown;
                DrillDownKey = drillDown?.Key;
                SubAggregations = subAggregations;
            }

            public ReaderColumn Column { get; }

            public ITypedExpression<ISqlExpression> Value { get; }

            public ITypedExpression<ISqlExpression> Translation { get; }

            public IDictionary<AggregationKind, ITypedExpression<ISqlExpression>> SubAggregations { get; }

            public DrillDownKey? DrillDownKey { get; }

            /// <summary>
            /// The drill-down must exist in columns.DrillDowns, because ReadSubResult filters with
            /// ContainsKey before calling this. The translation is optional.
            /// </summary>
            public static QueryColumn CreateDrillDown([NotNull] ColumnDrillDown drillDown, [NotNull] QueryColumns columns) {
                if (drillDown == null)
                    throw new ArgumentNullException(nameof(drillDown));
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));

                var value = columns.DrillDowns[drillDown];
                var translation = columns.Translations.GetValueOrDefault(drillDown);
                return new QueryColumn(drillDown, value, translation);
            }

            /// <summary>
            /// Value, translation and sub-aggregations are all looked up with GetValueOrDefault, so
            /// each can be null when the executed query lacks that column.
            /// </summary>
            public static QueryColumn CreateAggregation([NotNull] ColumnAggregation aggregation, [NotNull] QueryColumns columns) {
                if (aggregation == null)
                    throw new ArgumentNullException(nameof(aggregation));
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));

                var value = columns.Results.GetValueOrDefault(aggregation);
                var translation = columns.Translations.GetValueOrDefault(aggregation);
                var subAggregations = columns.SubAggregations.GetValueOrDefault(aggregation);
                return new QueryColumn(aggregation, value, translation, subAggregations);
            }
        }

        /// <summary>
        /// Pairs each sub-aggregation kind with the value that getColumnValue reads for its
        /// expression. The query is deferred, and values are fetched only when the result is
        /// enumerated. Returns null when the column has no sub-aggregations.
        /// </summary>
        private static IEnumerable<KeyValuePair<AggregationKind, object>> GetSubAggregations(QueryColumn queryColumn, Func<ITypedExpression<ISqlExpression>, object> getColumnValue) {
            if (queryColumn == null) throw new ArgumentNullException(nameof(queryColumn));
            if (getColumnValue == null) throw new ArgumentNullException(nameof(getColumnValue));

            if (queryColumn.SubAggregations == null) {
                return null;
            }

            return from item in queryColumn.SubAggregations
                   let value = getColumnValue(item.Value)
                   select Pair.Create(item.Key, value);
        }
    }
}
