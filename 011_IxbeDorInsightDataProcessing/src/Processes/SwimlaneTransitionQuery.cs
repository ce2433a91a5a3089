/*
 * Extends SwimlaneQuery with a required transition-number column position. The base constructors
 * run first, so a null query, path or count is reported before a null transitionNumber. Once
 * built, all four are non-null, and TransitionNumber is set once and only read afterwards.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class SwimlaneTransitionQuery : SwimlaneQuery
    {
        public SwimlaneTransitionQuery([NotNull] SqlSelect query, [NotNull] ExpressionIndex path, [NotNull] ExpressionIndex transitionNumber, [NotNull] ExpressionIndex count, [CanBeNull] ExpressionIndex drilldown = null, [CanBeNull] ExpressionIndex translation = null, IEnumerable<KeyValuePair<TimeStatisticsKind, ExpressionIndex>> timeStatistics = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            : base(query, path, count, drilldown, translation, timeStatistics, queries)
        {
            if(transitionNumber == null) {
                throw new ArgumentNullException(nameof(transitionNumber));
            }
            TransitionNumber = transitionNumber;
        }

        public ExpressionIndex TransitionNumber { get; }
    }
}
