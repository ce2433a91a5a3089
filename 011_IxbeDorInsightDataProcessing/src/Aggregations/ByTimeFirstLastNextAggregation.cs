/*
 * Picks, from the timed results fed to it, the one with the earliest or the latest time, as set by
 * the two shared instances First and Last. Each GetAggregator call creates a new Aggregator that
 * copies the IsFirst flag, so aggregators never share collected items. The Aggregator keeps each
 * added result that has a value. At GetResult it sorts them and returns the head of the list, or
 * the empty timed result when none were kept. Both interface forms of Next return null rather than
 * a follow-up aggregation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class ByTimeFirstLastNextAggregation<TResult, TValue> : IAggregation<TimedResult<TValue>, TimedResult<TValue>>, IAggregation<IAggregationResult>
        where TResult : IAggregationResult<TValue>
    {
        public static ByTimeFirstLastNextAggregation<TResult, TValue> First { get; } = new ByTimeFirstLastNextAggregation<TResult, TValue>(true);

        public static ByTimeFirstLastNextAggregation<TResult, TValue> Last { get; } = new ByTimeFirstLastNextAggregation<TResult, TValue>(false);

        /// <summary>
        /// Private, so First and Last are the only two instances that exist.
        /// </summary>
        private ByTimeFirstLastNextAggregation(bool first)
        {
            IsFirst = first;
        }

        public bool IsFirst { get; private set; }

        public IAggregator<TimedResult<TValue>, TimedResult<TValue>> GetAggregator()
        {
            return new Aggregator(IsFirst);
        }

        public IAggregation<TimedResult<TValue>, TimedResult<TValue>> Next()
        {
            return null;
        }

        #region IAggregation

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator(IsFirst);
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return null;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        private sealed class Aggregator : IAggregator<TimedResult<TValue>, TimedResult<TValue>>, IAggregator<IAggregationResult>
        {
            public bool IsFirst { get; }

            /// <summary>
            /// Compares ascending by Time, so after sorting the earliest result sits at index 0.
            /// LastComparer swaps the operands, which puts the latest result at index 0 instead.
            /// </summary>
            private static readonly Comparer<TimedResult<TValue>> FirstComparer = Comparer<TimedResult<TValue>>.Create((left, right) => left.Time.CompareTo(right.Time));

            private static readonly Comparer<TimedResult<TValue>> LastComparer = Comparer<TimedResult<TValue>>.Create((left, right) => right.Time.CompareTo(left.Time));
            private List<TimedResult<TValue>> Results { get; } = new List<TimedResult<TValue>>();

            public Aggregator(bool first)
            {
                IsFirst = first;
            }

            public void Add(TimedResult<TValue> value)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // Results without a value are dropped, so they can never be picked even when their
                // time is the earliest.
                if (value.HasValue)
                    Results.Add(value);
            }

            public TimedResult<TValue> GetResult()
            {
                if (Results.Any())
                {
                    Comparer<TimedResult<TValue>> comparer = IsFirst ? FirstComparer : LastComparer;
                    // Sorts the stored list in place. List.Sort is not stable, so among results
                    // with equal times any one of them may come first. Example: times 3, 1 and 2
                    // give 1 for First and 3 for Last.
                    Results.Sort(comparer);

                    return Results.First(); 
                }

                return TimedResult<TValue>.Empty;
            }

            public void Reset()
            {
                Results.Clear();
            }

            #region IAggregator

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // A null item passes the cast and is then rejected by Add. An item of any other
                // type throws InvalidCastException.
                TimedResult<TValue> value = (TimedResult<TValue>)item;
                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
