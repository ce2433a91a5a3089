/*
 * Builds the SQL base queries for a record at a given level, and the per-series columns placed on
 * them. BuildBaseQuery picks the row source: the record's own table when the record is not on
 * demand, otherwise an on-demand result chosen by query type, possibly built from an R-modified
 * document. Every path ends in BuildBaseQueryCore, which maps each record item to a column
 * expression through a caller-supplied lookup and left-joins translation tables.
 * BuildOnDemandPaggingQuery turns an aggregate query into a second on-demand pass and rebuilds the
 * base query over its result table. The first/last and aggregate builders turn a series into a
 * QueryColumn, and add GROUP BY entries to the result query's select as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net.Util.TypeConverters;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        #region Private Methods...
        /// <summary>Builds the base query.</summary>
        /// <param name="level">The level.</param>
        /// <param name="hasFullResult">Flag for has full result.</param>
        /// <param name="baseContext">The base context.</param>
        /// <param name="externalResults">The external results.</param>
        /// <returns>A BaseQuery.</returns>
        /// <exception cref="ArgumentNullException">
        /// level - null
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// type - null
        /// </exception>
        private BaseQuery BuildBaseQuery(Level level, bool hasFullResult = false, QueryContext baseContext = null, OnDemandExternalResults externalResults = null)
        {
            // Checked first because CreateContext reads level.Pagging and BuildBaseQueryCore
            // enumerates the level.
            if (level is null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            if (!Record.IsOnDemand())
            {
                // A record that is not on demand is read straight from its table in the
                // connection's database, with the record's table name as the alias prefix.
                var from = new SqlTable(Record.DBName, Parameters.ConnectionInformation.DatabaseName)
                {
                    AliasPrefix = Record.TableName
                };

                SqlSelect select = new SqlSelect(from);

                // A supplied context is reused as is; otherwise a new one of type Intrernal is
                // created for the plain table source.
                QueryContext context = baseContext ?? CreateContext(level, EQueryType.Intrernal);

                // Each record item maps to a column of the from table by its DBName, typed from
                // the item's own type.
                return BuildBaseQueryCore(level, select,
                                          item => TypedExpression.Create(new SqlColumn(select.From, item.DBName, item.Type.ToDbType(), true), item.Type),
                                          context);
            }

            // From here on the record is on demand, and the query type depends on the level and on
            // whether a full result is requested.
            EQueryType type = GetQueryType(level, hasFullResult);

            RecordDocument recordDocument = Record;
            IEnumerable<RFunctionMapping> rFunctionMappings = null;
            // R functions rewrite the document only when a fresh query is built. With a
            // baseContext, as in the MySQL first/last sub-query, the unmodified record is used and
            // the passed context keeps its own mappings.
            if (HasRFunctions && baseContext is null)
            {
                var modifiedResult =  RProvider.GetModifiedDocument(Project, Record);
                recordDocument = modifiedResult.Document;
                rFunctionMappings = modifiedResult.RFunctionMappings;
            }

            // The on-demand result is built from the possibly modified document, so R-derived
            // columns are part of it.
            OnDemandRecordQueryResult onDemandResult = GetOnDemandResult(type, recordDocument, externalResults);

            QueryContext newContext = baseContext ?? CreateContext(level, type, onDemandResult, rFunctionMappings);

            switch (type)
            {
                case EQueryType.Intrernal:
                case EQueryType.OnDemandPagging:
                case EQueryType.Custom:
                    // The on-demand select is emptied so that only the columns added later through
                    // BaseQuery remain. The column expressions stay available in Query.Columns and
                    // are looked up by item id; items without an entry map to null.
                    onDemandResult.Query.Select.Columns.Clear();
                    SqlSelect sqlSelect = onDemandResult.Query.Select;
                    // Translation tables are joined for every type except OnDemandPagging.
                    return BuildBaseQueryCore(level, sqlSelect,
                                              item => onDemandResult.Query.Columns.GetValueOrDefault(item.Id), newContext,
                                              type != EQueryType.OnDemandPagging);
                case EQueryType.OnDemandBase:
                    // OnDemandBase selects from the result table itself. Each item is matched to a
                    // result column whose name equals the item id exactly, and items with no match
                    // get null.
                    SqlSelect select = new SqlSelect(onDemandResult.Table);
                    return BuildBaseQueryCore(level, select,
                                              item =>
                                              {
                                                  SqlColumn column = onDemandResult.Columns.FirstOrDefault(col => col.Name == item.Id);
                                                  if (column is null)
                                                  {
                                                      return null;
                                                  }

                                                  return TypedExpression.Create(column, item.Type);
                                              }, newContext);
                default:
                    // Any query type not listed above is rejected.
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Record query type is not supported.");
            }

        }

        /// <summary>Creates the query context.</summary>
        /// <param name="level">The level.</param>
        /// <param name="type">The query type.</param>
        /// <param name="onDemandResult">The on demand result.</param>
        /// <param name="rFunctionMappings">The R function mappings.</param>
        /// <returns>A QueryContext.</returns>
        private QueryContext CreateContext(Level level, EQueryType type, OnDemandRecordQueryResult onDemandResult = null,
                                           IEnumerable<RFunctionMapping> rFunctionMappings = null)
        {
            // The context carries the level's paging settings and the builder's OnDemandTables
            // alongside any on-demand result and R mappings.
            return new QueryContext(type, Record, Parameters, level.Pagging, onDemandResult, rFunctionMappings, OnDemandTables);
        }

        /// <summary>Builds the base query core.</summary>
        /// <param name="level">The level.</param>
        /// <param name="select">The select.</param>
        /// <param name="getColumn">The get column.</param>
        /// <param name="context">The context.</param>
        /// <param name="joinTranslations">if set to <c>true</c> [join translations].</param>
        /// <returns>A BaseQuery.</returns>
        /// <exception cref="ArgumentNullException">
        /// level - null
        /// select - null
        /// getColumn - null
        /// context - null
        /// </exception>
        private BaseQuery BuildBaseQueryCore(Level level, SqlSelect select, Func<DimensionItem, ITypedExpression<ISqlExpression>> getColumn,
                                             QueryContext context, bool joinTranslations = true)
        {
            if (level is null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            if (select is null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (getColumn is null)
            {
                throw new ArgumentNullException(nameof(getColumn));
            }

            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // The map is keyed by item id, so duplicate ids make ToDictionary throw. A null
            // returned by getColumn is stored as a null entry rather than skipped.
            Dictionary<string, ITypedExpression<ISqlExpression>> dimensions = Record.Items.ToDictionary(item => item.Id, getColumn);

            // In paging queries the level's series can name columns that are not record items,
            // such as the result columns of the first pass. Each of these is fetched through
            // getColumn with a bare DimensionItem that carries only the id.
            if (context.Type == EQueryType.OnDemandPagging)
            {
                foreach (Series series in level)
                {
                    if (!(series.ColumnName is null) && !dimensions.ContainsKey(series.ColumnName))
                    { 
                        dimensions[series.ColumnName] = getColumn(new DimensionItem { Id = series.ColumnName });
                    }
                }
            }
            // Stays null when translations are not joined, and BaseQuery receives null.
            Dictionary<string, IDictionary<Guid, TranslationTableQuery>> tablesBySeries = null;
            if (joinTranslations)
            {
                tablesBySeries = new Dictionary<string, IDictionary<Guid, TranslationTableQuery>>();
                // Each translated dimension left-joins its translation table once, on the
                // dimension's value; series of the same dimension and table share that join. The
                // tables are keyed by dimension id, as BaseQuery.Translation looks them up.
                foreach (var series in level.GetIncludeAdditional().Where(item => item.HasTranslation && !string.IsNullOrEmpty(item.DimensionId)))
                {
                    var translationTableId = series.Translation.TranslationTable.Id;
                    if (!tablesBySeries.TryGetValue(series.DimensionId, out var tables))
                    {
                        tables = new Dictionary<Guid, TranslationTableQuery>();
                        tablesBySeries.Add(series.DimensionId, tables);
                    }

                    // An entry for the dimension was already added above, so a dimension without a
                    // column keeps an empty table map and gets no join. Example: two series on
                    // dimension "Region" using table T add one join, and a third using table U
                    // adds a second join.
                    var column = dimensions.GetValueOrDefault(series.DimensionId);
                    if (column == null || tables.ContainsKey(translationTableId))
                    {
                        continue;
                    }

                    // The translation query is built for the requested locale. The join condition
                    // compares the dimension column with the translation's value column.
                    var translationTableQuery = new TranslationTableQuery(GetTranslation(translationTableId), Parameters.Locale);
                    select.JoinedTables.Add(SqlJoin.Left(translationTableQuery.Source, column.Expression.MakeEquals(translationTableQuery.Value.Expression, true)));
                    tables.Add(translationTableId, translationTableQuery);
                }
            }

            return new BaseQuery(level, select, dimensions, tablesBySeries, context);
        }
        /// <summary>
        /// Runs the aggregated query through the on-demand builder a second time and rebuilds a
        /// paged record query over the new result table. query.Context.OnDemandResult must be set,
        /// because its query parts are carried over.
        /// </summary>
        private AggregateQuery BuildOnDemandPaggingQuery(AggregateQuery query)
        {
            if (query is null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            // Only series whose Value is set contribute. Each one maps to its Result expression
            // under the key DimensionId.Or gives with the series title from the level; two series
            // that yield the same key make ToDictionary throw.
            var resColumns = query.SeriesColumns.Where(item => !(item.Value.Value is null))
                                    .ToDictionary(item => item.Key.DimensionId.Or(query.Level[item.Key].Title), item => item.Value.Result);

            OnDemandRecordQuery odQuery = new OnDemandRecordQuery(query.Select, resColumns, query.Context.OnDemandResult.Query.Parts);

            // A new builder is created for each call and produces a result table for the wrapped
            // select.
            OnDemandRecordQueryBuilder builder = new OnDemandRecordQueryBuilder(Project, Record);

            OnDemandRecordQueryResult result = builder.BuildResult(odQuery, Parameters);

            SqlSelect select = new SqlSelect(result.Table);

            Dictionary<string, ITypedExpression<SqlColumn>> dimensions = new Dictionary<string, ITypedExpression<SqlColumn>>(result.Columns.Count);
            // Each result column takes its type kind from its DbType. A column whose DbType has no
            // kind stops the build, and duplicate column names make Add throw.
            foreach (SqlColumn column in result.Columns)
            {
                ETypeKind? kind = TypeConversion.GetColumnTypeKind(column.Type);
                if (kind is null)
                {
                    throw new ConversionNotSupportedException($"DbType {column.Type} of column {column.Name} is not supported.");
                }
                ITypedExpression<SqlColumn> expression = TypedExpression.Create(column, kind.Value);
                dimensions.Add(column.Name, expression);
            }
            // The OnDemandPagging type makes BuildBaseQueryCore add series columns by name and
            // skip translation joins. No R mappings are passed for this pass.
            QueryContext context = new QueryContext(EQueryType.OnDemandPagging, Record, Parameters,
                query.Level.Pagging, result, null, OnDemandTables);

            // Items absent from the result table map to null. Ordering is applied only after the
            // record query is built over the new base.
            AggregateQuery pagedQuery = BuildToRecordQuery(BuildBaseQueryCore(query.Level, select, item => dimensions.GetValueOrDefault(item.Id), context));
            ApplyOrderBy(pagedQuery);
            return pagedQuery;
        }

        /// <summary>Creates the first last column builder.</summary>
        /// <param name="baseQuery">The base query.</param>
        /// <param name="resultQuery">The result query.</param>
        /// <param name="isMySql">if set to <c>true</c> [is my SQL].</param>
        /// <returns>A Function.</returns>
        /// <exception cref="ArgumentNullException">
        /// baseQuery - null
        /// resultQuery - null
        /// </exception>
        private Func<Series, QueryColumn> CreateFirstLastColumnBuilder(IBaseQuery baseQuery,
                                                                       IBaseQuery resultQuery,
                                                                       bool isMySql)
        {
            if (baseQuery is null)
            {
                throw new ArgumentNullException(nameof(baseQuery));
            }

            if (resultQuery is null)
            {
                throw new ArgumentNullException(nameof(resultQuery));
            }

            // MySQL gets a correlated sub-query per series. Other databases share one label
            // generator, created once here from the base query and captured by each returned
            // closure.
            if (isMySql)
            {
                return item => BuildFirstLastMySqlColumn(item, resultQuery);
            }

            Func<string, EStatementType, ITypedExpression<ISqlExpression>> getLabel = GetFirstLastLabelGenerator(baseQuery);

            return item => BuildFirstLastColumn(item, resultQuery, getLabel);
        }

        /// <summary>Builds the first last column.</summary>
        /// <param name="series">The series.</param>
        /// <param name="resultQuery">The result query.</param>
        /// <param name="getLabel">The get label.</param>
        /// <returns>A QueryColumn.</returns>
        /// <exception cref="ArgumentNullException">
        /// series - null
        /// resultQuery - null
        /// getLabel - null
        /// </exception>
        private static QueryColumn BuildFirstLastColumn(Series series, IBaseQuery resultQuery,
                                                        Func<string, EStatementType, ITypedExpression<ISqlExpression>> getLabel)
        {
            if (series is null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (resultQuery is null)
            {
                throw new ArgumentNullException(nameof(resultQuery));
            }

            if (getLabel is null)
            {
                throw new ArgumentNullException(nameof(getLabel));
            }

            // The translated text is preferred; the raw dimension value is used only when the
            // series has no translation.
            ITypedExpression<ISqlExpression> value = resultQuery.Translation(series) ?? resultQuery.Dimension(series.Value.Id);

            // The label depends on the weight dimension and the aggregation, and its aggregation
            // kind tells FirstLastHelper which end to take.
            ITypedExpression<ISqlExpression> result = FirstLastHelper.SqlServerResult(getLabel(series.Weight.Id, series.Aggregation), value,
                                                                                      series.Aggregation.ToAggregationKind());
            return new QueryColumn(result, null, null);
        }

        /// <summary>Builds the first last my SQL column.</summary>
        /// <param name="series">The series.</param>
        /// <param name="resultQuery">The result query.</param>
        /// <returns>A QueryColumn.</returns>
        /// <exception cref="ArgumentNullException">
        /// series - null
        /// resultQuery - null
        /// </exception>
        private QueryColumn BuildFirstLastMySqlColumn(Series series, IBaseQuery resultQuery)
        {
            if (series is null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (resultQuery is null)
            {
                throw new ArgumentNullException(nameof(resultQuery));
            }

            // First throws if the result level has no aggregation named after the series'
            // dimension id.
            ColumnAggregation aggregation = resultQuery.Level.Aggregations.First(item => item.Name == series.DimensionId);
            // The sub-level keeps the result query's drill-downs and adds only this one
            // aggregation.
            Level drilldowns = Level.Create(resultQuery.Level.DrillDowns, new[] { aggregation }, Record, true,
                false, Parameters, GetTranslation);
            // Passing the result query's context skips R modification and reuses the existing
            // on-demand result.
            BaseQuery subQuery = BuildBaseQuery(drilldowns, baseContext: resultQuery.Context);
            var agg = new FilterValuesAggregator();
            // The common filters are collected into the aggregator and take effect only when Apply
            // runs.
            ApplyCommonFilters(subQuery, agg, true);
            agg.Apply();
            ITypedExpression<ISqlExpression> column = subQuery.Result(series);
            SqlOrderBy orderBy = FirstLastHelper.Sort(subQuery.Dimension(series.Weight.Id), series.Aggregation.ToAggregationKind());
            // The sub-query returns one value: it is sorted by the weight dimension, in the
            // direction FirstLastHelper.Sort picks for the aggregation, and limited to the top
            // row.
            subQuery.Select.AddColumn(column.Expression);
            subQuery.Select.OrderItems.Add(orderBy);
            subQuery.Select.TopRecordsCount = 1;

            // Correlates the sub-query with the outer row: each drill-down series gets an equality
            // between its inner and outer results, with null matching controlled by
            // AllowNullsInDimensionValues, and these are joined with AND. Example: drill-downs
            // Region and Year give inner.Region = outer.Region AND inner.Year = outer.Year.
            ISqlOperand[] final = resultQuery.Level.Where(item => item.IsDrillDown)
                                             .Select(item => new { item, ex = subQuery.Result(item) })
                                             .Select(a => new { a, result = resultQuery.Result(a.item) })
                                             .Select(a => new { a, nullable = Parameters.AllowNullsInDimensionValues })
                                             .Select(a => QueryExtensions.GetEqualsCondition(a.a.a.ex.Expression, a.a.result.Expression,
                                                                                             a.nullable))
                                             .JoinMany((ISqlOperand)SqlOperator.And)
                                             .ToArray();

            subQuery.Select.AddFilter(final, false);

            // The whole select becomes a scalar expression typed by the series value's type.
            return new QueryColumn(TypedExpression.Create<ISqlExpression>(subQuery.Select, series.Value.Type), null, null);
        }

        /// <summary>Builds the aggregate column base.</summary>
        /// <param name="series">The series.</param>
        /// <param name="resultQuery">The result query.</param>
        /// <param name="aggregator">The aggregator.</param>
        /// <returns>A QueryColumn.</returns>
        /// <exception cref="ArgumentNullException">
        /// resultQuery - null
        /// series - null
        /// aggregator - null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Dimension value for series {series.Title}({series.DimensionId}) is not found.
        /// </exception>
        private static QueryColumn BuildAggregateColumnBase(Series series, IBaseQuery resultQuery, RecordRollUpHelper aggregator)
        {
            if (resultQuery is null)
            {
                throw new ArgumentNullException(nameof(resultQuery));
            }

            if (series is null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (aggregator is null)
            {
                throw new ArgumentNullException(nameof(aggregator));
            }

            // Falls back to GetSpecialDimension, which depends on whether the level goes to
            // records; if both lookups give null, the series cannot be built.
            ITypedExpression<ISqlExpression> dimension =
                resultQuery.Dimension(series.Value) ?? GetSpecialDimension(series, resultQuery.Level.ToRecords);

            if (dimension is null)
            {
                throw new ArgumentException($"Dimension value for series {series.Title}({series.DimensionId}) is not found.");
            }

            ITypedExpression<ISqlExpression> translation = resultQuery.Translation(series);
            // Drill-down series are grouped by their dimension, and also by the translated result
            // when there is a translation. Additional series are returned without grouping.
            if (series.IsDrillDown)
            {
                var queryColumn = new QueryColumn(dimension, translation, null);
                if (!series.IsAdditional)
                {
                    resultQuery.Select.GroupBy.Add(dimension.Expression);
                    if (translation != null)
                    {
                        resultQuery.Select.GroupBy.Add(queryColumn.Result.Expression);
                    }
                }

                return queryColumn;
            }
            else if (series.IsTranslationSeries)
            {
                var queryColumn = new QueryColumn(translation, null);

                if (!series.IsAdditional)
                {
                    // Translation series are grouped by the translated expression only.
                    resultQuery.Select.GroupBy.Add(translation.Expression);
                }

                return queryColumn;
            }

            // The weight column can be null when the series has no weight dimension in the query;
            // the aggregator receives it as is.
            ITypedExpression<ISqlExpression> column =
                resultQuery.Dimension(series.Weight);

            // The result type is the translation's type, otherwise the series value's meta type
            // when the series has a dimension, otherwise String.
            MetadataType type = translation != null ? translation.Type : series.HasDimension ? series.Value.MetaType() : MetadataType.String;
            // With a translation, COALESCE(translation, dimension) aggregates the translated text
            // and falls back to the raw value for rows without a translation.
            ITypedExpression<ISqlExpression> columnDimension = translation != null ? new[] { translation.Expression, dimension.Expression }.Coalesce().Typed(type) : dimension;

            return new QueryColumn(aggregator.Aggregation(series.Aggregation, columnDimension, column, series.DisplayText));
        }

        /// <summary>
        /// Appends the computed order items, so any order items already on the select stay in
        /// front.
        /// </summary>
        private void ApplyOrderBy(AggregateQuery query)
        {
            if (query is null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            IList<SqlOrderBy> orderBy = GetOrderBy(query);

            query.Select.OrderItems.AddRange(orderBy);
        }

        #endregion
    }
}
