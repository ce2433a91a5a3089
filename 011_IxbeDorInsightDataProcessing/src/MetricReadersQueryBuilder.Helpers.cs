/*
 * Builds the pieces that metric reader queries are assembled from. Result operands become one "IS
 * NOT NULL" condition that holds if any result has a value. A predicate marks which aggregations
 * count as mandatory. Translation-table series are paired with the drilldown they join to, and
 * dimensions are mapped to user filter keys. The last two read Parameters, so that state must be
 * set before they are called.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        #region Helpers

        private static ISqlOperand[] BuildMandatoryFilter(IReadOnlyList<ISqlOperand> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            // Empty input yields the shared empty operand array, so callers get no filter rather
            // than a lone pair of brackets.
            if (!results.Any())
            {
                return SqlExtensions.EmptyOperands;
            }

            var resultsCount = results.Count;

            var hasManyConditions = resultsCount > 1;

            // With several conditions, every operand shifts right by one slot, which leaves index
            // 0 free for the opening bracket.
            var bias = hasManyConditions
                ? 1
                : 0;

            // Each result takes two slots, each gap takes one OR, and several results add two
            // brackets. With 3 results the size is 6+2+2=10, laid out as ( r0 NN OR r1 NN OR r2 NN
            // ). One result gives just [r0, NN].
            var filter = new ISqlOperand[2 * resultsCount + (resultsCount - 1) + (hasManyConditions
                ? 2
                : 0)];

            for (var i = 0; i < resultsCount; i++)
            {
                var position = 3 * i;

                filter[bias + position] = results[i];
                filter[bias + position + 1] = SqlExtensions.OpIsNotNull;

                if (i < resultsCount - 1)
                {
                    filter[bias + position + 2] = SqlExtensions.OpOr;
                }
            }

            if (hasManyConditions)
            {
                filter[0] = SqlExtensions.OpLeftBracket;
                filter[filter.Length - 1] = SqlExtensions.OpRightBracket;
            }

            return filter;
        }

        private static Predicate<ColumnAggregation> CalculateIsMandatory(IEnumerable<ColumnAggregation> serieses,
            IEnumerable<ColumnDrillDown> drilldowns)
        {
            // If IsAllColumnsNotMandatory returns true, the predicate treats every aggregation as
            // mandatory, whatever its own flag says.
            var revert = serieses.IsAllColumnsNotMandatory(drilldowns);

            bool IsMandatory(ColumnAggregation item)
            {
                return item.IsMandatory | revert;
            }

            return IsMandatory;
        }
        #endregion

        #region GetTranslationTable

        private IEnumerable<KeyValuePair<ColumnAggregation, T>> GetTranslationTableSeries<T>(IEnumerable<ColumnDrillDown> drilldowns, Func<ColumnAggregation, ColumnDrillDown, T> valueSelector)
        {
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }
            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            // An existing DrillDownCollection is reused. Any other sequence is converted, so the
            // lookups by name and by position below work on either.
            var drilldownsList = drilldowns as DrillDownCollection
                ?? DrillDownCollections.ToDrillDownCollection(drilldowns);

            if (!drilldownsList.Any())
            {
                return Sequence.EmptyReadOnlyDictionary<ColumnAggregation, T>();
            }

            // With subtotals on, every unnamed series joins the last drilldown. Otherwise it joins
            // the last drilldown whose translation ObjectId matches its own.
            var lastDrilldown = Parameters.CalculateSubTotals
                ? drilldownsList.Last()
                : null;

            // The query runs lazily, reading Parameters.Results only when enumerated. A pair is
            // kept only if the joined drilldown's translation ObjectId equals the series' own, so
            // a subtotal join with a different ObjectId is dropped. Pairs whose selector returns
            // null are dropped too.
            return Parameters.Results

                .Where(series => series.IsTranslationTable())

                .Select(series => new
                {
                    series,
                    joinDrillDown = series.Name.IsNullOrEmpty()
                        ? lastDrilldown ?? drilldownsList.LastOrDefault(item =>
                            series.Translation.ObjectId == item.Translation?.ObjectId)
                        : drilldownsList.GetItemOrDefault(series.Name)
                })

                .Where(a =>
                    a.series.Translation.ObjectId == a.joinDrillDown?.Translation?.ObjectId)

                .Select(a => new
                {
                    a.series,
                    value = valueSelector(a.series, a.joinDrillDown)
                })
                .Where(a => a.value != null)

                .Select(a => Pair.Create(a.series, a.value));
        }

        #endregion

        #region GetUserFilters

        private IReadOnlyDictionary<string, UserFilterKey> GetUserFilters(IEnumerable<DimensionItem> dimensions)
        {
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // Dimensions without a filter, or whose filter has no matching user filter key, are
            // skipped. The rest are keyed by dimension Id.
            return dimensions

                .Where(dimension => dimension.Filter != null)

                .Select(dimension => new
                {
                    dimension,
                    key = Parameters.UserFilters.FindUserFilterKey(dimension.Filter.Id, dimension.Filter.Name)
                })

                .Where(a => a.key.HasValue)

                .Select(a => Pair.Create(a.dimension.Id, a.key.Value))

                .ToDictionary();
        }

        #endregion
    }
}
