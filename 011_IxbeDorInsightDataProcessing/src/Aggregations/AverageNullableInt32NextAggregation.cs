/*
 * Merges partial plain averages from AverageNullableInt32Aggregation, where each partial's weight
 * is the count of non-null values behind it. The shared Instance creates Aggregator objects. Each
 * Aggregator multiplies an average by its count to recover that partial's sum, adds the sum to a
 * compensated double total, and adds the count to an int total. GetResult divides the totals. Next
 * returns this same instance.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageNullableInt32NextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state, so one shared instance is used at every merge level.
        /// </summary>
        public static AverageNullableInt32NextAggregation Instance { get; } = new AverageNullableInt32NextAggregation();

        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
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

        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            /// <summary>
            /// Compensation for the double Results only; the counts in Weights are added as ints.
            /// </summary>
            private double ResultsCompensation;

            private double Results
            {
                get;
                set;
            }

            private int Weights
            {
                get;
                set;
            }

            public void Add(WeightedResult<double, int> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Partials without a value, such as groups with no non-null input, are skipped.
                // Example: average 4.0 over 2 values and 10.0 over 1 value give Results 8 + 10 =
                // 18 and Weights 3, an average of 6.0.
                if (value.HasValue)
                {
                    var result = (value.Value * value.Weight);
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, result, ref this.ResultsCompensation);
                    this.Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Returns Empty when the counts total zero, so a merge with no values behind
                    // it never divides by zero.
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                this.Results = default;
                this.ResultsCompensation = default;
                this.Weights = default;
            }

            /// <summary>
            /// The cast throws InvalidCastException for another result type; null is rejected by
            /// Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, int>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
