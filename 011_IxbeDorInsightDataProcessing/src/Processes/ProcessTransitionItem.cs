/*
 * Holds one counted transition ending at ToStep, with FromStep allowed to be null, plus optional
 * time statistics.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class ProcessTransitionItem
    {
        public ProcessTransitionItem(int? fromStep, int toStep, int count, IEnumerable<KeyValuePair<TimeStatisticsKind, double?>> timeStatistics = null)
        {
            FromStep = fromStep;
            ToStep = toStep;
            Count = count;
            // Statistics arrive as seconds and are turned into TimeSpan values, with null kept as
            // null: 90.5 becomes one minute 30.5 seconds. A repeated kind throws ArgumentException
            // from ToDictionary, and a null sequence gives an empty dictionary.
            TimeStatistics = TimeStatistics = timeStatistics != null
                ? timeStatistics.ToDictionary(item => item.Key, item => item.Value.HasValue ? (TimeSpan?)TimeSpan.FromSeconds(item.Value.Value) : null).AsReadOnly()
                : Sequence.EmptyReadOnlyDictionary<TimeStatisticsKind, TimeSpan?>()
                ;
        }

        public int? FromStep { get; }
        public int ToStep { get; }
        public int Count { get; }

        public System.Collections.ObjectModel.ReadOnlyDictionary<TimeStatisticsKind, TimeSpan?> TimeStatistics { get; }
    }
}
