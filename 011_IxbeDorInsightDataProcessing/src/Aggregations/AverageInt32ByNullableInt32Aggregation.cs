/*
 * Computes a weighted average of an int value per item, weighted by a nullable int, using exact
 * integer sums. The Aggregator adds value times weight into a long and adds the weight into an
 * int, counting a null weight as 0. GetResult converts both sums to double only for the final
 * division. Partial results go to the shared AverageInt32ByNullableInt32NextAggregation through
 * Next.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int, int?>")]
    internal sealed class AverageInt32ByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageInt32ByNullableInt32Aggregation(Func<TModel, int> resultSelector, Func<TModel, int?> weightSelector)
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

        private Func<TModel, int> ResultSelector
        {
            get;
        }

        private Func<TModel, int?> WeightSelector
        {
            get;
        }

        /// <summary>
        /// Each call creates a fresh Aggregator whose sums start at zero, so groups do not share
        /// totals.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageInt32ByNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageInt32ByNullableInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageInt32ByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            private AverageInt32ByNullableInt32Aggregation<TModel> Owner
            {
                get;
                set;
            }

            /// <summary>
            /// A long holds the sum of products because a single product of two ints can already
            /// exceed the int range.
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

                // The cast to long comes before the multiply, so the product is formed in 64 bits;
                // for example, 100000 * 100000 = 10000000000 would not fit in an int. A null
                // weight contributes 0 to both sums.
                this.Results += (long)result * (weight ?? 0);
                this.Weights += weight ?? 0;
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Both sides are converted to double so the division keeps its fraction:
                    // Results 7 over Weights 2 gives 3.5, not 3.
                    return AggregationResult.Weighted((double)this.Results / (double)this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            /// <summary>
            /// Integer sums need no compensation, so only the two totals are cleared.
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
