/*
 * Finds the largest value among models whose selector returns int?, ignoring null results, and
 * merges such maxima in a second stage. Each Aggregator created by MaxNullableInt32Aggregation
 * uses its nullable Value both as the running maximum and as the empty flag, so no separate
 * counter is needed. Results are exposed as ValueResult<int>, and Next hands them to the shared
 * MaxNullableInt32NextAggregation, which ignores empty inputs. That stage returns itself from
 * Next, so its results can be merged again the same way.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First stage: stores the required selector and creates a new Aggregator for every
    /// GetAggregator call.
    /// </summary>
    [DebuggerDisplay(@"<Max, int?>")]
    internal sealed class MaxNullableInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public MaxNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        private Func<TModel, int?> Selector { get; }

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return MaxNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxNullableInt32NextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(MaxNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public MaxNullableInt32Aggregation<TModel> Owner { get; }

            /// <summary>
            /// Null means no non-null input has been seen since construction or the last Reset.
            /// </summary>
            private int? Value { get; set; }

            public void Add(TModel value)
            {
                var current = this.Owner.Selector(value);
                // Null selector results are skipped, so they neither count as a maximum nor mark
                // the aggregator as non-empty. Trace: null, 4, null, 7 gives 7; only nulls give
                // Empty.
                if (current != null)
                {
                    // The first non-null value is taken while Value is null, and later values
                    // replace it only when strictly larger.
                    if ((this.Value == null) || (this.Value < current))
                    {
                        this.Value = current;
                    }
                }
            }

            public ValueResult<int> GetResult()
            {
                // Unwraps the nullable value into a plain int result; Empty covers the case where
                // no value was taken.
                return this.Value == null ? ValueResult<int>.Empty : AggregationResult.Value(this.Value.Value);
            }

            public void Reset()
            {
                this.Value = default;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }


    /// <summary>
    /// Combining stage, shared through Instance. It holds no state, so each GetAggregator call
    /// produces an independent Aggregator.
    /// </summary>
    internal sealed class MaxNullableInt32NextAggregation : IAggregation<ValueResult<int>, ValueResult<int>>, IAggregation<IAggregationResult>
    {
        private MaxNullableInt32NextAggregation()
        {
        }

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


        public static MaxNullableInt32NextAggregation Instance { get; } = new MaxNullableInt32NextAggregation();


        private sealed class Aggregator : IAggregator<ValueResult<int>, ValueResult<int>>, IAggregator<IAggregationResult>
        {
            private int? Value { get; set; }

            public void Add(ValueResult<int> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Empty partial results are ignored: merging Empty, 3 and Empty gives 3, and
                // merging only empties gives Empty.
                if (value.HasValue)
                {
                    if ((this.Value == null) || (this.Value < value.Value))
                    {
                        this.Value = value.Value;
                    }
                }
            }

            public ValueResult<int> GetResult()
            {
                return this.Value == null ? ValueResult<int>.Empty : AggregationResult.Value(this.Value.Value);
            }

            public void Reset()
            {
                this.Value = default;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Any item that is not a ValueResult<int> makes this cast throw
                // InvalidCastException.
                var value = (ValueResult<int>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
