/*
 * Builds the SQL for reading a record document on demand, along with the description of the table
 * its rows will be written to. GetQuery uses the record's custom query text when there is one.
 * Otherwise it creates one query source per root source of the record's mapping, applies filters
 * to each source's select, and adds the needed columns and any GROUP BY. A single source becomes
 * the query, optionally wrapped in an outer select. Several sources are joined with UNION ALL
 * under an outer select. BuildResult then turns the query into a result holding the target table,
 * its columns and an optional unique index, while NeedForResult decides which record items become
 * output columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Bound to one project and one record at construction, so each GetQuery call only varies the
    /// reader parameters, time condition, requested dimensions and external filters.
    /// </summary>
    internal sealed class OnDemandRecordQueryBuilder
    {
        private Project Project { get; }
        private RecordDocument Record { get; }
        /// <summary>
        /// Always the record passed as record, even when a modified record is supplied; the R
        /// function checks read from it rather than from Record.
        /// </summary>
        private RecordDocument OriginalRecord { get; }
        private OnDemandExternalResults ExternalResults { get; }
        /// <summary>
        /// True only when a modified record was given and the original record has R functions. It
        /// forces a global temporary table, makes R function columns nullable, adds the __ID column
        /// and index, and makes NeedForResult keep every column.
        /// </summary>
        private bool HasRFunctions { get; }
        /// <summary>
        /// During a data load, time filters are added to each source and the single-source query is
        /// not wrapped in an outer select.
        /// </summary>
        private bool IsDataLoad { get; }
        private OnDemandTables OnDemandTables { get; }

        internal OnDemandRecordQueryBuilder(
            Project project,
            RecordDocument record, 
            RecordDocument modifiedRecord = null, 
            OnDemandExternalResults externalResults = null, 
            bool isDataLoad = false,
            OnDemandTables onDemandTables = null)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (project == null) throw new ArgumentNullException(nameof(project));
            // All query building works on Record: the modified record when one is given, otherwise
            // the original.
            Record = modifiedRecord ?? record;
            OriginalRecord = record;
            ExternalResults = externalResults;
            HasRFunctions = modifiedRecord != null && OriginalRecord.HasRFunctions();
            Project = project;
            IsDataLoad = isDataLoad;
            OnDemandTables = onDemandTables;
        }

        public OnDemandRecordQueryResult GetQuery(
            ReaderParameters parameters, 
            IQueryResult<ISqlQuery> customResult = null, 
            DateTimeInterval timeCondition = null,
            // null means that we need all fields
            IReadOnlyCollection<string> requestedDimensions = null,
            ICollection<BaseStatement> externalFilters = null)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // An explicit time condition overrides the interval in the parameters. The
            // QueryParameters built from it are used both for substitution into custom query text
            // and by every query source.
            timeCondition = timeCondition ?? parameters.TimeInterval;
            var queryParameters = new QueryParameters(Record, Project, timeCondition, parameters.ParameterValues);

            var directQuery = Record.CustomQuery();
            // A non-empty custom query short-circuits mapping-based building, so the root sources
            // are then ignored.
            if (!string.IsNullOrEmpty(directQuery))
            {
                return GetCustomQueryResult(
                    directQuery, 
                    parameters, 
                    customResult,
                    queryParameters);
            }

            // Creates one query source per root source. GetColumns is called without dimensions,
            // so each source maps every record item to an expression, or to a typed NULL, giving
            // all parts the same keys. ToList materializes the list so each select is created once
            // and the later steps mutate that same object.
            var querySources = Record
                .DBMapping
                .RootSources
                .Select(source => new
                    {
                        source,
                        querySource = OnDemandQuerySource.Create(
                            Record, 
                            source, 
                            Project, 
                            parameters, 
                            queryParameters,
                            isDataLoad: IsDataLoad, 
                            onDemandTables: OnDemandTables,
                            externalResults: ExternalResults

                        )
                    })
                .Select(item => new
                {
                    item.querySource,
                    columns = GetColumns(item.querySource)
                })
                .Select(item => new
                {
                    item.querySource,
                    queryPart = new OnDemandRecordQueryPart(
                        Record,
                        item.querySource.RootSource,
                        item.querySource.Select,
                        item.columns)
                })
                .Select(item => new { Source = item.querySource, Part = item.queryPart })
                .ToList();

            // Filters go in before HasAggegation runs, because that check reads the select's
            // Having clause.
            querySources.ForEach(item => ApplySourceFilters(item.Source, parameters, externalFilters));

            // Outer DISTINCT is applied only when the mapping asks for it and the request is a
            // record query. For example, if the mapping has Distinct set but metric readers are
            // used, distinct is false.
            var distinct = Record.DBMapping.Distinct && IsRecordQuery(Record, parameters);
            if (querySources.Count == 1)
            {
                var item = querySources[0];
                var externalResults = item.Source.ExternalResults;

                // The inner select takes the mapping's Distinct flag directly, without the
                // record-query test applied to the outer distinct.
                item.Source.Select.Distinct = Record.DBMapping.Distinct;
                var hasAggegation = HasAggegation(item.Source);
                // Adds the needed columns, plus GROUP BY when aggregating, to the source's select
                // and returns those columns.
                var columns = GetColumnsForRecord(hasAggegation, item.Source, item.Part.Columns);

                // An aggregated, distinct, or direct-expression select is wrapped in an outer
                // select over aliased columns, so the outer columns refer to the inner select's
                // aliases. During a data load no wrap is made and the plain select below is
                // returned instead.
                if (hasAggegation || distinct || HasDirectExpression(item.Source, item.Part.Columns.Keys))
                {
                    if (!IsDataLoad)
                    {
                        var allColumns = columns.Alias(item.Source.Select).ToDictionary();

                        var query = new OnDemandRecordQuery(
                            new SqlSelect(item.Source.Select, allColumns.Values.Expressions()),
                            allColumns,
                            new[] { item.Part },
                            externalResults.Results);

                        return BuildResult(query, parameters); 
                    }
                }

                var selectQuery = new OnDemandRecordQuery(
                    item.Source.Select, 
                    columns, 
                    new[] { item.Part },
                    externalResults.Results);

                return BuildResult(selectQuery, parameters);
            }

            // If any source aggregates, every source is passed true for grouping. Each source
            // still groups only its own non-aggregated dimensions.
            var needAllFilter = querySources.Any(item => HasAggegation(item.Source));
            // UNION ALL keeps duplicate rows; any de-duplication happens in the outer select.
            var itemsUnion = new SqlUnion(querySources.Select(item => item.Source.Select)) { All = true };

            // The return value is discarded; the call is made for its side effect of adding
            // columns and GROUP BY to each source's select.
            foreach (var item in querySources)
                GetColumnsForRecord(needAllFilter, item.Source, item.Part.Columns);

            Record
                .GetOnDemandConnection(parameters);
            // Column keys come from the first part only, which works because GetColumns gives
            // every part the same item keys. The columns are aliased against the union so the
            // outer select names the union's output.
            var allCombinedColumns = GetNeededColumns(querySources[0].Part.Columns).Alias(itemsUnion).ToDictionary();

            var sqlSelect = new SqlSelect(itemsUnion, allCombinedColumns.Values.Expressions()) {Distinct = distinct || Record.DBMapping.Distinct};
            // With distinct, the DISTINCT select is wrapped once more in a plain select, and the
            // columns are re-aliased to that outer layer.
            if (distinct)
            {
                allCombinedColumns = allCombinedColumns.Alias(sqlSelect).ToDictionary();
                sqlSelect = new SqlSelect(sqlSelect);
            }

            var parts = querySources.Select(item => item.Part);
            // The external results of all sources are merged into the one union query.
            var externalUnionResults = querySources.SelectMany(item => item.Source.ExternalResults.Results).ToList();

            var unionQuery = new OnDemandRecordQuery(
                sqlSelect, 
                allCombinedColumns, 
                parts, 
                externalUnionResults);
            return BuildResult(unionQuery, parameters);

            // Keeps only the columns NeedForResult accepts. When two keys map to the same
            // expression, the first keeps it and the later one gets a shadow copy. For example,
            // keys A and B sharing expression e end up with e and a copy of e, so no two entries
            // share one instance.
            IDictionary<string, ITypedExpression<ISqlExpression>> GetNeededColumns(
                IDictionary<string, ITypedExpression<ISqlExpression>> items)
            {
                var hash = new HashSet<ISqlExpression>();
                return items
                    .Where(pair => NeedForResult(pair.Key, Record, parameters, requestedDimensions))
                    .Select(pair => new
                    {
                        pair,
                        result = hash.Add(pair.Value.Expression)
                            ? pair
                            : Pair.Create(pair.Key, pair.Value.ShadowCopy())
                    })
                    .Select(a => a.result)
                    .ToDictionary();
            }

            // The GROUP BY is built from all dimensions passed in, not only the needed ones. It
            // keeps those that are not aggregated in this source and that the record allows inside
            // GROUP BY, with duplicate expressions removed. Without aggregation it is empty. The
            // method returns the needed columns, not the group list.
            IDictionary<string, ITypedExpression<ISqlExpression>> GetColumnsForRecord(
                bool hasAggegation,
                OnDemandQuerySource querySource,
                IDictionary<string, ITypedExpression<ISqlExpression>> dimensions)
            {
                var groupBy = hasAggegation
                    ? dimensions
                        .Where(pair => !querySource.HasAggregation(pair.Key, Record)
                            && Record.CanUseInsideGroupBy(pair.Key, querySource.RootSource.AliasOrName, false))
                        .Select(pair => pair.Value.Expression)
                        .Distinct()
                    : Enumerable.Empty<ISqlExpression>();

                var resultColumns = GetNeededColumns(dimensions);
                querySource.Select.AddColumns(resultColumns.Values.Expressions());
                querySource.Select.GroupBy.AddRange(groupBy);
                return resultColumns;
            }
        }

        /// <summary>
        /// True when the select already has a HAVING condition, or when any record item is
        /// aggregated in this source.
        /// </summary>
        private bool HasAggegation(OnDemandQuerySource querySource)
        {
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            return !querySource.Select.Having.IsEmpty()
                || Record.Items.Any(item => 
                    querySource.HasAggregation(item.Id, Record));
        }

        /// <summary>
        /// Replaces parameters in the custom SQL text, then uses the supplied external result, or
        /// else creates one that keeps only the items NeedForResult accepts. The result's columns
        /// are typed from the record items of the same name, and the query carries no parts.
        /// </summary>
        private OnDemandRecordQueryResult GetCustomQueryResult(
            string directQuery,
            ReaderParameters parameters, 
            IQueryResult<ISqlQuery> external = null,
            QueryParameters queryParameters = null)
        {
            if (string.IsNullOrEmpty(directQuery))
                throw new ArgumentNullException(nameof(directQuery));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Substitution happens only when QueryParameters are given and actually contain
            // parameters; otherwise the text is used as written.
            if (queryParameters != null && queryParameters.HasParameters)
            {
                var queryBuilder = new StringBuilder(directQuery);
                queryParameters.ReplaceParameters(queryBuilder);

                directQuery = queryBuilder.ToString();
            }

            var customQuery = new CustomRecordQuery(
                directQuery, 
                Record.GetOnDemandConnection(parameters));
            var result = external 
                ?? CustomRecordQueryResult.Create(
                    customQuery, 
                    Record,
                    parameters.ConnectionInformation,
                    item => NeedForResult(item.Id, Record, parameters), 
                    parameters.UseGlobalTemporaryTables);

            var resultColumns = result
                .Columns
                .ToDictionary(
                    item => item.Name, 
                    item => TypedExpression.Create<ISqlExpression>(item, Record.Items[item.Name].Type));
            var query = new OnDemandRecordQuery(
                new SqlSelect(result.Table, resultColumns.Values.Expressions()), 
                resultColumns, 
                null,
                new []{ result });
            return BuildResult(query, parameters);
        }

        /// <summary>
        /// Adds up to four kinds of filter to one source's select: mapping data filters, user
        /// filters, data-load time filters and external filters.
        /// </summary>
        private void ApplySourceFilters(
            OnDemandQuerySource querySource, 
            ReaderParameters parameters,
            ICollection<BaseStatement> externalFilters = null)
        {
            if (querySource == null)
                throw new ArgumentNullException(nameof(querySource));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Collects the data filters of the root source and its mapping sources, skipping any
            // filter that the source cannot turn into an expression.
            var dataFilters = querySource
                .RootSource
                .MappingSources(true)
                .Where(item => !item.DataFilter.IsNullOrEmpty())
                .Select(source => new
                {
                    source,
                    expression = querySource.GetExpression(source.DataFilter)
                })
                .Where(item => item.expression != null);
            foreach (var pair in dataFilters.Select(item => Pair.Create(item.source.DataFilter, item.expression)))
            {
                // The second argument marks whether the filter itself uses aggregation.
                querySource.Select.AddFilter(
                    pair.Value, 
                    pair.Key.HasAggregation(Record));
            }

            // User filters are skipped when the parameters are flagged as a record query.
            if (!parameters.IsRecordQuery)
            {
                // Each user filter on a record dimension is translated into a SQL operand using
                // that dimension's expression in this source and the source connection's database
                // type.
                var userFilters = parameters
                    .UserFilters
                    .GetSqlOperands(
                        Record.Dimensions(),
                        item => querySource.GetDimension(item.Key).Expression,
                        querySource.OnDemandConnection.DatabaseType)
                    .ToArray();
                querySource.Select.AddFilter(userFilters);
            }

            // Time filters are only applied during a data load, using the same lookup and skipping
            // rules as the data filters.
            if (IsDataLoad)
            {
                var timeFilters = querySource
                    .RootSource
                    .MappingSources(true)
                    .Where(item => !item.TimeFilter.IsNullOrEmpty())
                    .Select(source => new
                    {
                        source,
                        expression = querySource.GetExpression(source.TimeFilter)            
                    })
                    .Where(item => item.expression != null);
                foreach (var pair in timeFilters.Select(item => Pair.Create(item.source.TimeFilter, item.expression)))
                {
                    querySource.Select.AddFilter(
                        pair.Value, 
                        pair.Key.HasAggregation(Record)); 
                }
            }

            if (externalFilters != null)
            {
                foreach (var filter in externalFilters)
                {
                    // Field operands are resolved to the source's dimension expression; any other
                    // operand gets null from this callback.
                    var expression = querySource.GetExpression(filter, operand =>
                    {
                        if (operand is FieldOperand field)
                        {
                            return querySource.GetDimension(field.FieldId).Expression;
                        }
                        return null;
                    });
                    querySource.Select.AddFilter(expression);
                }
            }
        }


        /// <summary>
        /// True when any given dimension links to a derived field whose transformation contains a
        /// direct expression.
        /// </summary>
        private static bool HasDirectExpression(OnDemandQuerySource querySource, IEnumerable<string> dimensions)
        {
            if (querySource == null) throw new ArgumentNullException(nameof(querySource));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

            var hasDirectExpression = false;
            var visitor = new StatementVisitor();

            // This one flag is shared by both visitor callbacks and the local function; once set,
            // it stays true for every later check.
            visitor.DirectExpressionAction = direct => hasDirectExpression = true;
            // When an event operand names a derived field of the root source, the visitor descends
            // into that field's transformation, so a direct expression nested inside derived
            // fields still counts.
            visitor.EventOperandAction = eventField =>
            {
                var derivedField = querySource.RootSource.DerivedFields.GetItemOrDefault(eventField.FieldId);
                if(derivedField != null)
                    visitor.Visit(derivedField.TransformationExpression);
            };

            // Evaluated lazily, so Any stops at the first dimension found to have a direct
            // expression.
            return dimensions
                .Select(item => new
                {
                    item,
                    link = querySource.RootSource.FindLink(item)
                })
                .Select(a => new
                {
                    a.item,
                    derived = a.link?.DerivedField(querySource.RootSource)
                })
                .Where(a => a.derived != null
                    && IsItemHasDirectExpression(a.derived.TransformationExpression))
                .Select(a => 1)
                .Any();

            bool IsItemHasDirectExpression(BaseStatement item)
            {
                visitor.Visit(item);
                return hasDirectExpression;
            }
        }

        /// <summary>
        /// Describes the table that receives the query's rows. A global temporary table is used
        /// when the parameters request it or R functions are present. PostgreSQL gets neither
        /// temporary flag, and otherwise a local one is used; for example, SQL Server without
        /// either condition gets a local temporary table.
        /// </summary>
        public OnDemandRecordQueryResult BuildResult(OnDemandRecordQuery query, ReaderParameters parameters)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            var tableName = QueryExtensions.GenerateTableName(parameters.ConnectionInformation.DatabaseType, Record.DBName);
            var useGlobalTemporaryTable = parameters.UseGlobalTemporaryTables || HasRFunctions;
            var isPostgreDatabase = parameters.ConnectionInformation.DatabaseType == EDatabaseType.PostgreSQL;

            var table = new SqlTable(tableName, parameters.ConnectionInformation.DatabaseName)
            {
                IsLocalTemporaryTable = !useGlobalTemporaryTable && !isPostgreDatabase,
                IsGlobalTemporaryTable = useGlobalTemporaryTable && !isPostgreDatabase
            };

            // Holds the ids of the original record's R function dimensions, whose column types are
            // made nullable. It is null when there are no R functions.
            var toNullable = HasRFunctions 
                ? OriginalRecord.GetRFunctionDimensions().Select(item => item.Id).ToHashSet() 
                : null;

            // Uses NeedForResult without requested dimensions, so with R functions every query
            // column becomes a table column.
            var columns = query
                .Columns
                .Where(item => NeedForResult(item.Key, Record, parameters))
                .Select(a => new
                {
                    item = a,
                    type = toNullable != null && toNullable.Contains(a.Key) ? a.Value.Type.WithIsNullable(true) : a.Value.Type
                })
                .Select(a => table.CreateColumn(a.item.Key, a.type).Expression)
                .ToList();

            IEnumerable<SqlCreateIndex> indexes = null;
            // With R functions, an auto-increment Int32 __ID column is appended after the data
            // columns, with a unique index named from the table name plus _Id.
            if (HasRFunctions)
            {
                var sqlColumn = new SqlAutoIncrementColumn(table, "__ID", DbType.Int32, true);
                columns.Add(sqlColumn);

                var index = new SqlCreateIndex(
                    QueryExtensions.GenerateTableName(parameters.ConnectionInformation.DatabaseType, $"{table.Name}_Id"),
                    table,
                    new[] {"__ID"}) { IsUnique = true};

                indexes = new []{ index };
            }
            
            return new OnDemandRecordQueryResult(query, table, columns, indexes);
        }

        /// <summary>
        /// Uses all record items when dimensions is null or empty, otherwise only the listed ids.
        /// An item with no dimension in this source gets a shadow copy of the NULL expression typed
        /// with the item's meta type, so every source still yields an entry for it.
        /// </summary>
        private IDictionary<string, ITypedExpression<ISqlExpression>> GetColumns(
            OnDemandQuerySource querySource,
            IReadOnlyCollection<string> dimensions = null)
        {
            if (querySource == null)
                throw new ArgumentNullException(nameof(querySource));

            var items = (dimensions == null || !dimensions.Any()
                    ? Record.Items
                    : Record
                            .Items
                            .Where(item => dimensions.Contains(item.Id)))
                .ToDictionary(
                    item => item.Id,
                    item => querySource.GetDimension(item.Id)
                            ?? SqlExtensions.Null.ShadowCopy().Typed(item.MetaType(true)));

            return items;
        }

        /// <summary>
        /// True only without metric readers, and only when the first result or the first drill-down
        /// refers to this record's id. Later results and drill-downs are not checked.
        /// </summary>
        private static bool IsRecordQuery(RecordDocument record, ReaderParameters parameters)
        {
            if (record == null)
                throw new ArgumentNullException(nameof(record));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            return !parameters.UseMetricReaders
                && (
                       (parameters.Results.Any() && parameters.Results[0].ObjectId.Id == record.Id)
                       || (parameters.DrillDowns.Any() && parameters.DrillDowns[0].ObjectId.Id == record.Id)
                   );
        }

        /// <summary>
        /// Every column is kept when R functions are present or the record uses a custom query.
        /// Otherwise a non-empty requestedDimensions drops any column it does not list. A remaining
        /// column is kept when there are no parameters, the request is not a record query, or a
        /// metric id for drill-down is set. It is also kept when it is a drill-down, a result name,
        /// title or rolled-up field, a final filter key, a process filter property, or the time
        /// column under an actual interval. For example, in a record query with result named Sales,
        /// column Sales is kept and an unrelated column is not.
        /// </summary>
        private bool NeedForResult(
            string columnId,
            RecordDocument record, 
            ReaderParameters parameters,
            IReadOnlyCollection<string> requestedDimensions = null)
        {
            if (columnId == null)
                throw new ArgumentNullException(nameof(columnId));
            if (record == null)
                throw new ArgumentNullException(nameof(record));

            if (!HasRFunctions && !record.UseCustomQuery())
            {
                if (requestedDimensions == null || !requestedDimensions.Any() || requestedDimensions.Contains(columnId))
                    return parameters == null
                           || !IsRecordQuery(record, parameters)
                           || parameters.MetricIdForDrillDownToRecords != null
                           // it is drill down
                           || parameters.DrillDowns.Any(dd => dd.Name == columnId)
                           // it is a metric
                           || parameters.Results.Any(r => r.Name == columnId 
                                                          || r.Title == columnId
                                                          || r.HasAggregation() && r.RollUpMethod.ReferencedField == columnId)
                           // it is a filter
                           || parameters.FinalFilters.Any(f => f.Key == columnId)
                           // it is a process filter
                           || parameters.ProcessFilters.SelectMany(item => item.Properties).Contains(columnId)
                           // it is a time column
                           || parameters.TimeInterval.IsActual && parameters.TimeColumnName.Or(record.TimeDimensionId) == columnId;
                return false;
            }
            return true;
        }


        
    }
}
