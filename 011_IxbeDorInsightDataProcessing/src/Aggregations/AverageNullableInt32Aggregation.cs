/*
 * Computes the plain average of a nullable int per model item, ignoring nulls. Each Aggregator
 * sums the non-null values into a long and counts them in Weights, so the count serves as the
 * total weight. GetResult divides the two as doubles. Partial results, each carrying its count,
 * are merged by the shared AverageNullableInt32NextAggregation returned from Next.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int?>")]
    internal sealed class AverageNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageNullableInt32Aggregation(Func<TModel, int?> resultSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }

            this.ResultSelector = resultSelector;
        }

        private Func<TModel, int?> ResultSelector
        {
            get;
        }

        /// <summary>
        /// A new Aggregator per call keeps each group's sum and count separate.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageNullableInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public AverageNullableInt32Aggregation<TModel> Owner
            {
                get;
            }

            /// <summary>
            /// A long is used so that a sum of many int values does not wrap at the int range.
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
                // Null values are skipped entirely: they neither add to the sum nor count toward
                // Weights. Example: 3, null, 5 give Results 8 and Weights 2, an average of 4.
                if (!result.HasValue)
                {
                    return;
                }

                this.Results += result.Value;
                this.Weights++;
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Converting to double keeps the fraction, so values 3 and 4 give 3.5. With no
                    // non-null values Weights is 0 and Empty is returned.
                    return AggregationResult.Weighted((double)this.Results / (double)this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            /// <summary>
            /// Clears the sum and the count for reuse.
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
