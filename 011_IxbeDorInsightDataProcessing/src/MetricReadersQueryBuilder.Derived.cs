/*
 * Builds the SQL query for a derived metric. Each child metric's result is fetched and the results
 * are joined on the requested drill-downs. The derived statement is then translated into one SQL
 * expression over the child expressions, and drill-down columns are merged across children. The
 * method uses the builder's Project and Parameters and hands the finished query to
 * CreateMetricResult.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        private MetricResult BuildDerived(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Each child key comes with the statement operands that refer to it, paired here with
            // that child's built result.
            var childItems = (from item in GetDerivedChildKeys(key)
                              select new {Operands = item.Value, Result = GetResult(item.Key)}).ToList();
            // The joined select becomes the derived query; the derived expression and drill-down
            // columns are added to it below.
            var derived = JoinResults(childItems.Select(item => item.Result), key.DrillDowns, false, key);
            var query = derived.Select;
            var metric = ((DerivedMetric) key.Metric);
            // One pair per operand, so a child read by two operands yields two pairs mapping each
            // operand id to the same child expression.
            var childResults = childItems.SelectMany(item => item.Operands, (item, operand) => Pair.Create(operand.Id, (ISqlCode) item.Result.Result.Expression))
                                         .ToList();
            var statement = DerivedStatementPreparer.Prepare(metric.Statement);
            // The visited statement is typed as the nullable form of the metric's result type.
            var expression = TypedExpression.Typed<ISqlExpression>(QueryStatementVisitor.VisitDerivedMetricStatement(Project, Parameters.Locale, statement, childResults, Parameters.ParameterValues),
                                                                   MetadataType.Nullable(metric.ResultType()));
            query.Columns.Add(expression.Expression);

            // With a translation present, a row is kept only if at least one child value is
            // non-null and the derived value is non-null.
            if (derived.Translation != null)
            {
                if (childItems.Any())
                {
                    // Builds "c1 IS NOT NULL OR c2 IS NOT NULL ..."; braces are requested only
                    // when there is exactly one child.
                    var derivedWhere = childItems.Select(item => new ISqlOperand[] {item.Result.Result.Expression, SqlExtensions.OpIsNotNull})
                                                 .JoinMany(SqlExtensions.OpOr)
                                                 .WithBraces(childItems.Count == 1);
                    query.Where.AndAdd(derivedWhere);
                }

                query.Where.AndAdd(new ISqlOperand[] {expression.Expression, SqlExtensions.OpIsNotNull});
            }

            // Left-joins each requested drill-down with the matching child columns. A dimension
            // drill-down is kept only if its DimensionId is also requested. For example, children
            // A and B both providing Region give COALESCE(a.Region, b.Region), and one provided by
            // no child becomes a typed NULL.
            var drillDowns = DrillDownCollections.AsReadOnly(
                DrillDownCollections.ToDrillDownDictionary(
                    from item in key.DrillDowns
                    join column in childItems.SelectMany(child => child.Result.DrillDowns, (child, drillDown) => drillDown) on item equals column.Key into columns
                    from pair in columns.DefaultIfEmpty(Pair.Create(item, (ITypedExpression<SqlColumn>) null))
                    let drilldownKey = pair.Key.Key
                    where !drilldownKey.IsDimension || key.DrillDowns.Contains(drilldownKey.DimensionId)
                    let type = DrillDownTypes.GetMetadataType(drilldownKey, key.ObjectMetadata.Dimensions)
                    group pair.Value ?? TypedExpression.Typed<ISqlExpression>(SqlExtensions.Null, type) by pair.Key
                    into grouped
                    orderby OrderByDrillDownSelector(grouped.Key)
                    let groupedExpressions = grouped.ToList()
                    let expr = SqlExtensions.Coalesce(TypedExpression.Expressions(groupedExpressions))
                    let exprType = MetadataType.ResultOf(TypedExpression.Types(groupedExpressions))
                    select Pair.Create(grouped.Key, TypedExpression.Typed<ISqlExpression>(expr, exprType))));
            // Drill-down columns follow the derived value column, in OrderByDrillDownSelector
            // order.
            query.Columns.AddRange(TypedExpression.Expressions(drillDowns.Values));

            return CreateMetricResult(key, new MetricQuery(query, expression, drillDowns, derived.Queries));
        }
    }
}
