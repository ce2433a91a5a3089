/*
 * Combines the counts produced by earlier counting stages by adding them up. The single Instance
 * can only be created through the private constructor. It gives a new Aggregator for each
 * GetAggregator call, while Next returns the instance itself, so sums of sums are added the same
 * way. The untyped Add casts each item to ValueResult<int> and passes it on to the typed Add.
 */
using System;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class CountAllNextAggregation : IAggregation<ValueResult<int>, ValueResult<int>>, IAggregation<IAggregationResult>
    {
        public static CountAllNextAggregation Instance { get; } = new CountAllNextAggregation();
        private CountAllNextAggregation()
        {

        }

        #region IAggregation

        public IAggregator<ValueResult<int>, ValueResult<int>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return this;
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        [DebuggerDisplay(@"Value = {Value, nq}")]
        private sealed class Aggregator : IAggregator<ValueResult<int>, ValueResult<int>>, IAggregator<IAggregationResult>
        {
            /// <summary>
            /// Running total, which starts at zero for each new aggregator.
            /// </summary>
            private int Value { get; set; }

            public void Add(ValueResult<int> value)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                // Adds the incoming count to the running total; for example, inputs 2, 0 and 4
                // give 6.
                Value += value.Value;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                Value = 0;
            }

            #region IAggregator

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // A null item survives the cast and is rejected by the typed Add. Any other type
                // throws InvalidCastException.
                ValueResult<int> value = (ValueResult<int>)item;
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
