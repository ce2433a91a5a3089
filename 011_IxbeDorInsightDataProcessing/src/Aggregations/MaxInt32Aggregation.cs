/*
 * Finds the largest int among models in two stages. MaxInt32Aggregation runs its selector over
 * each model inside its own Aggregator and reports a ValueResult<int>, which is Empty when no
 * model was added. Its Next returns the shared MaxInt32NextAggregation, whose Aggregator takes
 * such results, ignores empty ones and keeps the largest value. The combining stage returns itself
 * from Next, so its output can be merged again the same way. State lives only in the aggregators;
 * the aggregation objects hold nothing but the selector.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First stage: keeps the required selector, and every GetAggregator call returns a separate
    /// Aggregator.
    /// </summary>
    [DebuggerDisplay(@"<Max, int>")]
    internal sealed class MaxInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public MaxInt32Aggregation(Func<TModel, int> selector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        private Func<TModel, int> Selector { get; }

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return MaxInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxInt32NextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(MaxInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public MaxInt32Aggregation<TModel> Owner { get; }

            private int Value { get; set; }

            /// <summary>
            /// Marks whether Value holds a real input. It cannot be replaced by a check against 0,
            /// because for inputs -8 and -3 the maximum is -3, not the default 0.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                var current = this.Owner.Selector(value);
                // The first model seeds Value unconditionally, and later ones replace it only when
                // strictly larger: 2, 9, 4 gives 9.
                if (this.Any)
                {
                    if (this.Value < current)
                    {
                        this.Value = current;
                    }
                }
                else
                {
                    this.Value = current;
                    this.Any = true;
                }
            }

            public ValueResult<int> GetResult()
            {
                // Empty is returned only when Add has not been called since construction or the
                // last Reset.
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<int>.Empty;
            }

            public void Reset()
            {
                // Clears both fields so the next Add seeds the maximum again instead of comparing
                // against an old run.
                this.Value = default;
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }


    /// <summary>
    /// Combining stage, used as a singleton through Instance. It keeps no state itself; each
    /// GetAggregator call returns a new Aggregator.
    /// </summary>
    internal sealed class MaxInt32NextAggregation : IAggregation<ValueResult<int>, ValueResult<int>>, IAggregation<IAggregationResult>
    {
        private MaxInt32NextAggregation()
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


        public static MaxInt32NextAggregation Instance { get; } = new MaxInt32NextAggregation();


        private sealed class Aggregator : IAggregator<ValueResult<int>, ValueResult<int>>, IAggregator<IAggregationResult>
        {
            private int Value { get; set; }

            private bool Any { get; set; }

            public void Add(ValueResult<int> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Skipping empty results keeps an aggregator that saw no models from contributing
                // a 0: merging Empty with 5 gives 5.
                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        if (this.Value < value.Value)
                        {
                            this.Value = value.Value;
                        }
                    }
                    else
                    {
                        this.Value = value.Value;
                        this.Any = true;
                    }
                }
            }

            public ValueResult<int> GetResult()
            {
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<int>.Empty;
            }

            public void Reset()
            {
                this.Value = default;
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // This cast throws InvalidCastException when the item is not a ValueResult<int>.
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
