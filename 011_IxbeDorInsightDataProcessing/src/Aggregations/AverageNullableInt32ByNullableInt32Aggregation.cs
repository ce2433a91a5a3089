/*
 * Computes a weighted average where both the int value and its int weight may be null. The
 * Aggregator counts a null value as 0 and a null weight as 0, sums value times weight in a long
 * and the weights in an int, and GetResult divides them as doubles. Next passes partials to the
 * shared AverageNullableInt32ByNullableInt32NextAggregation.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int?, int?>")]
    internal sealed class AverageNullableInt32ByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required; a null one throws at construction.
        /// </summary>
        public AverageNullableInt32ByNullableInt32Aggregation(Func<TModel, int?> resultSelector, Func<TModel, int?> weightSelector)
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

        private Func<TModel, int?> WeightSelector
        {
            get;
        }

        /// <summary>
        /// A separate Aggregator per call keeps each group's totals independent.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageNullableInt32ByNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageNullableInt32ByNullableInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableInt32ByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            private AverageNullableInt32ByNullableInt32Aggregation<TModel> Owner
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

                // A null result counts as 0 with its weight still added, while a null weight
                // contributes nothing to either sum. Example: (6, 2), (null, 1) and (9, null) give
                // Results 12 and Weights 3, an average of 4. The long cast comes before the
                // multiply.
                this.Results += (long)(result ?? 0) * (weight ?? 0);
                this.Weights += weight ?? 0;
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Double conversion keeps the fraction. Empty is returned when the weights
                    // total zero, for example when every weight was null.
                    return AggregationResult.Weighted((double)this.Results / (double)this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            /// <summary>
            /// Integer sums need no compensation; only the two totals are cleared.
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
