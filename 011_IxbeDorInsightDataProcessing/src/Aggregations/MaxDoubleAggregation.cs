/*
 * Finds the largest double among models in two stages. MaxDoubleAggregation passes each model
 * through its selector into its own Aggregator, which produces a ValueResult<double>. Its Next
 * returns the shared MaxDoubleNextAggregation, whose Aggregator merges such results into one and
 * skips empty ones. The combining stage returns itself from Next, so merged results can be merged
 * again under the same rule. Both stages rank NaN below every number: a stored NaN is replaced by
 * the next value, and an incoming NaN never displaces a number.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First stage: builds a new Aggregator for each GetAggregator call, and each aggregator keeps
    /// its own running maximum over the shared selector.
    /// </summary>
    [DebuggerDisplay(@"<Max, double>")]
    internal sealed class MaxDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public MaxDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        private Func<TModel, double> Selector { get; }

        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return MaxDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxDoubleNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(MaxDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public MaxDoubleAggregation<TModel> Owner { get; }

            private double Value { get; set; }

            /// <summary>
            /// A separate flag is needed because the default 0 in Value is a valid maximum; without
            /// it, inputs -5 and -2 would report 0 instead of -2.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                var current = this.Owner.Selector(value);
                if (this.Any)
                {
                    // Value < current is false whenever either side is NaN, so the IsNaN check is
                    // what lets a leading NaN be replaced. Traces: NaN, 3, 5 gives 5; 3, NaN gives
                    // 3; NaN alone gives NaN.
                    if ((this.Value < current) || double.IsNaN(this.Value))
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

            public ValueResult<double> GetResult()
            {
                // If Add has not been called since construction or the last Reset, the result is
                // Empty rather than 0.
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<double>.Empty;
            }

            public void Reset()
            {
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
    /// A stateless singleton reached through Instance; because every GetAggregator call returns a
    /// new Aggregator, sharing the instance does not share any running maximum.
    /// </summary>
    internal sealed class MaxDoubleNextAggregation : IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private MaxDoubleNextAggregation()
        {
        }

        public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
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


        public static MaxDoubleNextAggregation Instance { get; } = new MaxDoubleNextAggregation();


        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            private double Value { get; set; }

            private bool Any { get; set; }

            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Empty inputs are ignored, so merging only empty results gives Empty again.
                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        // Uses the same NaN rule as the first stage, so merging partial maxima NaN
                        // and 4 gives 4, and so does merging 4 and NaN.
                        if ((this.Value < value.Value) || double.IsNaN(this.Value))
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

            public ValueResult<double> GetResult()
            {
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<double>.Empty;
            }

            public void Reset()
            {
                this.Value = default;
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // If the item is any other result type, this cast throws InvalidCastException.
                var value = (ValueResult<double>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
