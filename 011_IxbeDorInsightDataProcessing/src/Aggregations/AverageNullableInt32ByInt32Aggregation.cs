/*
 * Computes a weighted average of a nullable int value per item, weighted by an int from the same
 * item. The Aggregator accumulates value times weight in a long and the weights in an int, and
 * GetResult divides them as doubles. A null value is counted as 0 rather than left out. Next
 * passes partials to the shared AverageNullableInt32ByInt32NextAggregation for merging.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int?, int>")]
    internal sealed class AverageNullableInt32ByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required; a null one throws at construction.
        /// </summary>
        public AverageNullableInt32ByInt32Aggregation(Func<TModel, int?> resultSelector, Func<TModel, int> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }

            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }

        private Func<TModel, int?> ResultSelector
        {
            get;
        }

        private Func<TModel, int> WeightSelector
        {
            get;
        }

        /// <summary>
        /// Every call returns a separate Aggregator with zeroed totals.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageNullableInt32ByInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageNullableInt32ByInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableInt32ByInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            private AverageNullableInt32ByInt32Aggregation<TModel> Owner
            {
                get;
                set;
            }

            /// <summary>
            /// A long is used because a product of two ints can exceed the int range.
            /// </summary>
            private long Results
            {
                get;
                set;
            }

            private int Weights
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                var result = this.Owner.ResultSelector(value);
                var weight = this.Owner.WeightSelector(value);

                // A null result is taken as 0 but its weight is still added, which pulls the
                // average toward zero. Example: (4, weight 2) and (null, weight 3) give Results 8
                // and Weights 5, an average of 1.6. The long cast precedes the multiply so the
                // product is formed in 64 bits.
                this.Results += (long)(result ?? 0) * weight;
                this.Weights += weight;
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Returns Empty when the weights sum to zero, including when nothing was added
                    // or when weights cancel. Otherwise both sums become doubles so the fraction
                    // is kept.
                    return AggregationResult.Weighted((double)this.Results / (double)this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            /// <summary>
            /// Integer totals need no compensation, so only the two sums are cleared.
            /// </summary>
            public void Reset()
            {
                this.Results = default;
                this.Weights = default;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
