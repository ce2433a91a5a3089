/*
 * Acts as the follow-up stage for a constant. It holds one Aggregator around a given ValueResult
 * and returns that result whatever partial results are fed to it. Next returns the same instance,
 * so any number of further stages keep the constant unchanged. The typed and the untyped interface
 * forms share the single aggregator, and its Add and Reset do nothing.
 */
using System;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class ConstNextAggregation<TValue> : IAggregation<ValueResult<TValue>, ValueResult<TValue>>, IAggregation<IAggregationResult>
    {
        private Aggregator AggregatorInstance { get; set; }

        public ConstNextAggregation(ValueResult<TValue> value)
        {
            AggregatorInstance = new Aggregator(value);
        }

        #region IAggregation

        public IAggregator<ValueResult<TValue>, ValueResult<TValue>> GetAggregator()
        {
            return AggregatorInstance;
        }

        public IAggregation<ValueResult<TValue>, ValueResult<TValue>> Next()
        {
            // Returning this makes the stage its own successor, so calling Next any number of
            // times ends at the same constant.
            return this;
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return AggregatorInstance;
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        [DebuggerDisplay(@"Value = {Value.Value}")]
        private sealed class Aggregator : IAggregator<ValueResult<TValue>, ValueResult<TValue>>, IAggregator<IAggregationResult>
        {
            public Aggregator(ValueResult<TValue> value)
            {
                // Because null is rejected here, GetResult can never return null.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                Value = value;
            }

            public ValueResult<TValue> Value { get; }

            public void Add(ValueResult<TValue> value)
            {
                //  Pass
            }

            public ValueResult<TValue> GetResult()
            {
                return Value;
            }

            public void Reset()
            {
                //  Pass
            }

            #region IAggregator

            /// <summary>
            /// Unlike the typed counting stages, this untyped Add does no cast. An item of any
            /// type, or null, is accepted and ignored.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult value)
            {
                //  Pass
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
