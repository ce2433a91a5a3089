/*
 * Builds a SQL SELECT over a model's table from an object plan. It selects the plan's chosen
 * dimensions plus every non-dimension field, aggregating values and weights when grouping applies.
 * It then ANDs together a validity check, a time-range filter and one IN filter per plan
 * dimension. Grouping applies when the model has any field that is neither a dimension nor time
 * and the model is not complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class ObjectQueryBuilder
    {
        public ISqlQuery Build(ObjectPlan plan, ModelMetadata model, DateTimeRange? interval = null)
        {
            if (plan == null)         throw new ArgumentNullException(nameof(plan));
            if (model == null)        throw new ArgumentNullException(nameof(model));
            var table = new SqlTable(model.DbName);
            // Metrics are keyed by ObjectId.Name. ToDictionary throws on duplicate names, and the
            // lookup by field.Name below throws if a value field has no metric with that name.
            var metrics = model.Metrics.ToDictionary(item => item.ObjectId.Name);

            var applyGroupBy = model.Fields.Any(item => item.Metadata.Kind != DimensionPurpose.Dimension && item.Metadata.Kind != DimensionPurpose.Time) && !model.IsComplete;

            Func<DimensionMetadata, ITypedExpression<ISqlExpression>> expr = field =>
            {
                var k = table.CreateColumn(field);
                if (applyGroupBy)
                    switch (field.Kind)
                    {
                        case DimensionPurpose.Value:
                            var item = metrics[field.Name];
                            // The weight column is passed only for Average aggregation on a model
                            // with a weight; any other aggregation gets null.
                            var weighted = model.Weight != null && item.Aggregation == AggregationKind.Average
                                ? table.CreateColumn(model.Weight.Metadata) : null;
                            return QueryExtensions.GroupResult(item.Aggregation, k, weighted).Result;
                        case DimensionPurpose.Weight:
                            return QueryExtensions.GroupWeightedWeight(k);
                    }
                return k;
            };

            // Dimensions missing from the plan are dropped; time, value and weight fields are
            // always kept.
            var expressions = model.Fields.Select(item => new
                {metadata = item.Metadata, item})
                .Where(b => b.metadata.Kind != DimensionPurpose.Dimension || plan.Dimensions.Contains(b.metadata.Key))
                .Select(b => expr(b.metadata));

            // Because && binds tighter than ||, every time field becomes a group key, alongside
            // only the selected dimensions.
            var keys = applyGroupBy
                ? model.Fields.Select(item => new {metadata = item.Metadata, item})
                    .Where(b => b.metadata.Kind == DimensionPurpose.Dimension && plan.Dimensions.Contains(b.metadata.Key) || b.metadata.Kind == DimensionPurpose.Time)
                    .Select(b => (ISqlExpression)new SqlColumn(table, b.metadata.DbName))
                : null;
            // Only non-virtual models get the __IsValidValue != 0 condition.
            var validated = !model.Metadata.IsVirtual
                ? new ISqlOperand[] {new SqlColumn(table, "__IsValidValue"), SqlExtensions.OpNotEqual, SqlExtensions.Zero}
                : null;
            // An explicit interval overrides the plan's DateRange, and there is no time filter
            // without a RowTime.
            var times = model.RowTime == null ? null : (interval ?? plan.DateRange).ToInterval().CreateFilter(new SqlColumn(table, model.RowTime.Metadata.DbName), false);
            // Repeat with a count of 0 or 1 adds the validity and time filters only when they
            // exist. Plan dimensions with no values add no filter, and ExcludeValues negates the
            // IN.
            var filters = Enumerable.Repeat(validated, validated != null ? 1 : 0).Concat(Enumerable.Repeat(times, times?.Length > 0 ? 1 : 0))
                .Concat(model.Dimensions.Select(item => new {item, dimension = plan.Dimensions.GetItemOrDefault(item.Metadata.Key)})
                    .Where(b => b.dimension != null && b.dimension.Values.Any())
                    .Select(b => new {
                        item = b,
                        column = new SqlColumn(table, b.item.Metadata.DbName) })
                    .Select(b => new {entry = b, values = b.item.dimension.Values.Select(value => (ISqlExpression)new SqlParam(value))})
                    .Select(b => SqlOperator.GetIn(b.entry.column, b.values, negative: b.entry.item.dimension.ExcludeValues)))
                .JoinMany(SqlExtensions.OpAnd);

            return new SqlSelect(table, expressions.Expressions(), keys, null,
                filters);
        }
    }
}
