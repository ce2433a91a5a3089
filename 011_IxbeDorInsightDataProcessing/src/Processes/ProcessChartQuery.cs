/*
 * Describes one built process-chart query: the select statement from the base class, the column
 * positions holding a transition's from step, to step and count, and optionally one column
 * position per time statistic. The constructor lets the base check the query first and then
 * rejects null step or count indexes, so a finished instance always has all three.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class ProcessChartQuery : ProcessChartQuerySource
    {
        public ProcessChartQuery([NotNull] SqlSelect query, [NotNull] ExpressionIndex fromStep, [NotNull] ExpressionIndex toStep, [NotNull] ExpressionIndex count, [CanBeNull] ExpressionIndex drilldown = null, [CanBeNull] ExpressionIndex translation = null, IEnumerable<KeyValuePair<TimeStatisticsKind, ExpressionIndex>> timeStatistics = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            : base(query, drilldown, translation, queries)
        {
            if(fromStep == null) {
                throw new ArgumentNullException(nameof(fromStep));
            }
            if(toStep == null) {
                throw new ArgumentNullException(nameof(toStep));
            }
            if(count == null) {
                throw new ArgumentNullException(nameof(count));
            }
            FromStep = fromStep;
            ToStep = toStep;
            Count = count;
            // A null sequence becomes an empty read-only dictionary, so readers can look up kinds
            // without a null check.
            TimeStatistics = timeStatistics != null ? timeStatistics.ToDictionary().AsReadOnly() : Sequence.EmptyReadOnlyDictionary<TimeStatisticsKind, ExpressionIndex>();
        }

        [NotNull]
        public ExpressionIndex FromStep { get; }

        [NotNull]
        public ExpressionIndex ToStep { get; }

        [NotNull]
        public ExpressionIndex Count { get; }

        public ReadOnlyDictionary<TimeStatisticsKind, ExpressionIndex> TimeStatistics { get; }
    }
}
