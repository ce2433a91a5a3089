/*
 * Combines several metric results into one SQL SELECT by joining each result's table against a
 * shared source of drilldown values. JoinResults picks the simplest plan that works: a plain cross
 * join, one conditioned result as the base, or a drilldown source that conditioned results are
 * left-joined to. That source is either a translation-table query or a generated drilldown table
 * built by CreateDrillDownsResult and its helpers. Generated tables are cached in DrillDownQueries
 * by DrillDownTableKey, so an identical request reuses the earlier table instead of building
 * another.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using DataBaseManager;
    using DataDefs;
    using DBCore.SqlLayer;
    using Processes;

    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Returns the combined select together with the drilldown columns it exposes, any new
        /// drilldown tables that must be created first, and the translation table used. An empty
        /// results sequence throws ArgumentException.
        /// </summary>
        private JoinResult JoinResults(IEnumerable<MetricResult> results, IEnumerable<ColumnDrillDown> drilldowns,
            bool showNullValues = false, MetricResultKey resultKey = null)
        {
            if (results == null)
                throw new ArgumentNullException(nameof(results));
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));

            // Materialised once because the results are scanned several times and indexed below.
            var resultList = results.ToList();
            if (resultList.Count == 0)
                throw new ArgumentException("No results.", nameof(results));

            // Keeps only requested drilldowns that at least one result's key carries. The
            // Aggregate cannot fail on an empty sequence, since emptiness was rejected above.
            var drilldownsList = drilldowns.Intersect(resultList.Select(item => item.Key.DrillDowns.AsEnumerable())
                .Aggregate(Enumerable.Union)).ToList();
            IEnumerable<SqlJoin> CrossJoinResults(IEnumerable<MetricResult> source) =>
                source.Select(item => SqlJoin.Cross(item.Table));

            // A result counts as conditioned when any drilldown has a value; the second list is
            // the exact complement, so every result lands in exactly one of the two lists.
            var withConditions = resultList.FindAll(item =>
                item.DrillDowns.Any(col => col.Value != null));
            var withoutConditions = resultList.FindAll(item =>
                item.DrillDowns.All(col => col.Value == null));
            // Null filtering is dropped only when null values are wanted and some result actually
            // has drilldown columns to show them for.
            var filterWithoutNulls = !(showNullValues && Sequence.Any(withConditions));
                
            // With no shared drilldowns there is nothing to match on. The first result becomes the
            // FROM table and the others are cross joined, which suits single-row results.
            if (!Sequence.Any(drilldownsList) && filterWithoutNulls)
            {
                var crossJoins = CrossJoinResults(resultList.Skip(1));
                return JoinResult.Create(new SqlSelect(resultList[0].Table, null, null, crossJoins));
            }

            // A single conditioned result already holds every drilldown value. It becomes the
            // base, and unconditioned results are cross joined to it, so no drilldown table is
            // needed.
            if (withConditions.Count == 1 && !showNullValues)
            {
                var resultJoins = CrossJoinResults(withoutConditions);
                var result = withConditions[0];
                return JoinResult.Create(new SqlSelect(result.Table, null, null, resultJoins), result.DrillDowns.AsSimple());
            }

            // Collects drilldown tables the caller must create before running the returned select.
            var outerResults = new List<IQueryResult<ISqlQuery>>(1);
            var filterDrillDown = this.Parameters.DrillDownFilterDrillDown();
            
            DrillDownTableValue value;
            // A lone translated drilldown can use its translation query directly as the source
            // instead of building a drilldown table.
            if (CanOptimizeJoinWithTranslationTable(drilldownsList, filterDrillDown))
            {
                var drillDown = drilldownsList.Single();
                var translation = GetTranslationTableQuery(drillDown, resultKey);
                value = DrillDownTableValue.Create(translation, drillDown);
            }
            else
            {
                // The key captures everything that shapes the drilldown table. Equal keys reuse
                // the cached table, and only a newly built one is added to outerResults.
                var key = new DrillDownTableKey(drilldownsList, withConditions, showNullValues, filterDrillDown);
                if (!DrillDownQueries.TryGetValue(key, out value))
                {
                    var drillDownsResult = CreateDrillDownsResult(key);
                    outerResults.Add(drillDownsResult);
                    value = DrillDownTableValue.Create(drillDownsResult);

                    DrillDownQueries.Add(key, value);
                }
            }
            
            // Each conditioned result is left joined to the source on the AND of its drilldown
            // equalities. OrderByDescending on a bool puts results with at least one condition
            // first, and the stable sort keeps input order within each group.
            var conditionJoins = withConditions
                .Select(item => new {item, conditions = GetConditions(item, value).ToList()})
                .OrderByDescending(item => item.conditions.Any())
                .Select(item => new
                {
                    item, 
                    condition = item.conditions.JoinMany(SqlExtensions.OpAnd).ToSqlMath()
                })
                .Select(item => SqlJoin.Left(item.item.item.Table, item.condition));

            // Unconditioned results carry no drilldown columns and are cross joined after the left
            // joins.
            var joinTerminals = CrossJoinResults(withoutConditions);

            var joins = conditionJoins.Concat(joinTerminals);
            var select = new SqlSelect(value.Source, null, null, joins);
            
            // Left-joined tables can miss rows, so once an outer join is present every drilldown
            // column is marked nullable.
            var dd = select.HasOuterJoins() ? value.DrillDowns.ChangeValue(item => item.WithNullable(true)) : value.DrillDowns;
            return JoinResult.Create(select, dd, outerResults, value.TranslationTable);
        }
        
        /// <summary>
        /// The ON part of a result's join to the drilldown source: each drilldown the result has a
        /// column for equals the source's column of that drilldown.
        /// </summary>
        private IEnumerable<ISqlOperand[]> GetConditions(MetricResult result, DrillDownTableValue source)
        {
            return result.DrillDowns
                .Where(column => column.Value != null && source.DrillDowns.ContainsKey(column.Key))
                .Select(column => GetEqualsCondition(column.Key.Key, source.DrillDowns[column.Key].Expression, column.Value.Expression));
        }

        /// <summary>
        /// Allows the translation shortcut only for exactly one drilldown that has a translation
        /// and is not the filter drilldown, compared by reference. Translation tables qualify only
        /// when not marked incomplete, swimlane groups and instance filters always qualify, and
        /// OLAP never does. Any other source throws.
        /// </summary>
        private bool CanOptimizeJoinWithTranslationTable(IReadOnlyCollection<ColumnDrillDown> drilldowns,
            ColumnDrillDown filter)
        {
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));
            if (drilldowns.Count != 1)
                return false;

            var drillDown = drilldowns.Single();
            if (!drillDown.HasTranslation() || ReferenceEquals(drillDown, filter))
                return false;

            switch (drillDown.Translation.Source)
            {
                case TranslationSource.TranslationTable:
                    return !this.Project.TranslationTables[drillDown.Translation.ObjectId].Incomplete;
                case TranslationSource.SwimlaneGroups:
                case TranslationSource.InstanceFilter:
                    return true;
                case TranslationSource.Olap:
                    return false;
                default:
                    throw TranslationOptions.UnsupportedSource(drillDown.Translation.Source);
            }
        }
        
        /// <summary>
        /// The drilldown key and the query parameters decide whether the equality is built as a
        /// null-matching equi-join.
        /// </summary>
        private ISqlExpression MakeEquals(DrillDownKey key, ISqlExpression left, ISqlExpression right)
        {
            var nullableJoins = key.UseNullableEquiJoin(this.Parameters);
            return QueryExtensions.MakeEquals(left, right, nullableJoins);
        }

        private ISqlOperand[] GetEqualsCondition(DrillDownKey key, ISqlExpression left, ISqlExpression right)
        {
            var nullableJoins = key.UseNullableEquiJoin(this.Parameters);
            return QueryExtensions.GetEqualsCondition(left, right, nullableJoins);
        }

        /// <summary>
        /// Generates a fresh table name for each new drilldown table. When null values are not
        /// shown, the table is just the drilldowns query for the key.
        /// </summary>
        private IDrillDownsResult<ISqlQuery> CreateDrillDownsResult(DrillDownTableKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var drillDownTable = this.Parameters.GenerateTableName(DrillDownsTablePrefix);
            // With null values shown, drilldowns that list all dimension values are read from
            // their translation queries. The remaining drilldowns are split by where they sit
            // relative to the last such drilldown.
            if (key.ShowNullValues)
            {
                var translations = new DrillDownDictionary<ITranslationQuery<ISqlQuery>>(key.DrillDowns.Count);
                var drillDownsWithTranslations = new List<ColumnDrillDown>(key.DrillDowns.Count);
                var drillDownsWithoutTranslations = new List<ColumnDrillDown>(key.DrillDowns.Count);
                // Any plain drilldowns that come before a show-all drilldown are moved to the
                // cross-joined group. Only plain drilldowns after the last show-all one stay
                // apart. Example: for [A plain, B show-all, C plain], A is cross joined with B's
                // translation, and C stays behind.
                foreach (var item in key.DrillDowns)
                {
                    if (IsShowAllDimensionValues(item))
                    {
                        var translationQuery = GetTranslationTableQuery(item);
                        translations.Add(item, translationQuery);

                        if (Sequence.Any(drillDownsWithoutTranslations))
                        {
                            drillDownsWithTranslations.AddRange(drillDownsWithoutTranslations);
                            drillDownsWithoutTranslations.Clear();
                        }
                    }
                    else
                    {
                        drillDownsWithoutTranslations.Add(item);
                    }
                }

                // Builds a separate drilldowns query for the plain drilldowns that get cross
                // joined, if there are any.
                var crossJoinQuery = Sequence.Any(drillDownsWithTranslations)
                    ? CreateDrillDownsQuery(key, drillDownsWithTranslations)
                    : null;
                DrillDownsQuery<SqlSelect> query;
                // Trailing plain drilldowns need the full drilldowns query for the key, merged
                // with the translations. Otherwise the translations and any cross join alone form
                // the table.
                if (Sequence.Any(drillDownsWithoutTranslations))
                {
                    var drillDownTableQuery = CreateDrillDownsQuery(key);
                    query = JoinTranslationsAndUnion(translations, crossJoinQuery, drillDownTableQuery);
                }
                else
                {
                    query = CreateDrillDownsTranslationsSelect(translations, crossJoinQuery, out var simple);
                }
                    
                // DISTINCT removes duplicate drilldown rows produced by cross joining translation
                // values.
                query.Query.Distinct = true;
                return new DrillDownsResult<SqlSelect>(drillDownTable, query);
            }
            else
            {
                var query = CreateDrillDownsQuery(key);
                return new DrillDownsResult<ISqlQuery>(drillDownTable, query);
            }
        }

        /// <summary>
        /// Needs at least one translation, or it throws ArgumentException. One translation with no
        /// cross join is returned as that translation's own query, reported through simple;
        /// otherwise a cross-join subquery is built.
        /// </summary>
        private static DrillDownsQuery<SqlSelect> CreateDrillDownsTranslationsSelect(
            IReadOnlyDictionary<ColumnDrillDown, ITranslationQuery<ISqlQuery>> translations,
            IDrillDownsQuery<ISqlQuery> crossJoin, out bool simple)
        {
            if (translations == null)
                throw new ArgumentNullException(nameof(translations));
            if (!Sequence.Any(translations))
                throw new ArgumentException(@"!translations.Any()", nameof(translations));
            simple = translations.Count == 1 && crossJoin == null;
            if (simple)
            {
                var pair = translations.Single();
                return pair.Value.CreateQuery(pair.Key);
            }

            return CreateCrossJoinSubQuery(translations, crossJoin);
        }
        
        /// <summary>
        /// The first translation's source is the FROM table and the others are cross joined to it,
        /// giving every combination of their values. The select lists one column per drilldown.
        /// </summary>
        private static DrillDownsQuery<SqlSelect> CreateCrossJoinSubQuery(
            IReadOnlyDictionary<ColumnDrillDown, ITranslationQuery<ISqlQuery>> translations,
            IDrillDownsQuery<ISqlQuery> query = null)
        {
            if (translations == null)
                throw new ArgumentNullException(nameof(translations));
            if (translations.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(translations), translations.Count,
                    @"translations.Count < 1");
            
            var joins = translations.Skip(1).Select(item => SqlJoin.Cross(item.Value.Source));
            var columns = translations.ChangeValueType(item => item.Value.Value.AsSimple()).ToDrillDownDictionary(0);
            if (query != null)
            {
                // The extra drilldowns query is cross joined as a subquery. Its columns are
                // re-aliased against that subquery, and its pending queries are passed on in the
                // result.
                joins = joins.Append(SqlJoin.Cross(query.Query));
                var aliases = query.DrillDowns.Alias(query.Query);
                columns.Add(aliases);
            }
            
            var first = translations.First();
            var select = new SqlSelect(first.Value.Source, columns.Values.Expressions(), null, joins);
            return new DrillDownsQuery<SqlSelect>(select, columns, query?.Queries);
        }
    }
}
