/*
 * Builds SQL queries for metrics whose by-time aggregation takes a first, last or other grouped
 * value, and builds translation-table queries for reader columns. BuildSpecialTimeAggregation is
 * the entry point. It first tries a ready first/last query: a windowed form when drill-downs
 * exist, a top-one form otherwise. If neither applies, it wraps the inner query from
 * BuildSpecialTimeInnterQuery in an outer grouped select. The inner query reads the metric's own
 * table, groups at storage granularity when needed, and then gets filters and processes.
 * Translation queries are cached per object id in TranslationTableQueries, and filtered tables are
 * recorded in TranslationTableResults.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.TypeUtils;
    using DBCore;
    using DBCore.SqlLayer;
    using DataDefs.AuthenticationCore;
    using DataDefs.DocumentModels;
    using static DataDefs.Extensions;
    using static DBCore.SqlLayer.SqlLayerExtensions;

    /// <summary>
    /// Класс занимается построением запросов для выборки данных из метрик.
    /// </summary>
    internal sealed partial class MetricReadersQueryBuilder
    {
        #region stuff

        /// <summary>
        /// Группировка по времени назначена первое или последнее главное значение.
        /// </summary>
        /// <param name="key">Метрика.</param>
        /// <returns>Запрос или выражение.</returns>
        private MetricResult BuildSpecialTimeAggregation(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            // Only metrics stored in the database have a table to query, so any other metric is
            // rejected.
            if (!key.Metric.StoreDataToDatabase)
                throw new ArgumentException($"!{nameof(key)}.{nameof(key.Metric)}.{nameof(key.Metric.StoreDataToDatabase)}", nameof(key));

            var metadata = key.ObjectMetadata;
            // A null result means no special time aggregation applies to this key.
            if (!metadata.ByTimeAggregation.HasValue || !key.IsGroupingRequired())
                return null;
            var aggregation = metadata.ByTimeAggregation.Value;

            // Both builders return null when the aggregation is not first/last. The general one
            // also returns null on Access, so an Access key with drill-downs falls through to the
            // wrapped form below rather than to the top-one form.
            var query = key.DrillDowns.Any()
                ? BuildSpecialTimeAggregationFirstLastGeneral(key)
                : BuildSpecialTimeAggregationFirstLastTop(key);
            if (query != null)
                return CreateMetricResult(key, query);

            // Fallback path: the inner query becomes a derived table, and its time and drill-down
            // columns are re-referenced through innerSelect.
            var subQuery = BuildSpecialTimeInnterQuery(key);

            var innerSelect = subQuery.Select;
            var innerTime = subQuery.Time.Alias(innerSelect);
            var innerDrillDowns = subQuery.DrillDowns.Alias(innerSelect).ToDrillDownDictionary();

            var columns = innerDrillDowns.Values.Expressions().ToList();

            // The group list is copied before the result column is inserted at index 0, so the
            // aggregate never lands in GROUP BY.
            var groupColumns = columns.ToList();

            GroupingResult subGroupingResult;

            // First/last can only reach here with drill-downs on Access. The value then comes from
            // a correlated subquery per outer drill-down row.
            if (FirstLastHelper.IsFirstLast(aggregation))
                subGroupingResult = new GroupingResult(GetFirstLastInlineExpression(key, innerDrillDowns), null);
            else // min max sum
            {
                // The inner weight, when present, is re-pointed at the derived table before the
                // outer aggregation uses it.
                var _subWeigh = TypedExpression.TransformOrNull(subQuery.Weight, item => item.Reference(innerSelect));
                subGroupingResult = key.GroupResult(subQuery.Result.Alias(innerSelect), _subWeigh, true);
            }

            // The weight is carried out only when the metric metadata defines one.
            var resultWeigh = metadata.Weight != null ? subGroupingResult.Weight : null;

            // The value is the first column, the same layout the general builder produces with
            // Prepend.
            columns.Insert(0, subGroupingResult.Result.Expression);

            var select = new SqlSelect(innerSelect, columns, groupColumns);
            var subDims = subQuery.Dimensions.Alias(innerSelect).ToDictionary();

            return CreateMetricResult(key, new MetricQuery(select, subGroupingResult.Result, resultWeigh, innerTime, innerDrillDowns, subDims));
        }

        /// <summary>
        /// Строит внутренний запрос к таблицы метрик для группировки по времени назначена первое или последнее главное значение.
        /// </summary>
        /// <param name="key">Метрика.</param>
        /// <returns>Запрос.</returns>
        private MetricQuery BuildSpecialTimeInnterQuery(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Only StandardSaved keys are accepted, because the metric is cast to StandardMetric
            // below to reach its table and storage settings.
            if (key.Kind != MetricKind.StandardSaved)
                throw new ArgumentException($"{nameof(key)}.{nameof(key.Kind)} != {nameof(MetricKind)}.{nameof(MetricKind.StandardSaved)}");

            var metric = key.ObjectMetadata;
            var standardKey = (StandardMetric)key.Metric;

            var table = new SqlTable(metric.DbName, null) { AliasPrefix = standardKey.TableName };

            // Without a time column a default time expression is used, and it is then kept out of
            // GROUP BY at the check below.
            var time = metric.Time != null ? QueryExtensions.CreateColumn(table, metric.Time) : QueryExtensions.GetDefaultTimeExpression();
            var dimensions = key.DimensionExpressions(table);
            var drillDowns = GetDrillDownExpressions(key, dimensions, time);
            var columns = drillDowns.Values.Expressions().ToList();

            var initialInterval = standardKey.StorageSettings.Granulation.InitialInterval;

            var useTimeInGroupBy = true;
            var freq = QueryExtensions.Frequency(key);
            // This is true when no frequency is set or the frequency is coarser than the storage
            // interval. For example, with an interval of 1 and a frequency of 60 in the same
            // units, 60 > 1 is true. Grouping is then still required only if the drill-downs plus
            // a time drill-down at the storage interval call for it.
            var isStorageTimeLessThanFreq = !freq.HasValue || freq.Value > initialInterval;
            if (isStorageTimeLessThanFreq)
                useTimeInGroupBy
                    = key.DrillDowns.Append(new ColumnTimeDrillDown(initialInterval)).ToList().IsGroupingRequired(dimensions.Keys, initialInterval);

            // Process drill-downs, and drill-downs that IsShouldGroupMetricByTimeDrilldown
            // rejects, stay out of GROUP BY. Without grouping the list is empty and rows are read
            // raw.
            var groupColumns = useTimeInGroupBy
                ? drillDowns.Where(item => !item.Key.Key.IsProcess && IsShouldGroupMetricByTimeDrilldown(metric, item.Key.Key))
                    .Select(item => item.Value.Expression)
                    .ToList()
                : new List<ISqlExpression>();
            // The raw time column is grouped so that rows at different stored timestamps stay
            // separate under a coarser frequency.
            if (useTimeInGroupBy && isStorageTimeLessThanFreq && metric.Time != null)
                groupColumns.Add(time.Expression);

            var value = QueryExtensions.CreateColumn(table, metric.Value);
            var weight = metric.Weight != null ? QueryExtensions.CreateColumn(table, metric.Weight) : null;
            // With grouping, the value and weight are aggregated by key.GroupResult. Otherwise
            // they stay plain columns.
            var groupingResult = useTimeInGroupBy ? key.GroupResult(value, weight) : new GroupingResult(value, weight);
            var select = new SqlSelect(table, columns, groupColumns);
            groupingResult.ApplyGroupResult(select);

            var query = new MetricQuery(select, groupingResult.Result, groupingResult.Weight, time, drillDowns, dimensions);

            // Filters go in before processes. ApplyProcesses may return a different query object,
            // so its result replaces query.
            ApplyFilters(key, query);
            query = ApplyProcesses(key, query);
            return query;
        }

        /// <summary>
        /// Строит запрос для группировки по времени назначена первое или последнее главное значение.
        /// </summary>
        private MetricQuery BuildSpecialTimeAggregationFirstLastTop(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // .Value assumes a by-time aggregation; BuildSpecialTimeAggregation checks HasValue
            // before any call reaches here.
            var firstLast = key.ObjectMetadata.ByTimeAggregation.Value;
            if (!FirstLastHelper.IsFirstLast(firstLast))
                return null;
            var subQuery = BuildSpecialTimeInnterQuery(key);
            var select = subQuery.Select;
            // Sorting by time in the direction FirstLastHelper picks for the aggregation, with one
            // record kept, leaves the first or last row. The inner select is changed in place.
            var sort = FirstLastHelper.Sort(subQuery.Time, firstLast);
            select.OrderItems.Add(sort);
            select.TopRecordsCount = 1;
            return subQuery;
        }

        /// <summary>
        /// Строит запрос для группировки по времени назначена первое или последнее главное значение с обощенным алгоритмом подтягивания значений.
        /// </summary>
        private MetricQuery BuildSpecialTimeAggregationFirstLastGeneral(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var firstLast = key.ObjectMetadata.ByTimeAggregation.Value;

            // Null here lets BuildSpecialTimeAggregation fall back to the top-one form or the
            // wrapped form.
            if (key.DrillDowns.Count == 0
                || !FirstLastHelper.IsFirstLast(firstLast)
                || Parameters.ConnectionInformation.DatabaseType == EDatabaseType.Access)
                return null;

            var inner = BuildSpecialTimeInnterQuery(key);
            var select = inner.Select;
            var result = inner.Result.AliasTyped(select);
            var innerDrillDowns = inner.DrillDowns.Values;
            // The first/last value is computed over the inner select from its result, drill-down
            // and time expressions.
            var getFirstOrLast = FirstLastHelper.GetResultGenereal(select, result, innerDrillDowns, inner.Time, firstLast);
            var drillDowns = inner.DrillDowns.Alias(select).ToDrillDownDictionary();
            var columns = drillDowns.Values.Expressions().Prepend(getFirstOrLast.Expression);
            // Without required grouping the outer select has no GROUP BY.
            var groups = key.IsGroupingRequired() ? drillDowns.Values.Expressions() : null;
            var selectQq = new SqlSelect(select, columns, groups);
            var dimensions = inner.Dimensions.Alias(select);
            var time = inner.Time.Alias(null);
            // A first/last result carries no weight.
            return new MetricQuery(selectQq, getFirstOrLast, null, time, drillDowns, dimensions);
        }

        /// <summary>
        /// Генерируем подзапрос для получения данных групировки по времени назначена первое или последнее главное значение в выражение для подзапроса.
        /// </summary>
        private ITypedExpression<ISqlExpression> GetFirstLastInlineExpression(MetricResultKey key, DrillDownDictionary<ITypedExpression<ISqlExpression>> drilldowns)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));

            // The top-one query is cut down to its single result column so that it can be used as
            // a scalar subquery.
            var inner = BuildSpecialTimeAggregationFirstLastTop(key);
            inner.Select.Columns.Clear();
            inner.Select.Columns.Add(inner.Result.Expression);

            // Each inner drill-down is equated with the matching outer drill-down, which ties the
            // subquery to the current outer row.
            var andList = drilldowns
                .Select(item => new { item, left = inner.DrillDowns[item.Key].Expression })
                .Select(a => MakeEquals(a.item.Key.Key, a.left, a.item.Value.Expression));
            inner.Select.AddWhere(andList);
            // The subquery is bracketed and typed with the result type so that it can stand as a
            // column expression.
            return TypedExpression.Typed<SqlMathExpression>(SqlExtensions.Math(SqlOperator.LeftBracket, inner.Select, SqlOperator.RightBracket), inner.Result.Type);
        }

        /// <summary>
        /// Получить запрос к таблице перевода.
        /// </summary>
        /// <param name="column">Колонка.</param>
        /// <param name="resultKey">Ключ метрики.</param>
        /// <returns>Запрос.</returns>
        private ITranslationQuery<ISqlQuery> GetTranslationTableQuery(ReaderColumn column, MetricResultKey resultKey = null)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));
            if (!column.HasTranslation())
                throw new ArgumentException($@"!{nameof(column)}.{nameof(QueryExtensions.HasTranslation)}()", nameof(column));

            // The query builder is chosen by translation source; any unknown source throws.
            switch (column.Translation.Source)
            {
                case TranslationSource.TranslationTable:
                    return GetTranslationTableQuery(column.Translation);
                case TranslationSource.SwimlaneGroups:
                    return GetSwimlaneGroupsTranslationTable(column.Translation, resultKey);
                case TranslationSource.InstanceFilter:
                    return GetInstanceFiltersTranslationTable(column.Translation, resultKey);
                case TranslationSource.Olap:
                    return GetOlapTranslationQuery(column.Name, column.Translation);
                default:
                    throw TranslationOptions.UnsupportedSource(column.Translation);
            }
        }

        /// <summary>
        /// Получает запрос к таблице перевода.
        /// </summary>
        /// <param name="options">Параметры запроса к таблице перевода.</param>
        /// <returns>Запрос к таблице перевода.</returns>
        private ITranslationQuery<ISqlQuery> GetTranslationTableQuery(TranslationOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var objectId = options.ObjectId;

            // A cache hit returns a copy, so caller changes don't reach the cached query.
            if (TranslationTableQueries.TryGetValue(objectId, out var cachedQuery))
                return cachedQuery.CreateCopy();

            TranslationTableQuery result;

            var translationTable = Project.TranslationTables[objectId];
            var source = new TranslationTableQuery(translationTable, Parameters.Locale);
            // User filters are built only when some translation item has a filter; otherwise the
            // list is null.
            var filtersList = translationTable.Items.Any(item => item.Filter != null)
                ? Parameters.UserFilters.GetSqlOperands(translationTable.Dimensions(), item => source.Fields[item.Key].Expression,
                    Parameters.ConnectionInformation.DatabaseType).ToList()
                : null;

            // A translation used one time with filters gets them applied directly and is returned
            // wrapped, without caching or a generated table.
            if (SingleTimeUsedTranslations.Contains(options) && filtersList?.Count > 0)
            {
                source.Query.Where.AndAdd(filtersList);
                var selectWithFilter = new SqlSelect(source.Query);
                var valueWithFilter = source.Value.Alias(source.Query);
                var translationWithFilter = source.Translation.Alias(source.Query);
                var fieldsWithFilter = source.Fields.Select(item => Pair.Create<string, ExpressionIndex>(item.Key, item.Value.Alias(source.Query)))
                    .ToOrderedDictionary();
                return new TranslationQueryWrap(source.Metadata.ObjectId, source.Query, valueWithFilter, translationWithFilter, fieldsWithFilter);
            }

            // With no filters, the source query itself is cached and returned.
            if (filtersList == null || filtersList.Count == 0)
            {
                result = source;
            }
            else
            {
                // Filtered translations are recorded under a generated table name. The dictionary
                // Add throws if these options were already recorded.
                source.Query.Where.AndAdd(filtersList);

                var translationTableResult
                    = new TranslationTableResult(QueryExtensions.GenerateTableName(Parameters, translationTable.DBName), source);
                ((IDictionary<TranslationOptions, TranslationTableResult>)TranslationTableResults).Add(options, translationTableResult);

                result = TranslationTableQuery.Wrap(source.Metadata, translationTableResult.Table, translationTableResult.Fields, source.Queries);
            }

            // The cache miss above means objectId is absent here. The first caller receives the
            // cached instance itself, not a copy.
            TranslationTableQueries.Add(objectId, result);
            return result;
        }

        #endregion
    }
}
