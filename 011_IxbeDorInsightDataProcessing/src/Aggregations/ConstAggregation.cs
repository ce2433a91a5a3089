/*
 * Yields one fixed value no matter what is added. The constructor wraps the value once in a
 * ValueResult and stores a single Aggregator whose Add and Reset do nothing. GetAggregator returns
 * that same instance on every call, and this works because the aggregator holds no changing state.
 * Next hands out a ConstNextAggregation built from the same wrapped result, so the later stage
 * reports the identical value.
 */
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<Const> Value = {AggregatorInstance.Value.Value}")]
    internal sealed class ConstAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        private Aggregator AggregatorInstance { get; }

        private ConstNextAggregation<TValue> NextAggregation { get; }

        public ConstAggregation(TValue value)
        {
            AggregatorInstance = new Aggregator(value);
            // Passes the already wrapped result, so both stages return the same ValueResult object
            // and not two separate wrappings.
            NextAggregation = new ConstNextAggregation<TValue>(AggregatorInstance.Value);
        }

        #region IAggregation

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
        {
            return AggregatorInstance;
        }

        public IAggregation<ValueResult<TValue>, ValueResult<TValue>> Next()
        {
            return NextAggregation;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return AggregatorInstance;
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return NextAggregation;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        [DebuggerDisplay(@"Value = {Value.Value}")]
        private sealed class Aggregator : IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(TValue value)
            {
                Value = AggregationResult.Value(value);
            }

            public ValueResult<TValue> Value { get; }

            /// <summary>
            /// The input is ignored, so the result does not depend on how many items, or which
            /// items, were added.
            /// </summary>
            public void Add(TModel value)
            {
                //  Pass
            }

            public ValueResult<TValue> GetResult()
            {
                // Returns the object built in the constructor, so repeated calls give the same
                // instance.
                return Value;
            }

            public void Reset()
            {
                //  Pass
            }

            #region IAggregator

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
