/*
 * Builds the level-dependent parts of a record query: it turns drill-downs into cumulative levels,
 * decides for each level whether the SQL runs as one query, as a paged on-demand query, as a base
 * on-demand query or as a custom query, and applies process filters and paging to the generated
 * selects. GetQueryType relies on CanDoOnDemandSingleQuery, and HasFullResult calls GetQueryType
 * for every level, plus the total level and the row-count level. ApplyPaging either sets offset
 * and limit directly or wraps the query and filters it on a ROW_NUMBER column. The first/last
 * label generator adds columns to the base select as a side effect each time it is called.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using KPITypeData = IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        #region Private Methods

        /// <summary>
        /// Adds each registered process result's filtering to the select, using only record items
        /// for which getColumn returns a column.
        /// </summary>
        private void ApplyProcessFilter(SqlSelect select, Func<string, ISqlExpression> getColumn, ReaderParameters parameters, ConnectionInformation connectionInformation, IBaseQuery query)
        {
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (getColumn == null)
            {
                throw new ArgumentNullException(nameof(getColumn));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Nothing is added when no process results exist, or when ShouldApplyExternalFilters
            // returns true for this query.
            if (!ProcessResults.Instances.Any() || ShouldApplyExternalFilters(parameters, connectionInformation, query))
            {
                return;
            }

            var dimensions = Record.Dimensions();

            // Items with no column in this select are dropped, so the processes only see
            // dimensions that are present here. ToDictionary throws if two items share an id.
            var fullDimensions = Record
                .Items
                .Select(item => new { item, column = getColumn(item.Id) })
                .Where(a => a.column != null)
                .Select(a => new { a, metadata = dimensions[a.item.Id] })
                .ToDictionary(a => a.a.item.Id, a => TypedExpression.Typed(a.a.column, a.metadata.Type));

            foreach (var processResult in ProcessResults.Instances)
            {
                // The builder is looked up with the same key as its process result, so every
                // result key must also exist in Builders.
                ProcessResults.Builders[processResult.Key].ApplyProcesses(select, processResult.Value, fullDimensions, dimensions, false);
            }
        }

        /// <summary>
        /// Pairs each item that has a filter with the user filter values matched by that filter's
        /// id or name; items whose key lookup returns null are skipped. The sequence is lazy, so
        /// parameters are read only when it is enumerated.
        /// </summary>
        private static IEnumerable<KeyValuePair<DimensionItem, IReadOnlyCollection<string>>> FindUserFilters(IDimensionItemsHolder itemsHolder, ReaderParameters parameters)
        {
            if (itemsHolder == null)
            {
                throw new ArgumentNullException(nameof(itemsHolder));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            return itemsHolder
                .Items
                .Where(item => item.Filter != null)
                .Select(item => new { item, key = parameters.UserFilters.FindUserFilterKey(item.Filter.Id, item.Filter.Name) })
                .Where(a => a.key != null)
                .Select(a => new { item = a, filter = parameters.UserFilters.FindUserFilter(a.key.Value) })
                .Select(a => Pair.Create(a.item.item, a.filter));
        }

        /// <summary>
        /// Splits drill-downs into cumulative levels. For example, drill-down levels 0,0,1,2 give
        /// three levels: [0,0], [0,0,1] and [0,0,1,2]. Each level gets the series whose Level is at
        /// or below its own.
        /// </summary>
        private static IList<Level> GetLevels(ReaderParameters parameters, RecordDocument record, Func<Guid, TranslationTable> getTranslation)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (getTranslation == null)
            {
                throw new ArgumentNullException(nameof(getTranslation));
            }

            var sortedByLevel = parameters.DrillDowns.OrderBy(dd => dd.Level).ToList();

            var result = new List<Level>();

            void AddToResult(IList<ColumnDrillDown> drildowns, ICollection<ColumnAggregation> series)
            {
                // Record display goes only to the level that reaches the deepest drill-down, or to
                // the single level when there are no drill-downs.
                var hasRecordDisplay = parameters.DisplayRecordsOnLatestLevel && (sortedByLevel.Count == 0 || drildowns.Count != 0 && drildowns.Max(item => item.Level) == sortedByLevel[sortedByLevel.Count - 1].Level);
                // Paging goes only to the level that ends at the shallowest drill-down level,
                // which is the first one built. Because the lists are cumulative and sorted, their
                // last item holds the level's maximum.
                var pagging = !parameters.Paging.IsEmpty && (sortedByLevel.Count == 0 || drildowns.Count != 0 && drildowns[drildowns.Count - 1].Level == sortedByLevel[0].Level);
                var level = Level.Create(drildowns, series, record, hasRecordDisplay, pagging, parameters, getTranslation);

                result.Add(level);
            }
           
            // With no drill-downs, or with every drill-down on one level, a single level gets all
            // drill-downs and all results.
            if (parameters.DrillDowns.Count == 0 || sortedByLevel[0].Level == sortedByLevel[sortedByLevel.Count - 1].Level)
            {
                AddToResult(parameters.DrillDowns, parameters.Results);
            }
            else
            {
                for (var index = 0; index < sortedByLevel.Count;)
                {
                    var level = sortedByLevel[index].Level;

                    var drildowns = new List<ColumnDrillDown>();
                    
                    // Always starts from zero, so each level also keeps every shallower
                    // drill-down.
                    for (var end = 0; end < sortedByLevel.Count && sortedByLevel[end].Level <= level; ++end)
                    {
                        drildowns.Add(sortedByLevel[end]);
                    }

                    var series = parameters.Results.Where(s => s.Level <= level).ToList();

                    AddToResult(drildowns, series);

                    // The cumulative list's length is the index of the first deeper drill-down. In
                    // the 0,0,1,2 example, index goes 0, 2, 3 and then 4, which ends the loop.
                    index = drildowns.Count;
                }
            }

            return result;
        }

        private Level GetTotalLevel()
        {
            // No total level is built unless some visible, non-fake, aggregated series rolls up by
            // something other than the last value.
            if (!Parameters
                .Results
                .Where(item => item.Visible && !item.Fake && item.HasAggregation())
                .Where(item => item.RollUpMethod.RollUpType != KPITypeData.EStatementType.LASTFunctionForEvent)
                .Select(item => 1)
                .Any())
            {
                return null;
            }

            // The total level gets no drill-downs, so it aggregates over all rows. Drill-downs
            // that have translations are passed separately, and translation-table series are left
            // out.
            var tt = Parameters
                    .DrillDowns
                    .Where(item => item.HasTranslation())
                    .ToList();

            return Level
                .Create(new ColumnDrillDown[0], Parameters.Results.Where(item => !item.IsTranslationTable()), Record, false, false, Parameters, GetTranslation, tt);
        }

        private TranslationTable GetTranslation(Guid id)
        {
            return Project.TranslationTables[id, null];
        }

        /// <summary>
        /// The checks run in order. An on-demand record with a custom query is Custom. Otherwise, a
        /// level that cannot run as a single query is OnDemandBase when a full result is needed or
        /// on-demand paging is impossible, and OnDemandPagging otherwise. All other levels are
        /// Intrernal.
        /// </summary>
        private EQueryType GetQueryType(Level level, bool hasFullResult = false)
        {
            if (level == null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            if (Record.IsOnDemand() && (Record.UseCustomQuery() || Record.HasCustomQueries()))
            {
                return EQueryType.Custom;
            }

            if (!CanDoOnDemandSingleQuery(level))
            {
                if (hasFullResult || !CanApplyPaggingForOnDemand(level))
                {
                    return EQueryType.OnDemandBase;
                }

                return EQueryType.OnDemandPagging;
            }

            return EQueryType.Intrernal;
        }

        private AggregateQuery ApplyPaging(AggregateQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Levels without the paging flag are returned untouched.
            if (!query.Level.Pagging)
            {
                return query;
            }

            SqlFunction totalRowCountFunction = null;

            // For paged on-demand queries the dialect comes from the on-demand connection;
            // otherwise it comes from the result connection.
            var ondemandDatabaseType = query.Context.Type == EQueryType.OnDemandPagging ? query.Context.OnDemandConnection.DatabaseType : query.Context.ResultConnection.DatabaseType;

            // The count column is put first, and it stays even when paging parameters turn out to
            // be empty.
            if (query.Context.CalcultateTotalAmountInPlace)
            {
                totalRowCountFunction = SqlExtensions.One.Count(false, SqlExtensions.One);
                query.Select.Columns.Insert(0, totalRowCountFunction);
            }

            if (Parameters.Paging.IsEmpty)
            {
                return query;
            }

            var startIndex = Parameters.Paging.StartIndex;
            var endIndex = Parameters.Paging.EndIndex;

            // PostgreSQL selects are paged by setting the start record and the size directly, with
            // no wrapping.
            if (((ondemandDatabaseType == EDatabaseType.PostgreSQL) && !query.IsOnDemandPagging()) 
                || ((query.Context.OnDemandConnection != null) && (query.Context.OnDemandConnection.DatabaseType == EDatabaseType.PostgreSQL) && query.IsOnDemandPagging() ))
            {
                query.Select.StartFromRecord = startIndex;
                query.Select.TopRecordsCount = Parameters.Paging.Size;
                return query;
            }

            // A first page without a count only needs a row cap. A negative TopRecordsCount means
            // no cap yet, so an existing 50 with size 20 gives 20, and -1 gives 20.
            if (Parameters.Paging.IsFirst && totalRowCountFunction == null)
            {
                query.Select.TopRecordsCount = query.Select.TopRecordsCount < 0 ? Parameters.Paging.Size : Math.Min(query.Select.TopRecordsCount, Parameters.Paging.Size);
                return query;
            }

            var orderByItems = GetOrderBy(query);

            // ROW_NUMBER needs an ORDER BY. When there is none, ordering by a constant is used,
            // written as a subselect except on MySql5.
            if (orderByItems.Count == 0)
            {
                orderByItems.Add(new SqlOrderBy(ondemandDatabaseType != EDatabaseType.MySql5
                    ? (ISqlExpression)new SqlSelect(columns: new[] { SqlExtensions.One })
                    : SqlExtensions.One, SqlOrderByDirection.Ascending));
            }

            // The row number can only be filtered from an outer select, so the query is wrapped,
            // and the count column is referenced again from the inner select.
            var wrappedLevel = query.Wrap();

            if (totalRowCountFunction != null)
            {
                wrappedLevel.Select.Columns.Insert(0, totalRowCountFunction.Reference(query.Select));
            }

            var rowNumber = SqlExtensions.RowNumber(orderByItems);

            query.Select.AddColumn(rowNumber);

            // Paging indexes start at zero, while ROW_NUMBER starts at one. StartIndex 20 with
            // EndIndex 39 gives BETWEEN 21 AND 40.
            var rowNumberBetween = SqlOperator.GetBetween(rowNumber.Reference(query.Select),
                    new SqlConstant(startIndex + 1), new SqlConstant(endIndex + 1)).ToSqlMath();

            wrappedLevel.Select.AddWhere(rowNumberBetween);

            return wrappedLevel;
        }

        /// <summary>
        /// For a series with no dimension whose aggregation is NumberFunctionForEvent, returns a
        /// constant to aggregate over: one for record queries, star otherwise. Any other series
        /// gets null.
        /// </summary>
        private static ITypedExpression<ISqlExpression> GetSpecialDimension(Series series, Boolean toRecord)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (!series.HasDimension && series.HasAggregation && series.Aggregation == KPITypeData.EStatementType.NumberFunctionForEvent)
            {
                return TypedExpression.Create(toRecord ? SqlExtensions.One : SqlConstant.Star, ETypeKind.Float);
            }
            
            return null;
        }

        private static Func<String, KPITypeData.EStatementType, ITypedExpression<ISqlExpression>> GetFirstLastLabelGenerator(IBaseQuery baseQuery)
        {
            if (baseQuery == null)
            {
                throw new ArgumentNullException(nameof(baseQuery));
            }

            // The partition columns are computed once from the drill-down items that have a
            // dimension, and they are shared by every later call.
            var partitionBy = baseQuery
                .Level
                .Where(item => item.IsDrillDown && item.HasDimension)
                .Select(item => baseQuery.Dimension(item.Value))
                .ToList();

            // Each call adds a label column to baseQuery.Select and returns an alias to it, so
            // calling twice for the same item adds two columns.
            return (item, statementType) =>
            {
                var dimensionExpression = baseQuery.Dimension(item);

                var sqlServerSourceLabel = FirstLastHelper.GetSqlServerSourceLabel(partitionBy, dimensionExpression, statementType.ToAggregationKind());

                baseQuery.Select.AddColumn(sqlServerSourceLabel.Expression);

                return TypedExpression.Alias(sqlServerSourceLabel, baseQuery.Select);
            };
        }

        /// <summary>
        /// True when the total level cannot run as a single query, or when any level, including the
        /// row-count level in CustomQuery mode, needs OnDemandBase.
        /// </summary>
        private Boolean HasFullResult(IEnumerable<Level> levels)
        {
            if (levels == null)
            {
                throw new ArgumentNullException(nameof(levels));
            }

            if(Parameters.CalculateRowCountMode == CalculateRowCountMode.CustomQuery)
            {
                if(Parameters.IsCalculateRowCountSupported())
                {
                    levels = levels.Append(GetRowsCountLevel());
                }
            }

            var totalLevel = Parameters.CalculateTotals ? GetTotalLevel() : null;

            return totalLevel != null && !CanDoOnDemandSingleQuery(totalLevel) || levels.Any(level => GetQueryType(level) == EQueryType.OnDemandBase);
        }

        private Boolean CanDoOnDemandSingleQuery(Level level)
        {
            if (level == null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            // R functions, or an optimization mode of None, always rule out a single query.
            if (HasRFunctions || Parameters.SingleQueryOptimizationMode == SingleQueryOptimizationMode.None)
            {
                return false;
            }

            var connection = Parameters.ConnectionInformation;

            // On-demand records are checked against their on-demand connection; other records use
            // the reader's connection.
            var context = Record.IsOnDemand() ? Record.GetOnDemandConnection(connection, OnDemandTables) : connection;

            if (Record.IsInternal(connection) || (String.IsNullOrEmpty(Record.CustomQuery()) && connection.CanMakeSingleQuery(context)))
            {
                return true;
            }

            // Data loads that the connection cannot run as one query are rejected, and so is any
            // on-demand database type that HasSingleQuerySupport does not list.
            if (IsDataLoad && !connection.CanMakeSingleQuery(context) || !HasSingleQuerySupport(Record.GetOnDemandConnection(connection, OnDemandTables).DatabaseType))
            {
                return false;
            }

            // Translations among the level's additional includes, or a primary translation
            // dependency, rule out a single query.
            if (level.GetIncludeAdditional().Where(item => item.HasTranslation).Select(item => 1).Any())
            {
                return false;
            }

            return !HasPrimaryTranslationDependency(level);
        }

        /// <summary>
        /// Only Oracle, PostgreSQL and MySql5 are accepted here.
        /// </summary>
        private static Boolean HasSingleQuerySupport(EDatabaseType databaseType)
        {
            return databaseType == EDatabaseType.Oracle ||
                   databaseType == EDatabaseType.PostgreSQL ||
                   databaseType == EDatabaseType.MySql5;
        }
        #endregion
    }
}
