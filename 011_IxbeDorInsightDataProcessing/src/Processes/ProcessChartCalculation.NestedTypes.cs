/*
 * Nested helpers for ProcessChartCalculation: a running nullable minimum and maximum, an adapter
 * that presents a process instance as a grouping of its own steps, duration statistics, a holder
 * for keyed groups of instance groupings, and a swimlane item that also carries per-transition
 * statistics. TimeStatictics.Calculate turns durations into one statistics object, which is then
 * either copied into a ProcessTimeStatistics or read one kind at a time through GetValue.
 * InstanceWithStepsGrouping.Create yields groupings whose type matches the elements InstanceGroup
 * holds when its type arguments are ProcessInstanceItem and ProcessStepItem. MinMax has no
 * reachable constructor from outside, so it starts as default, with both bounds null, and grows
 * through Aggregate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.VisualBasic;
using static IxbeDor.Insight.Common.Extensions;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.DataService.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Chart for process.
    /// </summary>
    public static partial class ProcessChartCalculation
    {
        /// <summary>
        /// Immutable running range. Each Aggregate call returns a new value and leaves the old one
        /// unchanged.
        /// </summary>
        private readonly struct MinMax : IEquatable<ProcessChartCalculation.MinMax>
        {
            public Nullable<int> Min { get; }
            public Nullable<int> Max { get; }

            private MinMax(Nullable<int> min, Nullable<int> max)
            {
                // Lifted comparison is false when either bound is null, so only two non-null
                // bounds in the wrong order throw.
                if (min > max) throw new ArgumentException($"{nameof(min)} > {nameof(max)}", nameof(min));
                Min = min;
                Max = max;
            }

            /// <summary>
            /// A null Min or Max makes its comparison false, so the new value is taken. Starting
            /// from default, Aggregate(5) gives (5, 5), and then Aggregate(3) gives (3, 5).
            /// </summary>
            public ProcessChartCalculation.MinMax Aggregate(int value) => new ProcessChartCalculation.MinMax(Min <= value ? Min : value, Max >= value ? Max : value);

            public override bool Equals(Object obj) => obj is ProcessChartCalculation.MinMax && Equals((ProcessChartCalculation.MinMax)obj);

            public override int GetHashCode() => Min.GetHashCode() ^ Max.GetHashCode();

            /// <summary>
            /// Compares each bound by value and by HasValue, so a null bound differs from a bound
            /// holding zero even though GetValueOrDefault returns 0 for both.
            /// </summary>
            public bool Equals(ProcessChartCalculation.MinMax other) => Min.GetValueOrDefault() == other.Min.GetValueOrDefault() && Min.HasValue == other.Min.HasValue && Max.GetValueOrDefault() == other.Max.GetValueOrDefault() && Max.HasValue == other.Max.HasValue;


            public static Boolean operator ==(ProcessChartCalculation.MinMax left, ProcessChartCalculation.MinMax right) => left.Equals(right);


            public static Boolean operator !=(ProcessChartCalculation.MinMax left, ProcessChartCalculation.MinMax right) => !(left == right);
        }

        #region Nested Types

        /// <summary>
        /// Uses the instance itself as the grouping key and enumerates that instance's Steps, so no
        /// separate step list is stored.
        /// </summary>
        sealed class InstanceWithStepsGrouping : IGrouping<ProcessInstanceItem, ProcessStepItem>, IEnumerable<ProcessStepItem>
        {
            private InstanceWithStepsGrouping(ProcessInstanceItem instance)
            {
                // Rejecting null here prevents a later NullReferenceException when GetEnumerator
                // reads Key.Steps.
                if (instance == null)
                {
                    throw new ArgumentNullException(nameof(instance));
                }

                Key = instance;
            }

            /// <summary>
            /// Returns the adapter through the interface type, so callers depend only on IGrouping.
            /// </summary>
            public static IGrouping<ProcessInstanceItem, ProcessStepItem> Create(ProcessInstanceItem instance)
            {
                return new InstanceWithStepsGrouping(instance);
            }

            public ProcessInstanceItem Key
            {
                get;
            }

            public IEnumerator<ProcessStepItem> GetEnumerator()
            {
                return Key.Steps.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Holds duration statistics only through private setters, so a filled instance comes only
        /// from Calculate and is read through GetValue or ToProcessTimeStatistics.
        /// </summary>
        private sealed class TimeStatictics
        {
            TimeStatictics()
            {
            }

            private TimeSpan? Min
            {
                get;
                set;
            }
            
            private TimeSpan? Max
            {
                get;
                set;
            }

            private TimeSpan? Average
            {
                get;
                set;
            }

            private TimeSpan? StdDev
            {
                get;
                set;
            }

            private TimeSpan? Median
            {
                get;
                set;
            }

            private TimeSpan? Percentile75
            {
                get;
                set;
            }

            private TimeSpan? Percentile90
            {
                get;
                set;
            }

            public static ProcessChartCalculation.TimeStatictics Calculate(IEnumerable<TimeSpan> items)
            {
                if (items == null)
                {
                    throw new ArgumentNullException(nameof(items));
                }

                // Sorts ascending before converting to seconds, so the first element is the
                // minimum, the last is the maximum, and the quantiles can index directly into the
                // list.
                var sorted = items.OrderBy(item => item).Select(item => item.TotalSeconds);
                // Materialising once avoids enumerating the input again and gives the indexed
                // access the quantile lambda needs.
                var seconds = sorted.ToList();
                var count = seconds.Count;

                // Empty input yields null rather than an object with all-null fields, and
                // ToProcessTimeStatistics turns that null into a default result.
                if (count == 0)
                {
                    return null;
                }

                var min = seconds.First();
                var max = seconds.Last();
                
                var sum = 0d;
                var sumSq = 0d;

                foreach (var value in seconds)
                {
                    sum += value;
                    sumSq += value * value;
                }

                var average = sum / count;
                double? stdDev;

                if (count > 1)
                {
                    // Sum of squares minus n times the squared mean gives the squared deviation
                    // total. For seconds 2 and 4: sum 6, sumSq 20, average 3, query 20 - 18 = 2,
                    // and the result is sqrt(2 / 1), about 1.414.
                    var query = sumSq - count * average * average;
                    // Floating-point rounding can push query to zero or slightly below for equal
                    // values, so anything not positive becomes 0 instead of reaching Math.Sqrt
                    // with a negative argument.
                    stdDev = query > 0 ? Math.Sqrt(query / (count - 1)) : 0;
                }
                else
                {
                    // The sample deviation divides by count - 1, so one value has no defined
                    // deviation and StdDev stays null.
                    stdDev = null;
                }

                Func<Double, Double> quantile = value =>
                                                    {
                                                        // One-based fractional rank with linear
                                                        // interpolation between neighbours. For count 4 and
                                                        // 0.5 the index is 2.5, giving seconds[1] + 0.5 *
                                                        // (seconds[2] - seconds[1]). For count 5 and 0.75 the
                                                        // index is 4, giving exactly seconds[3].
                                                        var index = (count - 1) * value + 1;
                                                        // The clamps keep seconds[integer] in range at both
                                                        // ends, including a single-element list.
                                                        if (index <= 1) return seconds.First();
                                                        if (index >= count) return seconds.Last();
                                                        var integer = (int)index;
                                                        // For count 5 and 0.90 the index is 4.6, so the
                                                        // result is seconds[3] + 0.6 * (seconds[4] -
                                                        // seconds[3]).
                                                        return seconds[integer - 1] + (index - integer) * (seconds[integer] - seconds[integer - 1]);
                                                    };

                // Only the standard deviation can be null here, and the lambda passes that null
                // through instead of converting it.
                Func<Double?, TimeSpan?> convert = value => value == null ? (TimeSpan?)null : TimeSpan.FromSeconds(value.Value);

                return new TimeStatictics
                       {
                           Min = convert(min),
                           Max = convert(max),
                           Average = convert(average),
                           StdDev = convert(stdDev),
                           Median = convert(quantile(0.5)),
                           Percentile75 = convert(quantile(0.75)),
                           Percentile90 = convert(quantile(0.90))
                       };
            }

            /// <summary>
            /// Accepts the possible null returned by Calculate and maps it to a default-constructed
            /// result, so callers can chain the two calls without checking.
            /// </summary>
            public static IxbeDor.Insight.DataDefs.DataService.Process.ProcessTimeStatistics ToProcessTimeStatistics(TimeStatictics stats)
            {
                return stats == null
                           ? new IxbeDor.Insight.DataDefs.DataService.Process.ProcessTimeStatistics()
                           : new IxbeDor.Insight.DataDefs.DataService.Process.ProcessTimeStatistics
                             {
                                 MinTime = stats.Min,
                                 MaxTime = stats.Max,
                                 AverageTime = stats.Average,
                                 StdDevTime = stats.StdDev,
                                 MedianTime = stats.Median,
                                 Percentile75Time = stats.Percentile75,
                                 Percentile90Time = stats.Percentile90
                             };
            }

            /// <summary>
            /// Maps each TimeStatisticsKind member handled below to its stored value. A value can
            /// be null, for example StdDev after a single duration.
            /// </summary>
            public TimeSpan? GetValue(TimeStatisticsKind kind)
            {
                switch (kind)
                {
                    case TimeStatisticsKind.Min:
                        return Min;
                    case TimeStatisticsKind.Max:
                        return Max;
                    case TimeStatisticsKind.Average:
                        return Average;
                    case TimeStatisticsKind.StdDev:
                        return StdDev;
                    case TimeStatisticsKind.Median:
                        return Median;
                    case TimeStatisticsKind.Percentile75:
                        return Percentile75;
                    case TimeStatisticsKind.Percentile90:
                        return Percentile90;
                    default:
                        // Any kind not listed, such as an out-of-range cast value, throws with an
                        // empty message.
                        throw new ArgumentOutOfRangeException(nameof(kind),
                                                              kind,
                                                              String.Empty);
                }
            }
        }

        /// <summary>
        /// Bundles instance groupings under a key and a translation object. Both of those may be
        /// null, because only the instances collection is checked.
        /// </summary>
        private sealed class InstanceGroup<TInstanceModel, TStepModel>
        {
            public InstanceGroup(Object key,
                                 Object translation,
                                 IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>> instances)
            {
                if (instances == null)
                {
                    throw new ArgumentNullException(nameof(instances));
                }

                Key = key;
                Translation = translation;
                Instances = instances;
            }

            public Object Key
            {
                get;
            }

            public Object Translation
            {
                get;
            }

            public IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>> Instances
            {
                get;
            }
        }

        /// <summary>
        /// A SwimlaneItem that also carries one statistics dictionary per transition, alongside the
        /// base item's path, count and time statistics.
        /// </summary>
        private sealed class SwimlaneWithTransitionsItem : SwimlaneItem
        {
            public SwimlaneWithTransitionsItem(IReadOnlyList<int> path,
                                               int count,
                                               IEnumerable<KeyValuePair<TimeStatisticsKind, Nullable<TimeSpan>>> timeStatistics = null,
                                               ReadOnlyCollection<ReadOnlyDictionary<TimeStatisticsKind, Nullable<TimeSpan>>> transitionStatistics = null)
               : base(path,
                      count,
                      timeStatistics)
            {
                // Left as null when no transition statistics are supplied, so readers must handle
                // a missing list.
                TransitionStatistics = transitionStatistics;
            }

            public IReadOnlyList<ReadOnlyDictionary<TimeStatisticsKind, Nullable<TimeSpan>>> TransitionStatistics { get; }
        }

        #endregion
    }
}
