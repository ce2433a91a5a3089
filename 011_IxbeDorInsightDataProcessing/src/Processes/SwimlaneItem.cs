/*
 * Holds one swimlane row: a path of integers, its count and optional time statistics keyed by
 * kind. Subclasses add more fields through this base constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public class SwimlaneItem : IProcessPathGroupingItem
    {
        public SwimlaneItem([NotNull] IReadOnlyList<int> path, int count, IEnumerable<KeyValuePair<TimeStatisticsKind, TimeSpan?>> timeStatistics = null)
        {
            if(path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            // The path list is kept as the caller's reference. Statistics are copied into a new
            // read-only dictionary, where a repeated kind throws ArgumentException and null gives
            // an empty dictionary.
            Path = path;
            Count = count;
            TimeStatistics = timeStatistics != null
                ? timeStatistics.ToDictionary(item => item.Key, item => item.Value).AsReadOnly()
                : Sequence.EmptyReadOnlyDictionary<TimeStatisticsKind, TimeSpan?>()
                ;
        }

        public ReadOnlyDictionary<TimeStatisticsKind, TimeSpan?> TimeStatistics { get; }

        [NotNull]
        public IReadOnlyList<int> Path { get; }
        public int Count { get; }
    }
}
