/*
 * Builds SQL metric queries for derived results: history comparisons, cumulative summaries over a
 * series of frequency steps, percentile ranks, and re-aggregation of an existing result. Each
 * builder first resolves the keys it depends on through GetResult. It then wraps the returned
 * tables in new joins, unions or grouped selects and hands back a MetricQuery.
 * CalculateExtendedHistory is the only pure helper; it only composes SQL expressions and never
 * calls GetResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
//
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        #region Extended History

        /// <summary>
        /// Combines two resolved results, the key with its history removed and the key with its
        /// history options reset, into one select whose first column is the computed comparison.
        /// </summary>
        private MetricQuery BuildExtendedHistory(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (!key.IsHistoryExtended())
                throw new ArgumentException("!key.IsHistoryExtended()", "key");

            MetricResultKey resultKey = key.RemoveHistory();
            MetricResult original = GetResult(resultKey);
            MetricResultKey resultKey2 = key.ChangeHistory(null, false, null, false, null);
            MetricResult history = GetResult(resultKey2);

            var historyResult = CalculateExtendedHistory(key.History, original.Result, history.Result);
            SqlSelect lselect;
            IOrderedDictionary<ColumnDrillDown, ITypedExpression<ISqlExpression>> ldrillDowns;
            IList<IQueryResult<ISqlQuery>> lQueryResult = null;

            // With Delta the rows are merged by JoinResults, which can also return sub-queries.
            // Without Delta, an inner join keeps only the drill-down rows present in both results.
            if (key.History.Delta)
            {
                var joinResult = JoinResults(new[] {original, history}, key.DrillDowns, false, key);
                lselect = joinResult.Select;
                ldrillDowns = joinResult.DrillDowns.AsSimple().ToOrderedDictionary();
                lQueryResult = joinResult.Queries;
                // The result column goes first and the drill-downs follow, the same order the
                // other branch builds by inserting at index 0.
                lselect.Columns.Add(historyResult.Expression);
                lselect.Columns.AddRange(ldrillDowns.Values.Expressions());
                if (joinResult.Translation != null)
                {
                    // When JoinResults reports a translation, rows where both the original and the
                    // history value are null are filtered out.
                    lselect.Where.AndAdd(original.Result.Expression, SqlExtensions.OpIsNotNull, SqlExtensions.OpOr, history.Result.Expression, SqlExtensions.OpIsNotNull);
                }
            }
            else
            {
                // Zip pairs drill-downs by position, so both results must list them in the same
                // order. If the counts differ, the extra ones are dropped from the ON clause.
                var lOnClauses = original .DrillDowns.Zip(history.DrillDowns, (left, right) => new
                    {
                        DrillDown = left.Key,
                        Left = left.Value,
                        Right = right.Value
                    })
                    .Select(item => GetEqualsCondition(item.DrillDown.Key, item.Left.Expression, item.Right.Expression));
                var ljoin = SqlJoin.Inner(history.Table, lOnClauses.JoinMany(SqlExtensions.OpAnd).ToSqlMath());
                ldrillDowns = original.DrillDowns.AsSimple().ToOrderedDictionary();
                var lcolumns = ldrillDowns.Values.Expressions().ToList();
                lcolumns.Insert(0, historyResult.Expression);
                lselect = new SqlSelect(original.Table, lcolumns, joins: new[] {ljoin});
            }
            return new MetricQuery(lselect, historyResult, ldrillDowns, lQueryResult);
        }

        /// <summary>
        /// Builds the comparison expression. Delta treats null as zero and subtracts, giving a
        /// non-nullable value. Percent casts the left side to HistoryPercentBaseResultType and
        /// divides by NULLIF(right, 0), so a zero base yields null instead of a division error.
        /// </summary>
        private static ITypedExpression<ISqlExpression> CalculateExtendedHistory(HistoryOptions options, ITypedExpression<ISqlExpression> original, ITypedExpression<ISqlExpression> history)
        {
            if (options == null)
                throw new ArgumentNullException("options");
            if (original == null)
                throw new ArgumentNullException("original");
            if (history == null)
                throw new ArgumentNullException("history");

            Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> delta =
                (o, h) => TypedExpression.Typed(SqlExtensions.Math(new ISqlOperand[] {o.Expression.IsNull(SqlExtensions.Zero), SqlExtensions.OpSubtract, h.Expression.IsNull(SqlExtensions.Zero)}),
                    MetadataType.ResultOf(o.Type, h.Type).WithIsNullable(false));
            Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> percent =
                (o, h) => TypedExpression.Typed(SqlExtensions.Math(new ISqlOperand[] {TypedExpression.AsType(o, HistoryPercentBaseResultType), SqlExtensions.OpDivide, h.Expression.NullIf(SqlExtensions.Zero)}),
                    MetadataType.ResultOf(o.Type, HistoryPercentBaseResultType));
            // The FromOriginal flags swap the operands. With original 120 and history 100, delta
            // is 20 by default and -20 when DeltaFromOriginal is set.
            Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> pickDelta = options.DeltaFromOriginal ? (o, h) => delta(h, o) : Lambda.Func(delta);
            Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> pickPercent = options.PercentFromOriginal ? (o, h) => percent(h, o) : Lambda.Func(percent);
            // Delta contributes 1 and Percent contributes 2, so each flag combination maps to one
            // case.
            switch ((options.Delta ? 1 : 0) + (options.Percent ? 2 : 0))
            {
                case 0: // just history
                    return history;

                case 1: // +delta
                    return pickDelta(original, history);

                case 2: // +percent
                    return pickPercent(original, history);

                case 3: // +delta, +percent
                    // Case 3 divides the delta by the base side. With original 120, history 100
                    // and no FromOriginal flags, this is 20 / 100 = 0.2. Percent alone (case 2)
                    // would give 120 / 100 = 1.2.
                    return percent(pickDelta(original, history), options.PercentFromOriginal ? original : history);
            }
            // The switch covers every value the sum can take; this return keeps every path
            // returning a value.
            return history;
        }

        #endregion

        #region Query Summary Report

        private MetricQuery BuildSummaryTypeOverlapped(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            return BuildSummaryTypeOverlappedNonAdditive(key);
        }

        /// <summary>
        /// Produces one sub-query per frequency step across the key's interval and stacks them with
        /// UNION ALL. Each step aggregates from the start of its enclosing summary interval up to
        /// the step's end, capped at the interval end.
        /// </summary>
        private MetricQuery BuildSummaryTypeOverlappedNonAdditive(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            var summaryInterval = QueryExtensions.SummaryInterval(key);
            var frequency = QueryExtensions.Frequency(key).Value;

            // Timed drill-downs are not grouped in the sub-queries. Instead each step writes them
            // as constant dates, while the other drill-downs stay as grouping columns through
            // Totals.
            var systemDrillDowns = key.DrillDowns.Where(item => item.Key.IsTimed).ToList();
            var otherDrillDowns = key.DrillDowns.Where(item => !item.Key.IsTimed);

            var mkey = key.AsSummaryTypeTemporary().Totals(otherDrillDowns);

            var interval = key.WithoutSummaryType().Interval;

            var summaryResults = new List<MetricQuery>();

            var start = interval.From;
            var current = QueryExtensions.IntervalStart(start, frequency, mkey.CalendarOptions);
            while (current < interval.To)
            {
                var intervalStart = QueryExtensions.IntervalStart(current, summaryInterval, mkey.CalendarOptions);
                // Capping at interval.To keeps the last step from reaching past the requested
                // range.
                var intervalEnd = Comparers.Min(QueryExtensions.IntervalEnd(current, frequency, mkey.CalendarOptions), interval.To);

                var ssKey = mkey.ChangeInterval(intervalStart, intervalEnd, summaryInterval, 1);
                var summaryResult = GetResult(ssKey);
                // The constants come from the shifted step start, aligned to each timed
                // drill-down's own frequency.
                var date = start + QueryExtensions.TimeShift(key);
                var localDrillDown = systemDrillDowns.ToOrderedDictionary(
                    item => item,
                    item => TypedExpression.Typed<ISqlExpression>(new SqlConstant(QueryExtensions.IntervalStart(date, item.Key.Frequency, mkey.CalendarOptions)), MetadataType.NullableDateTime));
                var join = MetricQuery.From(summaryResult, localDrillDown, null, null);
                // Appending the constants after the result and grouped columns must give every
                // union branch the same column layout.
                join.Select.Columns.AddRange(localDrillDown.Values.Expressions());
                summaryResults.Add(join);

                // Advances one frequency unit and realigns to a period start for the loop test.
                start = start.AddInterval(frequency, 1);
                current = QueryExtensions.IntervalStart(start, frequency, mkey.CalendarOptions);
            }

            // First throws on an empty list, which happens when the aligned start is not before
            // interval.To.
            var first = summaryResults.First();
            var union = new SqlUnion(summaryResults.Select(item => item.Select)) {All = true};

            // The outer select reads the union's columns through the first branch's expressions,
            // result first and then drill-downs in the key's order.
            var columns = key.DrillDowns.Select(item => first.DrillDowns[item]).Prepend(first.Result).Select(item => QueryExtensions.Reference(item.Expression, union));
            return new MetricQuery(new SqlSelect(union, columns), first.Result, first.DrillDowns);
        }

        /// <summary>
        /// Ranks the values of the same key without the percentile-rank flag.
        /// PercentileRankQueryBuilder gets a callback so it can obtain table copies of that result.
        /// </summary>
        private MetricQuery BuildPercentileRank(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (key.IsPercentileRank == false)
                throw new ArgumentException("!key.IsPercentileRank", "key");

            var rank = key.WithoutPercentileRank();
            var original = GetResult(rank);
            var builder = new PercentileRankQueryBuilder(Parameters);
            return builder.Build(original, queries => GetTableCopy(original, queries));
        }
        #endregion

        #region Additive

        /// <summary>
        /// Returns null when no reusable result exists, leaving the caller to build the result
        /// another way.
        /// </summary>
        private MetricResult TryBuildAdditiveResult(MetricResultKey key)
        {
            MetricQuery result = TryBuildAdditiveQuery(key);
            if (result == null)
                return null;
            return CreateMetricResult(key, result);
        }

        private MetricQuery TryBuildAdditiveQuery(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            MetricResult additive = FindAdditiveResult(key);
            if (additive == null)
                return null;
            // For each drill-down the key asks for, this takes the matching column of the found
            // result.
            DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> columns = DrillDownCollections.AsReadOnly(key.DrillDowns
                .ToDrillDownDictionary(item => item, item => additive.DrillDowns[item].AsSimple()));
            var reference = columns.Values.Expressions().ToList();
            var select = new SqlSelect(additive.Table, reference, reference);
            // AddGroupResult attaches the found result and its weight to the select, aggregated
            // over the key's drill-down columns.
            var result = QueryExtensions.AddGroupResult(key, select, additive.Result, additive.Weight);
            return new MetricQuery(select, result.Result, result.Weight, null, columns);
        }

        #endregion
    }
}
