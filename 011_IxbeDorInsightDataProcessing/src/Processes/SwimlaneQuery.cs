/*
 * Describes a swimlane query: the base select statement, required column positions for the path
 * and its count, and an optional column position per time statistic. The class is not sealed, so
 * SwimlaneTransitionQuery can extend it. The base constructor validates the query before the path
 * and count checks run.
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
    public class SwimlaneQuery : ProcessChartQuerySource
    {
        public SwimlaneQuery([NotNull] SqlSelect query, [NotNull] ExpressionIndex path, [NotNull] ExpressionIndex count, [CanBeNull] ExpressionIndex drilldown = null, [CanBeNull] ExpressionIndex translation = null, IEnumerable<KeyValuePair<TimeStatisticsKind, ExpressionIndex>> timeStatistics = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            : base(query, drilldown, translation, queries)
        {
            if(path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            if(count == null) {
                throw new ArgumentNullException(nameof(count));
            }
            Path = path;
            Count = count;
            // Null time statistics become an empty read-only dictionary, so the property is never
            // null.
            TimeStatistics = timeStatistics != null ? timeStatistics.ToDictionary().AsReadOnly() : Sequence.EmptyReadOnlyDictionary<TimeStatisticsKind, ExpressionIndex>();
        }

        [NotNull]
        public ExpressionIndex Path { get; }

        [NotNull]
        public ExpressionIndex Count { get; }

        public ReadOnlyDictionary<TimeStatisticsKind, ExpressionIndex> TimeStatistics { get; }
    }
}
