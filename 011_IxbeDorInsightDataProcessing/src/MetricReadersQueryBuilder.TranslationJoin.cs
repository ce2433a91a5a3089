/*
 * Builds the SQL join that attaches a translation table to a drill-down query by matching the
 * drill-down's values against the table's value column, with both sides converted to one shared
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        private sealed partial class DrillDownJoinScope
        {
            public JoinResult joinResult;
            public MetricReadersQueryBuilder builder;

            internal SqlJoin? JoinTranslatedQuery(ITranslationQuery<ISqlQuery> table, ColumnDrillDown drilldown, IEnumerable<ITypedExpression<ISqlExpression>> columns)
            {
                // When the table is already the translation behind the current join result, there
                // is nothing to join, so null is returned.
                if (joinResult != null && table == joinResult.Translation)
                {
                    return null;
                }

                var cols = columns.ToList();
                // The key type is the common result type of all column types plus the table's
                // value type, so both sides of the equality compare as one type.
                var keyType = MetadataType.ResultOf(TypedExpression.Types(cols).Append(table.Value.Type));
                // Without a prior join result the given columns are matched; otherwise the already
                // joined expression for this drill-down is matched.
                var selector = ((joinResult == null) ? cols.AsEnumerable() : new[] { joinResult.DrillDowns[drilldown] }).AsType(keyType);
                var key = table.Value.AsType(keyType);

                var eq = builder.MakeEquals(drilldown.Key, selector.Coalesce(), key);
                // A right outer join is used only for the first join when all dimension values
                // should be shown; in every other case it is a left outer join.
                var joinType = !(joinResult == null && builder.IsShowAllDimensionValues(drilldown)) ? SqlJoinType.LeftOuter : SqlJoinType.RightOuter;
                return new SqlJoin(joinType, table.Source, eq);
            }
        }
    }
}
