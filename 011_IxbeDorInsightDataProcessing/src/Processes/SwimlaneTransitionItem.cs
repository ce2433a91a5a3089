/*
 * Extends a swimlane row with its transition number; path, count and statistics are validated and
 * stored by SwimlaneItem.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class SwimlaneTransitionItem : SwimlaneItem
    {
        public SwimlaneTransitionItem([NotNull] IReadOnlyList<int> path, int transitionNumber, int count, IEnumerable<KeyValuePair<TimeStatisticsKind, System.TimeSpan?>> timeStatistics = null)
            : base(path, count, timeStatistics)
        {
            TransitionNumber = transitionNumber;
        }

        public int TransitionNumber { get; }
    }
}
