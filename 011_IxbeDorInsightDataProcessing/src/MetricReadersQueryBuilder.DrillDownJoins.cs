using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

using static IxbeDor.Insight.Common.Pair;
using static IxbeDor.Insight.DataProcessing.SqlExtensions;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Builds, per requested drill-down, its join, key expression and display-name expression
        /// from the drill-down columns of every result; joinResult may be null.
        /// </summary>
        private DrillDownReadOnlyDictionary<JoinedDrillDownExpression>
            GetJoinedDrillDownExpressions(IEnumerable<MetricResult> results,
                                          IEnumerable<ColumnDrillDown> drilldowns,
                                          JoinResult joinResult = null)
        {
            // Both sequences are required; an empty one yields an empty dictionary.
            if (results == null) { throw new ArgumentNullException(nameof(results)); }
            if (drilldowns == null) { throw new ArgumentNullException(nameof(drilldowns)); }

            // The inner join keeps only drill-downs that appear in some result, so a requested
            // drill-down no result carries gets no entry; columns from several results for one
            // drill-down are merged into one group.
            return DrillDownCollections.CreateReadOnlyDictionary(
                from result in results
                from item in result.DrillDowns
                join drilldown in drilldowns on item.Key equals drilldown
                group item.Value by drilldown into grp
                orderby GetDrillDownOrder(grp, joinResult)
                let columns = grp.ToList()
                let drilldown = grp.Key
                let table = GetDrillDownTable(drilldown, joinResult)
                let tableExpr = table == null ? null : TypedExpression.AsSimple(table.Value)
                let identifiers = (tableExpr == null ? columns : columns.Prepend(tableExpr)).ToList()
                let joinExpr = GetDrillDownJoinExpression(drilldown, tableExpr, joinResult)
                let untyped = joinExpr == null ? identifiers : identifiers.Prepend(joinExpr)
                let typed = GetTypedExpressions(untyped)
                let id = TypedExpression.Typed<ISqlExpression>(SqlExtensions.Coalesce(typed.Item1), typed.Item2)
                let names = table != null
                                ? identifiers.Select(identifier => GetDrillDownName(identifier, table))
                                             .Prepend<ISqlExpression>(table.Translation.Expression)
                                : null
                let name = names != null
                               ? TypedExpression.Typed<ISqlExpression>(SqlExtensions.Coalesce(names), table.Translation.Type)
                               : null
                let drillJoin = CreateDrillDownJoin(table, drilldown, columns, joinResult)
                let expr = new JoinedDrillDownExpression(id, name, table, drillJoin)
                select Pair.Create(drilldown, expr),
                0);
        }

        /// <summary>
        /// Drill-downs are placed in the order of the requested drill-downs.
        /// </summary>
        private int GetDrillDownOrder(IGrouping<ColumnDrillDown, ITypedExpression<SqlColumn>> drilldown, JoinResult joinResult)
        {
            if (drilldown == null) { throw new ArgumentNullException(nameof(drilldown)); }

            return OrderByDrillDownSelector(drilldown.Key);
        }

        /// <summary>
        /// The translation table joined for the drill-down: the one the join result was built
        /// from when it has the same key, otherwise the drill-down's own; null without a
        /// translation.
        /// </summary>
        private ITranslationQuery<ISqlQuery> GetDrillDownTable(ColumnDrillDown drilldown, JoinResult joinResult)
        {
            return new TranslationQueryScope { joinResult = joinResult, builder = this }.GetTranslationQuery(drilldown);
        }

        /// <summary>
        /// The drill-down's expression in the join result, which comes first in the drill-down's
        /// coalesce; null when there is no join result or it has no such drill-down.
        /// </summary>
        private static ITypedExpression<ISqlExpression> GetDrillDownJoinExpression(ColumnDrillDown drilldown, ITypedExpression<ISqlExpression> tableExpression, JoinResult joinResult)
        {
            if (drilldown == null) { throw new ArgumentNullException(nameof(drilldown)); }

            if (joinResult == null || !joinResult.DrillDowns.TryGetValue(drilldown, out var expression))
            {
                return null;
            }

            // The translation table's own value is already among the identifiers.
            return tableExpression != null && Equals(expression.Expression, tableExpression.Expression) ? null : expression;
        }

        /// <summary>
        /// The name shown for a value the translation table does not hold: the value itself, in
        /// the type of the translated names.
        /// </summary>
        private static ISqlExpression GetDrillDownName(ITypedExpression<ISqlExpression> identifier, ITranslationQuery<ISqlQuery> table)
        {
            if (identifier == null) { throw new ArgumentNullException(nameof(identifier)); }
            if (table == null) { throw new ArgumentNullException(nameof(table)); }

            return Equals(identifier.Type?.Kind, table.Translation.Type?.Kind)
                ? identifier.Expression
                : SqlExtensions.ToType(identifier.Expression, table.Translation.Type.Kind);
        }

        /// <summary>
        /// Joins the drill-down's translation table on the drill-down columns of the results;
        /// null without a table or when the table is the one the join result was built from.
        /// </summary>
        private SqlJoin CreateDrillDownJoin(ITranslationQuery<ISqlQuery> table, ColumnDrillDown drilldown, IEnumerable<ITypedExpression<ISqlExpression>> columns, JoinResult joinResult)
        {
            return table == null ? null : new DrillDownJoinScope { joinResult = joinResult, builder = this }.JoinTranslatedQuery(table, drilldown, columns);
        }
    }
}
