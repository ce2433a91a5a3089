using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.ComponentModel;
using IxbeDor.Insight.DataDefs.Groups;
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
                let drillJoin = CreateDrillDownJoin(table, id, joinResult)
                let expr = new JoinedDrillDownExpression(id, name, table, drillJoin)
                select Pair.Create(drilldown, expr),
                0);
        }
    }
}
