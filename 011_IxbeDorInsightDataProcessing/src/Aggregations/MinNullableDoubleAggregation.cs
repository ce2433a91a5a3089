/*
 * Finds the smallest value among models whose selector returns double?, ignoring null results, and
 * merges such minima in a second stage. Each Aggregator from MinNullableDoubleAggregation uses its
 * nullable Value as both the running minimum and the empty flag. Results are exposed as
 * ValueResult<double>, and Next hands them to the shared MinNullableDoubleNextAggregation, which
 * skips empty inputs and returns itself from Next. In both stages a NaN input is taken and never
 * replaced afterwards, so it becomes the result.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First stage: keeps the required selector, and every GetAggregator call returns a new
    /// Aggregator.
    /// </summary>
    [DebuggerDisplay(@"<Min, double?>")]
    internal sealed class MinNullableDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public MinNullableDoubleAggregation(Func<TModel, double?> selector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        private Func<TModel, double?> Selector { get; }

        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return MinNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MinNullableDoubleNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(MinNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public MinNullableDoubleAggregation<TModel> Owner { get; }

            /// <summary>
            /// Null until a non-null input is taken, and null again after Reset.
            /// </summary>
            private double? Value { get; set; }

            public void Add(TModel value)
            {
                var current = this.Owner.Selector(value);
                // Null selector results are skipped entirely: null, 2, null gives 2, and only
                // nulls give Empty.
                if (current != null)
                {
                    // A null Value takes the first input. After that, current < Value is false
                    // when either side is NaN, so only the IsNaN check lets a NaN in, and once
                    // stored no number replaces it. Trace: 3, NaN, 1 gives NaN.
                    if ((this.Value == null) || (current < this.Value) || double.IsNaN(current.Value))
                    {
                        this.Value = current;
                    }
                }
            }

            public ValueResult<double> GetResult()
            {
                // Unwraps into a plain double result, or returns Empty when no value was taken.
                return this.Value == null ? ValueResult<double>.Empty : AggregationResult.Value(this.Value.Value);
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
    /// Combining stage, shared through Instance; each GetAggregator call creates an independent
    /// Aggregator.
    /// </summary>
    internal sealed class MinNullableDoubleNextAggregation : IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private MinNullableDoubleNextAggregation()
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


        public static MinNullableDoubleNextAggregation Instance { get; } = new MinNullableDoubleNextAggregation();


        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            private double? Value { get; set; }

            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Empty partial results are ignored, and a NaN partial minimum makes the merged
                // minimum NaN under the same rule as the first stage.
                if (value.HasValue)
                {
                    if ((this.Value == null) || (value.Value < this.Value) || double.IsNaN(value.Value))
                    {
                        this.Value = value.Value;
                    }
                }
            }

            public ValueResult<double> GetResult()
            {
                return this.Value == null ? ValueResult<double>.Empty : AggregationResult.Value(this.Value.Value);
            }

            public void Reset()
            {
                this.Value = default;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // If the item is not a ValueResult<double>, this cast throws InvalidCastException.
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
