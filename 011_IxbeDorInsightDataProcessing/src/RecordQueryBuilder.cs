/*
 * Turns a record document and reader parameters into SQL aggregate queries, one per level, plus
 * queries for a grand total and for a row count. Each query goes through BuildQuery: a base query
 * is built, common filters are applied, the query becomes either a plain record select or a
 * grouped aggregate, series filters are applied, the collected filters are applied, and then
 * paging and ordering are added. On-demand results for custom and base query types are cached on
 * the builder, and later requests get copies of them. The constructor works out the levels once,
 * and every build method reuses them.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

using static IxbeDor.Insight.Common.Sequence;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        /// <summary>
        /// Public key column name, shared with code outside this class that exchanges data with R
        /// functions.
        /// </summary>
        public const string RFunctionKeyColumn = "__ID";

        private const string DimensionItemId = "Item Id";

        private const string DimensionName = "Name";

        public RecordQueryBuilder(
            Project project,
            ReaderParameters parameters,
            RecordDocument record,
            RProvider rprovider = null,
            bool isDataLoad = false,
            OnDemandTables onDemandTables = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (!parameters.ObjectId.HasValue)
            {
                throw new ArgumentException($"Invalid value without an {nameof(ReaderParameters.ObjectId)}.", nameof(parameters));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            Project = project;
            Parameters = parameters;
            Record = record;
            // When the parameters give no time column name, the record's time dimension id is used
            // instead.
            TimeColumnName = parameters.TimeColumnName.Or(Record.TimeDimensionId);
            // R functions are only considered for on-demand records; for any other record the
            // condition check is not made.
            HasRFunctions = Record.IsOnDemand() && CheckRFunctionConditions(record, rprovider);
            // Levels are computed once and are read-only, so repeated BuildQueries calls on one
            // instance see the same set of levels.
            Levels = GetLevels(Parameters, Record, GetTranslation).AsReadOnly();
            IsDataLoad = isDataLoad;
            OnDemandTables = onDemandTables;
        }

        #region Propertiies

        public Project Project { get; }

        private ReaderParameters Parameters { get; }

        private RecordDocument Record { get; }

        private string TimeColumnName { get; }

        private bool HasRFunctions { get; }

        private ReadOnlyCollection<Level> Levels { get; }
        public bool IsDataLoad { get; }

        private OnDemandTables OnDemandTables { get; }
        public ProcessValueTables ProcessResults { get; private set; }
        #endregion Propertiies

        #region Data

        /// <summary>
        /// Cached result for EQueryType.Custom, filled on the first custom request and reused after
        /// that.
        /// </summary>
        private OnDemandRecordQueryResult CustomResult { get; set; }

        /// <summary>
        /// Cached result for EQueryType.OnDemandBase; the first request's result is stored here.
        /// </summary>
        private OnDemandRecordQueryResult FullResult { get; set; }

        #endregion Data

        #region Build query methods

        public ICollection<AggregateQuery> BuildQueries(OnDemandExternalResults externalResults = null)
        {
            // ProcessResults is rebuilt on every call, so it only reflects the latest BuildQueries
            // call.
            ProcessResults = ProcessValueTables.Build(Parameters, Project, null);
            bool hasFullResult = HasFullResult(Levels);
            // Whether a full result exists is decided once over all levels and then passed to
            // every level's query.
            return Levels.Select(item => BuildQuery(item, hasFullResult, externalResults)).ToList();
        }

        public AggregateQuery BuildTotal(OnDemandExternalResults externalResults = null)
        {
            // Returns null when the record has no total level, so callers must handle a missing
            // total.
            Level level = GetTotalLevel();
            if (level == null)
            {
                return null;
            }

            return BuildQuery(level, externalResults: externalResults);
        }

        /// <summary>
        /// Creates query that returns only rows' count according to filtering parameters.
        /// In the result only one row with one column "COUNT(*)" will be present.
        /// </summary>
        /// <returns>Aggregate query that contains select statement.</returns>
        public AggregateQuery BuildRowsCount(OnDemandExternalResults externalResults = null)
        {
            bool hasFullResult = HasFullResult(Levels);
            // The row count is the same whichever level is used, so the level with the fewest
            // drill-downs is picked.
            Level anyLevel = GetRowsCountLevel();

            AggregateQuery aggregate = BuildQuery(anyLevel, hasFullResult, externalResults);
            SqlSelect select = aggregate.Select;

            // Ordering has no effect on a count, so it is dropped.
            select.OrderItems.Clear();
            // When there is a HAVING clause, its columns are kept so the HAVING clause can still
            // refer to them.
            if (select.Having.IsEmpty())
            {
                select.Columns.Clear();
            }

            // A grouped (non-record) query returns one row per group, so a new SqlSelect is built
            // from it and COUNT(*) goes on that one, which counts the groups. For example, three
            // region groups give a count of 3.
            if (!anyLevel.ToRecords)
            {
                // Keeps the inner select from having an empty column list after the columns were
                // cleared.
                if (!select.Columns.Any())
                {
                    select.Columns.Add(SqlExtensions.One);
                }

                select = new SqlSelect(select);
            }

            select.AddColumn(SqlExtensions.CountAll());
            // The series column map is empty because the only column returned is the count.
            return new AggregateQuery(aggregate.InternalQuery, select, anyLevel, new Dictionary<SeriesKey, QueryColumn>());
        }

        public AggregateQuery BuildQuery(AggregateQuery query, OnDemandExternalResults externalResults = null)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            return BuildQuery(query.Level, HasFullResult(Levels), externalResults);
        }

        public SqlSelect BuildRDataFrameSelect()
        {
            // Single throws unless there is exactly one level, so this only suits records that
            // resolve to one level.
            return BuildQueries().Single().Select;
        }

        #endregion

        private Level GetRowsCountLevel()
        {
            // First throws when Levels is empty.
            var anyLevel = Levels
                .OrderBy(item => item.DrillDowns.Count)
                .First();
            return Level.Create(
                anyLevel.DrillDowns,
                anyLevel.Aggregations,
                Record,
                anyLevel.ToRecords,
                false,
                Parameters, GetTranslation);
        }

        private AggregateQuery BuildQuery(Level level, bool hasFullResult = false, OnDemandExternalResults externalResults = null)
        {
            if (level == null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            FilterValuesAggregator filters = new FilterValuesAggregator();

            BaseQuery baseQuery = BuildBaseQuery(level, hasFullResult, null, externalResults);

            // The last argument is true only for custom queries, and it changes how the common
            // filters are applied to the base query.
            ApplyCommonFilters(baseQuery, filters,
                baseQuery.Context.Type == EQueryType.Custom);

            AggregateQuery query = level.ToRecords
                ? BuildToRecordQuery(baseQuery)
                : BuildAggregateQuery(baseQuery);

            // Series filters need the finished columns, so they are applied after the record or
            // aggregate query is built; the aggregator applies all collected filters together on
            // the next line.
            ApplySeriesFilters(query, filters);

            filters.Apply();
            var page = ApplyPaging(query);
            ApplyOrderBy(page);

            // Only when paging has to run on the on-demand side is the paged query wrapped again.
            if (!page.IsOnDemandPagging())
            {
                return page;
            }

            return BuildOnDemandPaggingQuery(page);
        }

        private OnDemandRecordQueryResult GetOnDemandResult(EQueryType type, RecordDocument record, OnDemandExternalResults externalResults = null)
        {
            // Lazy defers building the on-demand builder, so cache hits that need no builder call
            // avoid creating it.
            Lazy<OnDemandRecordQueryBuilder> builder = new Lazy<OnDemandRecordQueryBuilder>(
                () => new OnDemandRecordQueryBuilder(Project, Record, record, externalResults, IsDataLoad, OnDemandTables));

            switch (type)
            {
                case EQueryType.OnDemandPagging:
                case EQueryType.Intrernal:
                    return builder.Value.GetQuery(Parameters);
                case EQueryType.Custom:
                    // The custom case always returns a copy, even on the first request, because
                    // the cache is filled before the copy is made; the copy includes the query
                    // parts and sub-queries.
                    CustomResult = CustomResult ?? builder.Value.GetQuery(Parameters);
                    return GetResultOrShallowCopy(CustomResult, builder.Value, true);
                case EQueryType.OnDemandBase:
                    // On the first request FullResult is null, so a new result is built and
                    // stored, and that same instance is returned. Later requests get copies
                    // without parts or sub-queries.
                    OnDemandRecordQueryResult result = GetResultOrShallowCopy(FullResult, builder.Value, false);
                    FullResult = FullResult ?? result;
                    return result;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        private OnDemandRecordQueryResult GetResultOrShallowCopy(OnDemandRecordQueryResult sourceResult, OnDemandRecordQueryBuilder builder, bool copyParts)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (sourceResult != null)
            {
                return MakeCopyOfResult(sourceResult, copyParts);
            }
            return builder.GetQuery(Parameters);
        }
        private OnDemandRecordQueryResult MakeCopyOfResult(OnDemandRecordQueryResult result, bool copyParts)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            OnDemandRecordQuery query = result.Query;

            // The cached query's select columns are rebuilt from its column map, in place, so
            // every mapped expression has a known position before the copy is made.
            query.Select.Columns.Clear();
            query.Select.Columns.AddRange(query.Columns.Values.Select(item => item.Expression));
            // The returned column map points at expressions inside the copied select, so changes
            // to the copy do not reach the cached query.
            var (selectCopy, columns) = MakeSelectCopy(query.Select, query.Columns);
            return new OnDemandRecordQueryResult(new OnDemandRecordQuery(selectCopy, columns,
                copyParts ? query.Parts : null, copyParts ? query.Queries : null),
                result.Table, result.Columns, result.Indexes);
        }
        private (SqlSelect SelectCopy, IDictionary<string, ITypedExpression<ISqlExpression>> Columns) MakeSelectCopy(SqlSelect select, IDictionary<string, ITypedExpression<ISqlExpression>> columns)
        {
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            // Records each select column's position so each column can be matched to the
            // expression at the same position in the copy.
            Dictionary<ISqlExpression, int> indexes = Sequence.Indexed(select.Columns).ToDictionary();

            SqlSelect selectCopy = SqlExtensions.MakeCopy(select);
            Dictionary<string, ITypedExpression<ISqlExpression>> copiedColumns = (
                from column in columns
                let index = indexes[column.Value.Expression]
                let value = TypedExpression.Typed(selectCopy.Columns[index], column.Value.Type)
                select Pair.Create(column.Key, value))
                .ToDictionary();
            return (selectCopy, copiedColumns);
        }
        #region Build methods

        private static AggregateQuery BuildToRecordQuery(IBaseQuery baseQuery)
        {
            if (baseQuery == null)
            {
                throw new ArgumentNullException(nameof(baseQuery));
            }

            Dictionary<SeriesKey, QueryColumn> columns = (
                from item in baseQuery.Level
                let value = baseQuery.Dimension(item.ColumnName) ?? GetSpecialDimension(item, true)
                let translation = baseQuery.Translation(item)
                let column = item.IsTranslationSeries
                    ? new QueryColumn(translation)
                    : new QueryColumn(value, translation)
                select Pair.Create(item.Key, column))
                .ToDictionary();

            // Shared across columns so an expression used by several series is added to the select
            // only once.
            HashSet<ISqlExpression> added = new HashSet<ISqlExpression>();
            columns.Select(item => item.Value).ForEach(item => item.AddToSelect(baseQuery.Select, added));

            return new AggregateQuery(baseQuery, columns);
        }

        /// <summary>
        /// Build core query
        /// </summary>
        private AggregateQuery BuildAggregateQuery(IBaseQuery baseQuery)
        {
            if (baseQuery == null)
            {
                throw new ArgumentNullException(nameof(baseQuery));
            }

            QueryContext context = baseQuery.Context;
            // On-demand paging queries run against the on-demand connection; all other queries use
            // the result connection.
            var connection = context.Type == EQueryType.OnDemandPagging ? context.OnDemandConnection : context.ResultConnection;
            RecordRollUpHelper aggregator = new RecordRollUpHelper(connection);
            bool hasFirstLast = baseQuery.Level.Any(item => FirstLastHelper.IsFirstLast(item.Aggregation));

            // On Snowflake, first/last aggregations are built without wrapping the base query.
            bool cube = connection.DatabaseType == EDatabaseType.Snowflake;

            // On other databases, first/last needs the base query wrapped, and the other aggregate
            // columns are then built against the wrapper.
            IBaseQuery resultQuery = hasFirstLast && !cube ? baseQuery.Wrap() : baseQuery;

            Func<Series, QueryColumn> func = item => BuildAggregateColumnBase(item, baseQuery, aggregator);
            if (hasFirstLast)
            {
                Func<Series, QueryColumn> firstLast = CreateFirstLastColumnBuilder(baseQuery, resultQuery, cube);
                // When first/last is present, only first/last series use the special builder, and
                // every other series is aggregated over resultQuery.
                func = item => FirstLastHelper.IsFirstLast(item.Aggregation)
                    ? firstLast(item)
                    : BuildAggregateColumnBase(item, resultQuery, aggregator);
            }

            // ToDictionary throws if two series in a level share a key.
            Dictionary<SeriesKey, QueryColumn> columns = baseQuery.Level.ToDictionary(item => item.Key, func);
            columns.ForEach(item => item.Value.AddToSelect(resultQuery.Select));
            return new AggregateQuery(resultQuery, columns);
        }
        #endregion
    }
}
