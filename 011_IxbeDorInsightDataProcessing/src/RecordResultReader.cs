/*
 * Reads the rows for one record document by building aggregate queries with RecordQueryBuilder,
 * running them and passing the assembled table to ResultProcessing. GetValuesCore opens an
 * ExecutionContext and runs GetValues under a retry. GetValues calls PrepareResult first, which
 * fills the on-demand and external temporary tables and gathers process filter values, then
 * CalculateRFunctions, then GetSubResult for each query. The ExecutionContext is shared by every
 * step: it caches one DeployConnectionContext per ConnectionInformation and collects a drop
 * statement for each temporary table, which it executes before closing the connections on
 * disposal. The row count travels as a nullable int passed by ref, and the first step that finds a
 * value keeps it, except that a custom row-count query overrides it.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class RecordResultReader : ObjectResultReader
    {
        public RecordResultReader([NotNull] IServiceProvider services, [CanBeNull] LogWriter log)
            : base(services, log)
        {
            // Resolved through a null-conditional call, so a reader without services or without a
            // registered provider still works; CalculateRFunctions throws only when a record
            // actually needs R functions.
            RProvider = Services?.GetService<RProvider>();
        }

        private RProvider RProvider { [CanBeNull] get; }

        /// <summary>
        /// Has side effects beyond building SQL: PrepareResult runs the inserts into temporary
        /// tables on the caller's executionContext, and those tables stay in place until that
        /// context is disposed.
        /// </summary>
        [NotNull, ItemNotNull]
        internal SqlSelect PrepareRData([NotNull] Project project, [NotNull] ReaderParameters parameters,
            [NotNull] RecordDocument record, [NotNull] ExecutionContext executionContext)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (executionContext == null)
            {
                throw new ArgumentNullException(nameof(executionContext));
            }

            var builder = new RecordQueryBuilder(project, parameters, record, RProvider);

            // Single throws unless Queries plus the optional TotalQuery hold exactly one query;
            // the TotalAmountQuery is not part of AllQueries and does not count.
            return PrepareResult(parameters, builder, executionContext).AllQueries.Select(q => q.Select).Single();
        }

        protected override ResultTable GetValuesCore(ReaderParameters parameters, Project project, out int totalRows)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // ObjectId must be set because GetValues uses ObjectId.Value as the key into
            // project.Records.
            if (parameters.ObjectId == null)
            {
                throw new ArgumentNullException(nameof(parameters.ObjectId));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // Disposal runs in reverse order: the retry context first, then the execution context
            // (which drops temporary tables and closes connections), then the log scope. Because
            // the execution context is created outside the retried lambda, a retried attempt
            // reuses the same cached connections and keeps adding to the same drop list.
            using (Log.Begin($"{nameof(RecordResultReader)}::{nameof(GetValuesCore)}"))
            using (var executionContext = new ExecutionContext(parameters.ConnectionInformation, project.FilePathSettings, Log))
            using (var retryContext = RetryContext.Create(parameters.ConnectionInformation, Log))
            {
                (ResultTable result, int total) = QueryExecution.Retry(retryContext, () => GetValues(parameters, project, executionContext));
                totalRows = total;
                return result;
            }
        }

        private (ResultTable, int) GetValues(ReaderParameters parameters, Project project, ExecutionContext executionContext)
        {
            var record = project.Records[parameters.ObjectId.Value];
            var builder = new RecordQueryBuilder(project, parameters, record, RProvider);

            // PrepareResult has already filled the temporary tables by this point and may already
            // carry a row count found during a fast insert.
            var context = PrepareResult(parameters, builder, executionContext);
            var amount = context.TotalAmount;

            var deployConnection = executionContext.GetConnection(parameters.ConnectionInformation);
            // Runs after PrepareResult because it works on each context's OnDemandResult.Table,
            // which PrepareResult has just filled, and before the sub-results are read from those
            // tables.
            CalculateRFunctions(context.AllQueries, project, record, deployConnection);
            // Each query yields a pair of its level's drill-down keys and its rows; amount is
            // passed by ref, so the first query that can determine the total sets it and later
            // ones leave it alone.
            var partialRows = context.Queries
                .Select(item => GetSubResult(item, parameters, builder, executionContext, ref amount, context.ProcessFilterValues))
                .ToDictionary();

            IList<ResultCell> values = null;

            // Only the first row of the totals query is used; an empty result leaves values null.
            if (context.TotalQuery != null)
            {
                var result = GetSubResult(context.TotalQuery, parameters, builder, executionContext, ref amount, context.ProcessFilterValues).Value;
                values = result.Count > 0 ? result[0].Values : null;
            }

            // A custom row-count query replaces any amount found earlier. BuildRowsCount() serves
            // as the rebuild step when a separate logging copy of the filtered query is needed.
            if (context.TotalAmountQuery != null)
            {
                var query = ApplyProcessFilters(parameters, builder, context.TotalAmountQuery, item => builder.BuildRowsCount(), context.ProcessFilterValues);
                var scalar = QueryExecution.ExecuteScalar(executionContext.GetConnection(context.TotalAmountQuery.Context.ResultConnection), query);
                amount = Convert.ToInt32(scalar);
            }

            // The out parameter reports -1 when no step could determine the total, while the
            // ResultTable below receives the nullable amount itself.
            var total = amount ?? -1;

            var resultProcessingParameters = new ResultProcessingParameters(parameters.AsQueryParameters(project), project, Log);

            // The table has no top-level rows: all data sits in PartialRows keyed by drill-down
            // level, plus the totals values and the amount.
            var resultTable = ResultProcessing.Process
            (
                new ResultTable(null as IEnumerable<ResultRow>, values, null, null, amount)
                {
                    PartialRows = { partialRows }
                },
                resultProcessingParameters
            );

            return (resultTable, total);
        }

        /// <summary>
        /// Owns the connections and the temporary-table drops of one request; callers get
        /// connections only through GetConnection, so each ConnectionInformation maps to a single
        /// context.
        /// </summary>
        internal sealed class ExecutionContext : IDisposable
        {
            // ReSharper disable once NotNullOrRequiredMemberIsNotInitialized
            public ExecutionContext(ConnectionInformation deployConnection, IFilePathSettings filePathSettings, LogWriter log = null)
            {
                DeployConnection = deployConnection;
                FilePathSettings = filePathSettings;
                Log = log;
            }

            /// <summary>
            /// Reuse depends on the equality ConnectionInformation defines as a dictionary key.
            /// </summary>
            private IDictionary<ConnectionInformation, DeployConnectionContext> Connections { get; } = new Dictionary<ConnectionInformation, DeployConnectionContext>();

            public SqlDropTableCollection DropTables { get; } = new SqlDropTableCollection();

            /// <summary>
            /// Stays null until GetConnection has been called with the deploy ConnectionInformation
            /// itself.
            /// </summary>
            public DeployConnectionContext DeployContext => Connections.GetValueOrDefault(DeployConnection);

            [NotNull]
            private ConnectionInformation DeployConnection { get; }

            [NotNull]
            public IFilePathSettings FilePathSettings { get; }

            [CanBeNull]
            private LogWriter Log { get; }

            [NotNull]
            public DeployConnectionContext GetConnection([NotNull] ConnectionInformation information)
            {
                // Creates the context lazily on first request; every context is built with the
                // deploy connection as its base in addition to the requested one.
                return Connections.GetOrAdd
                (
                    information,
                    () => new DeployConnectionContext(DeployConnection, information, FilePathSettings, Log)
                );
            }

            /// <summary>
            /// Drops run on the deploy context before any connection is closed, since after the
            /// loop there would be no open connection to run them on. Every cached DbConnection is
            /// disposed, including ones only used for reading.
            /// </summary>
            public void Dispose()
            {
                if (DropTables.Any())
                {
                    QueryExecution.ExecuteBatch(DeployContext, DropTables);
                }
                foreach (var context in Connections.Values)
                {
                    context.DbConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Output of PrepareResult: the built queries, the optional totals and row-count queries,
        /// the filter values and any row count found while filling temporary tables.
        /// </summary>
        private sealed class ResultContext
        {
            [NotNull]
            public IReadOnlyCollection<RecordQueryBuilder.AggregateQuery> Queries { [CanBeNull] get; [CanBeNull] set; }

            [CanBeNull]
            public RecordQueryBuilder.AggregateQuery TotalQuery { get; set; }

            [CanBeNull]
            public RecordQueryBuilder.AggregateQuery TotalAmountQuery { get; set; }

            [CanBeNull]
            public IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> ProcessFilterValues { get; set; }

            /// <summary>
            /// Null when no fast insert could count the rows in place.
            /// </summary>
            public int? TotalAmount { get; set; }

            /// <summary>
            /// Includes the totals query but not the row-count query; PrepareRData and
            /// CalculateRFunctions both work on this set.
            /// </summary>
            [NotNull, ItemNotNull]
            public IEnumerable<RecordQueryBuilder.AggregateQuery> AllQueries => TotalQuery != null ? Queries.Append(TotalQuery) : Queries;
        }

        [NotNull]
        private ResultContext PrepareResult([NotNull] ReaderParameters parameters, [NotNull] RecordQueryBuilder builder, [NotNull] ExecutionContext executionContext)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (executionContext == null)
            {
                throw new ArgumentNullException(nameof(executionContext));
            }

            // One instance is shared by all three builder calls below.
            var externalResults = new OnDemandExternalResults();

            var queries = builder.BuildQueries(externalResults);

            var totalQuery = parameters.CalculateTotals ? builder.BuildTotal(externalResults) : null;

            // A separate row-count query exists only in CustomQuery mode and when the parameters
            // report row counting as supported.
            var totalAmountQuery =
                parameters.CalculateRowCountMode == CalculateRowCountMode.CustomQuery && parameters.IsCalculateRowCountSupported() ?
                    builder.BuildRowsCount(externalResults) :
                    null;

            // Collects every query, including totals and row count, so that the temporary tables
            // any of them depend on are prepared.
            var all = new List<RecordQueryBuilder.AggregateQuery>(queries);

            if (totalQuery != null)
            {
                all.Add(totalQuery);
            }

            if (totalAmountQuery != null)
            {
                all.Add(totalAmountQuery);
            }

            // The same set deduplicates by table name: HashSet.Add returns false for a repeated
            // name. For example, if three queries are OnDemandPagging and two share table T1, only
            // two fast inserts run, one for T1 and one for the other table.
            var hash = new HashSet<string>();
            // The type test comes before hash.Add, so only on-demand queries register names;
            // ToList forces the side-effecting filter to run exactly once.
            var onDemandQueries = all.Where(item => (item.Context.Type == RecordQueryBuilder.EQueryType.OnDemandPagging || item.Context.Type == RecordQueryBuilder.EQueryType.OnDemandBase) && hash.Add(item.Context.OnDemandResult.Table.Name)).ToList();

            // Cleared so this second pass counts tables from scratch; otherwise on-demand tables
            // seen above would be skipped here.
            hash.Clear();
            // Every query with an OnDemandResult, whatever its type, contributes the sub-queries
            // of its result, once per table name, flattened into one list.
            var externalQueryResults = all.Where(item => item.Context.OnDemandResult != null && hash.Add(item.Context.OnDemandResult.Table.Name)).SelectMany(item => item.Context.OnDemandResult.Query.Queries, (item, subitem) => subitem).ToList();

            var connection = executionContext.GetConnection(parameters.ConnectionInformation);
            // Filter values are computed before any insert because both ExecuteInsert and
            // FastInsert filter their data with them; the temporary tables they create are
            // registered in the same drop list.
            var processFilterValues = BuildProcessFilterValues(builder, executionContext.DropTables, queries, connection);
            var filters = new ExternalQueryFilters(processFilterValues: processFilterValues);
            QueryExecution.ExecuteInsert(connection, externalQueryResults, executionContext.DropTables, filters);

            // Starts unknown; FastInsert may set it once, and later calls then leave it unchanged.
            int? amount = null;

            foreach (var external in onDemandQueries)
            {
                // Each on-demand table is filled through the connection of its own query's result.
                var context = executionContext.GetConnection(external.Context.ResultConnection);
                FastInsert(external, builder, context, parameters, executionContext.DropTables, ref amount, processFilterValues);
            }

            return new ResultContext
            {
                Queries = queries.ToReadOnlyList(),
                TotalQuery = totalQuery,
                TotalAmountQuery = totalAmountQuery,
                ProcessFilterValues = processFilterValues,
                TotalAmount = amount
            };
        }

        private void CalculateRFunctions(
            [NotNull, ItemNotNull] IEnumerable<RecordQueryBuilder.AggregateQuery> queries,
            [NotNull] Project project, [NotNull] RecordDocument record,
            [NotNull] IConnectionContext connection)
        {
            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Only contexts flagged with R functions are processed; several queries can share one
            // on-demand table, and each of their contexts is handled separately.
            var onDemandQueryContexts =
                queries
                    .Select(item => item.Context)
                    .Where(item => item.HasRFunctions)
                    .ToList();

            // A missing provider is an error only when at least one context needs it.
            if (onDemandQueryContexts.Any() && RProvider == null)
            {
                throw new ArgumentException($"Record '{record.DBName}' contains RFunctions but {nameof(RProvider)} is not configured.");
            }

            foreach (var context in onDemandQueryContexts)
            {
                RProvider.CalculateRFunctions(project, context.OnDemandResult.Table, "__ID", context.RFunctionMappings, connection, Log);
            }
        }

        /// <summary>
        /// Runs one aggregate query and reads its rows into drill-down values and cells. It also
        /// supplies a row count when amount is still null, either from the first column of the
        /// first row or from the size of a short page.
        /// </summary>
        [NotNull]
        private KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> GetSubResult
        (
            [NotNull] RecordQueryBuilder.AggregateQuery query,
            [NotNull] ReaderParameters parameters,
            [NotNull] RecordQueryBuilder builder,
            [NotNull] ExecutionContext executionContext,
            ref int? amount,
            [CanBeNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilterValues = null
        )
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (executionContext == null)
            {
                throw new ArgumentNullException(nameof(executionContext));
            }

            var connection = executionContext.GetConnection(query.Context.ResultConnection);

            // BuildQuery is passed as the rebuild step for a logging copy when the filter values
            // differ for logging.
            var readerQuery = ApplyProcessFilters(parameters, builder, query, item => builder.BuildQuery(item), processFilterValues);

            // Captured once before the retry so that every attempt agrees on whether to count.
            bool calculateTotalAmount = !amount.HasValue;

            // Rows and total are locals of the lambda, so a retried attempt starts from an empty
            // collection instead of appending to a partial one.
            var subResult = QueryExecution.Retry
            (
                connection,
                transaction =>
                {
                    var rows = new ItemCollection<ResultRow>();
                    int? total = null;

                    // Falls back to the plain connection when the retry provides no transaction.
                    using (IDataReader reader = QueryExecution.ExecuteReaderWithDefaultLogging((IConnectionContext)transaction ?? connection, readerQuery))
                    {
                        // Only visible columns become cells, in parameters.Results order, so each
                        // cell's position matches the visible column's index.
                        List<ColumnAggregation> columns = parameters.Results.Where(item => item.Visible).ToList();
                        // Maps a typed expression of this query to the reader value at that
                        // expression's position in query.Select.
                        Func<ITypedExpression<ISqlExpression>, object> accessor = ObjectResultReader.CreateIndexAccessor(reader, query.Select);
                        List<ColumnScopeDrillDown> drillDowns = query.Level.DrillDowns.Cast<ColumnScopeDrillDown>().ToList();
                        while (reader.Read())
                        {
                            // The in-place total is taken from field 0 of the first row only;
                            // total.HasValue blocks later rows.
                            if (calculateTotalAmount && !total.HasValue && query.Context.CalcultateTotalAmountInPlace)
                            {
                                total = reader.GetTypedInt(0);
                            }

                            var row = new ResultRow();

                            foreach (var drillDown in drillDowns)
                            {
                                var dimension = query.GetColumn(drillDown);
                                var value = accessor(dimension.Value);
                                // A translated value is read only when the drill-down has a
                                // translation; otherwise it stays null.
                                var result = drillDown.HasTranslation() ? accessor(dimension.Result) : null;
                                var drillDownValue = new ResultDrillDown(value, result);
                                row.DrillDowns.Add(drillDownValue);
                            }

                            var cells = new ResultCell[columns.Count];
                            for (int index = 0; index < columns.Count; index++)
                            {
                                var column = columns[index];
                                var field = query.GetColumn(column);
                                // A column that this query does not produce still gets an empty
                                // cell, keeping the cell positions aligned across queries.
                                if (field == null)
                                {
                                    cells[index] = new ResultCell(null, null);
                                    continue;
                                }

                                var value = accessor(field.Value);
                                if (value != null && column.HasAggregation() && column.RollUpMethod.RollUpType == EStatementType.NumberFunctionForEvent && !query.Level.ToRecords)
                                {
                                    // In case of BigQuery Sum over integers will be converted to BIGINT by default.
                                    value = Convert.ToInt32(value);
                                }

                                var result = column.HasTranslation() ? accessor(field.Result) : null;
                                cells[index] = new ResultCell(value, result);
                            }

                            row.Values.AddRange(cells);

                            rows.Add(row);

                            // actual counts rows from the start of the whole result, not of the
                            // page. With StartIndex 100 and MaxNumberOfRows 150, the 50th row read
                            // here throws, but only for non-flat Dashboard requests.
                            int actual = parameters.Paging.StartIndex + rows.Count;
                            if (!parameters.FlatResult && parameters.Source == EDataRequestSource.Dashboard && parameters.MaxNumberOfRows <= actual)
                            {
                                throw new TooManyRowsException(parameters.Paging.Size);
                            }
                        }
                    }

                    // With paging, a page shorter than its size must be the last one. For example,
                    // StartIndex 40, Size 20 and 7 rows give a total of 47; a full page leaves the
                    // total unknown.
                    if (calculateTotalAmount && !total.HasValue && query.Level.Pagging)
                    {
                        if (!parameters.Paging.IsEmpty)
                        {
                            if (rows.Count < parameters.Paging.Size)
                            {
                                total = parameters.Paging.StartIndex + rows.Count;
                            }
                        }
                    }

                    var levelDrillDowns = query.Level.DrillDowns.Select(item => item.Key).ToItemCollection();
                    return (new KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(levelDrillDowns, rows), total);
                },
                false
            );

            var (pair, totalAmount) = subResult;

            // Overwritten even with null, but only when amount was null beforehand, so a value
            // found earlier is never lost.
            if (calculateTotalAmount)
            {
                amount = totalAmount;
            }

            return pair;
        }

        /// <summary>
        /// Custom queries insert each sub-query into its own table with its own query text. Other
        /// on-demand queries insert the single select of their result, after the process filters
        /// have been applied to it in place.
        /// </summary>
        private void FastInsert
        (
            [NotNull] RecordQueryBuilder.AggregateQuery external,
            [NotNull] RecordQueryBuilder builder, [NotNull] DeployConnectionContext connection,
            [NotNull] ReaderParameters parameters,
            [NotNull] SqlDropTableCollection drops,
            ref int? amount,
            [CanBeNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilterValues = null
        )
        {
            if (external == null)
            {
                throw new ArgumentNullException(nameof(external));
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (drops == null)
            {
                throw new ArgumentNullException(nameof(drops));
            }

            var context = external.Context;
            var result = context.OnDemandResult;
            var information = context.OnDemandConnection;

            if (context.Type == RecordQueryBuilder.EQueryType.Custom)
            {
                foreach (var item in result.Query.Queries)
                {
                    // The drop is registered before the table is created, so a table left behind
                    // by a failed insert is still dropped when the context is disposed.
                    drops.Add(item.GetDropTable());
                    FastInsertSingle(connection, parameters, item, item.Query.Query, information, context.Type, ref amount);
                }
            }
            else
            {
                ISqlQuery query = result.Query.Select;

                if (processFilterValues != null)
                {
                    // Mutates result.Query so that the select read below already carries the
                    // filters.
                    ApplyProcessFiltersExternal(processFilterValues, result.Query, information);

                    var filters = new ExternalQueryFilters(processFilterValues: processFilterValues);

                    var forLog = filters.PrepareForLogging();

                    // PrepareForLogging returns a different object when the logged values should
                    // differ; a fresh copy is then rebuilt from the builder and filtered with
                    // those values, and the executed query is wrapped with the copy's select.
                    if (!ReferenceEquals(filters, forLog))
                    {
                        var copy = builder.BuildQuery(external).Context.OnDemandResult;
                        ApplyProcessFiltersExternal(forLog.ProcessFilterValues, copy.Query, information);
                        query = query.WrapQueryForLogging(() => copy.Query.Select);
                    }
                }

                drops.Add(result.GetDropTable());
                FastInsertSingle(connection, parameters, result, query, information, context.Type, ref amount);
            }
        }

        /// <summary>
        /// Creates the target table and its first indexes on the deploy connection, then reads
        /// every row from the external connection into a SqlFastInsert. It runs that insert on the
        /// deploy connection and creates the remaining indexes last.
        /// </summary>
        private void FastInsertSingle
        (
            [NotNull] DeployConnectionContext connection, [NotNull] ReaderParameters parameters,
            [NotNull] IQueryResult<ISqlQuery> externalResult, [NotNull] ISqlQuery insertQuery, [NotNull] ConnectionInformation externalConnection,
            RecordQueryBuilder.EQueryType type,
            ref int? amount
        )
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (externalResult == null)
            {
                throw new ArgumentNullException(nameof(externalResult));
            }

            if (externalConnection == null)
            {
                throw new ArgumentNullException(nameof(externalConnection));
            }

            var createTable = QueryExecution.GetCreateTable(externalResult);

            QueryExecution.ExecuteNonQuery(connection, createTable);
            QueryExecution.ExecuteCreateIndexes(connection, externalResult, true);

            var insert = new SqlFastInsert(externalResult.Table);

            // The reader supplies values only for the non-auto-increment columns, in table column
            // order.
            foreach (var column in externalResult.Columns)
            {
                // Autoincrement column requieres special handling
                if (column is SqlAutoIncrementColumn)
                {
                    continue;
                }

                insert.AddColumn(column);
            }

            // No generated values by default. On BigQuery each auto-increment column is appended
            // after the read columns and filled from its own NumericSequence, starting at 1.
            var sequences = Sequence.AsList(Sequence.EmptyReadOnlyList<NumericSequence>());
            if (connection.Deploy.DatabaseType == EDatabaseType.BigQuery)
            {
                var autoIncrements = externalResult.Columns.OfType<SqlAutoIncrementColumn>().ToList();
                foreach (var autoIncrement in autoIncrements)
                {
                    insert.AddColumn(autoIncrement.Name, autoIncrement.Type);
                }

                sequences = autoIncrements.Select(item => new NumericSequence()).ToList();
            }

            // Number of fields the reader must supply for the table itself. For example, 5 insert
            // columns of which 2 are BigQuery auto-increment columns give 3.
            int columnsCount = insert.Columns.Count - sequences.Count;
            // Counts in place only when no amount is known yet, the query is not Custom, the
            // external database type supports row counting and the mode is Inplace.
            var calculateTotalAmount = !amount.HasValue && type != RecordQueryBuilder.EQueryType.Custom && parameters.IsCalculateRowCountSupported(externalConnection.DatabaseType) && parameters.CalculateRowCountMode == CalculateRowCountMode.Inplace;
            // An OnDemandPagging query that counts in place returns one extra leading field
            // holding the total.
            int shift = calculateTotalAmount && type == RecordQueryBuilder.EQueryType.OnDemandPagging ? 1 : 0;

            // A context bound to the external source, disposed in the finally block whether or not
            // reading succeeds.
            var external = connection.ChangeValue(externalConnection);

            try
            {
                var result = QueryExecution.Retry
                (
                    external,
                    transaction =>
                    {
                        // Cleared at the start of each attempt so a retry does not keep rows added
                        // before a failure.
                        insert.Rows.Clear();

                        int? total = null;

                        var context = (IConnectionContext)transaction ?? external;

                        using (var reader = QueryExecution.ExecuteReader(context, insertQuery).WithDefaultLogging(Log))
                        {
                            int length = reader.FieldCount;

                            // The field count must match exactly: too few or too many fields both
                            // stop the insert before any row is read.
                            if (length != columnsCount + shift)
                            {
                                throw new InvalidOperationException($"Invalid fields in query: required {insert.Columns.Count} column(s), returned {length} field(s).");
                            }

                            // Number of leading fields to skip, equal to the shift. For example,
                            // columnsCount 3 and shift 1 give 4 fields: field 0 holds the total
                            // and fields 1 to 3 are copied.
                            int autoIncrement = length - columnsCount;
                            while (reader.Read())
                            {
                                var lhs = new object[length];
                                reader.GetValues(lhs);

                                if (autoIncrement > 0 || sequences.Any())
                                {
                                    // The total is read from field 0 of the first row only.
                                    if (autoIncrement > 0 && calculateTotalAmount && !total.HasValue)
                                    {
                                        total = reader.GetTypedInt(0);
                                    }

                                    var rhs = new object[insert.Columns.Count];
                                    // Copies the table fields past the leading total; the sequence
                                    // values then fill the slots after them.
                                    Array.Copy(lhs, autoIncrement, rhs, 0, columnsCount);

                                    for (int index = 0; index < sequences.Count; index++)
                                    {
                                        rhs[columnsCount + index] = sequences[index].Next();
                                    }

                                    insert.AddRow(rhs);
                                }
                                else
                                {
                                    // With no leading field and no generated columns, the row is
                                    // stored exactly as read.
                                    insert.AddRow(lhs);
                                }
                            }
                        }

                        return total;
                    },
                    false
                );

                // A null result leaves amount unchanged, so a later query can still supply the
                // count.
                if (calculateTotalAmount && result.HasValue)
                {
                    amount = result;
                }
            }
            finally
            {
                external?.Dispose();
            }

            // Runs on the deploy connection after the external reader and its context are closed,
            // sending every collected row in one statement.
            using (Log.StartStopwatch("Inserting external results"))
            {
                QueryExecution.ExecuteNonQuery(connection, insert);
            }

            // The second index pass follows the data load, whereas the first pass ran before it.
            QueryExecution.ExecuteCreateIndexes(connection, externalResult, false);
        }

        /// <summary>
        /// Applies process filters if needed and returns modified query or same query if no filters should be applied.
        /// <para>If called with filter values map which was not obtained from <see cref="ProcessReader.FillProcessDrillDownsResultTable"/> then it will not filter anything.</para>
        /// </summary>
        [NotNull]
        private ISqlQuery ApplyProcessFilters
        (
            [NotNull] ReaderParameters parameters, [NotNull] RecordQueryBuilder builder,
            [NotNull] RecordQueryBuilder.AggregateQuery query, [NotNull] Func<RecordQueryBuilder.AggregateQuery, RecordQueryBuilder.AggregateQuery> buildQuery,
            [CanBeNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilterValues
        )
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (buildQuery == null)
            {
                throw new ArgumentNullException(nameof(buildQuery));
            }

            ISqlQuery readerQuery = query.Select;

            // Filters apply only when there are values and the builder confirms them for this
            // result connection and internal query; otherwise the query's select is returned
            // unchanged.
            if (processFilterValues != null && builder.ShouldApplyExternalFilters(parameters, query.Context.ResultConnection, query.InternalQuery))
            {
                // Mutates the query's internal select in place, so readerQuery already includes
                // the applied filters.
                ApplyProcessFiltersExternal(processFilterValues, query);

                var filters = new ExternalQueryFilters(processFilterValues: processFilterValues);

                var forLog = filters.PrepareForLogging();

                if (!ReferenceEquals(filters, forLog))
                {
                    // Rebuilt clean query and apply corrected filter
                    readerQuery = query.Select.WrapQueryForLogging(() =>
                    {
                        // A freshly built query is used so the logging values are not added on top
                        // of the filters already applied to the original.
                        var copy = buildQuery(query);
                        ApplyProcessFiltersExternal(forLog.ProcessFilterValues, copy);
                        return copy.Select;
                    });
                }
            }

            return readerQuery;
        }

        [SuppressMessage("Design", "MA0029:Combine LINQ methods")]
        private static void ApplyProcessFiltersExternal([NotNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFiltersValues, [NotNull] RecordQueryBuilder.AggregateQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // A null map means nothing to filter.
            if (processFiltersValues == null)
            {
                return;
            }

            var internalQuery = query.InternalQuery;
            var externalDatabaseType = query.Context.ResultConnection.DatabaseType;

            // Queries backed by an on-demand result are filtered part by part; otherwise the
            // internal query's own select is filtered through its dimensions.
            if (internalQuery.Context.OnDemandResult != null)
            {
                // Produces one entry per pair of filter and part. hasGroupBy is true when any
                // filtered property is aggregated in that part, and only properties with a column
                // in the part are mapped. For example, a filter on A and B against a part that has
                // only A yields {A → column of A}.
                var partFilters =
                    from filterValues in processFiltersValues.Values
                    from part in internalQuery.Context.OnDemandResult.Query.Parts
                    let hasGroupBy = filterValues.Properties.Any(part.HasAggregation)
                    let partDimensions = filterValues.Properties
                        .Select(dimension => new { dimension, column = part.Columns.GetValueOrDefault(dimension, null) })
                        .Where(item => item.column != null)
                        .ToDictionary(item => item.dimension, item => item.column)
                    select new { filterValues, part.Select, partDimensions, hasGroupBy };

                foreach (var filter in partFilters)
                {
                    filter.filterValues.ApplyFilter(filter.Select, filter.partDimensions, externalDatabaseType, null, filter.hasGroupBy);
                }
            }
            else
            {
                foreach (var filterValues in processFiltersValues.Values)
                {
                    // Properties for which the internal query has no dimension are left out of the
                    // mapping.
                    var partDimensions = filterValues.Properties //
                        .Select(item => new { dimension = item, column = internalQuery.Dimension(item) }) //
                        .Where(item => item.column != null) //
                        .ToDictionary(item => item.dimension, item => item.column);
                    filterValues.ApplyFilter(internalQuery.Select, partDimensions, externalDatabaseType);
                }
            }
        }

        /// <summary>
        /// Overload for on-demand record queries: applies every filter value set to every part,
        /// using the part's own column map and the external connection's database type.
        /// </summary>
        private static void ApplyProcessFiltersExternal([NotNull] IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFiltersValues, [NotNull] OnDemandRecordQuery query, [NotNull] ConnectionInformation externalConnection)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (externalConnection == null)
            {
                throw new ArgumentNullException(nameof(externalConnection));
            }

            if (processFiltersValues == null)
            {
                return;
            }

            foreach (var filterValues in processFiltersValues.Values)
            {
                foreach (var part in query.Parts)
                {
                    filterValues.ApplyFilter(part.Select, part.Columns, externalConnection.DatabaseType);
                }
            }
        }

        [CanBeNull]
        private IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> BuildProcessFilterValues([NotNull] RecordQueryBuilder queryBuilder, [NotNull] ICollection<SqlDropTable> dropTables, [NotNull] ICollection<RecordQueryBuilder.AggregateQuery> queries, [NotNull] DeployConnectionContext internalConnection)
        {
            if (queryBuilder == null)
            {
                throw new ArgumentNullException(nameof(queryBuilder));
            }

            if (dropTables == null)
            {
                throw new ArgumentNullException(nameof(dropTables));
            }

            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }

            if (internalConnection == null)
            {
                throw new ArgumentNullException(nameof(internalConnection));
            }

            var processResults = queryBuilder.ProcessResults.Instances;

            // Null when the builder has no process results; every caller treats null as no
            // filtering.
            if (!processResults.Any())
            {
                return null;
            }

            // Fast insert is used when any query is on-demand, or when its result connection
            // cannot be combined with the deploy connection into a single query.
            bool useFastInsert =
                queries
                    .Any(item =>
                        item.Context.Type == RecordQueryBuilder.EQueryType.OnDemandBase ||
                        item.Context.Type == RecordQueryBuilder.EQueryType.OnDemandPagging ||
                        !item.Context.ResultConnection.CanMakeSingleQuery(internalConnection.Deploy)
                    );

            // Copied into a dictionary keyed by process filter key.
            return ProcessReader
                .FillProcessDrillDownsResultTable(queryBuilder.Project, processResults, internalConnection, dropTables, useFastInsert)
                .ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// A counter for BigQuery auto-increment columns, one per column, created fresh for each
        /// call of FastInsertSingle.
        /// </summary>
        private sealed class NumericSequence
        {
            public NumericSequence(int start = 0, int step = 1)
            {
                Current = start;
                Step = step;
            }

            public int Current { get; private set; }

            private int Step { get; }

            public int Next()
            {
                // The counter increments before returning, so with the defaults Next yields 1, 2,
                // 3 and never the start value.
                Current += Step;
                return Current;
            }
        }
    }
}
