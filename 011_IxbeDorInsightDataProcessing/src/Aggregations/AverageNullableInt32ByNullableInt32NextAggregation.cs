/*
 * Merges partial results of type WeightedResult<double, int> from
 * AverageNullableInt32ByNullableInt32Aggregation. The shared Instance creates Aggregator objects.
 * Each Aggregator rebuilds a partial's weighted sum as average times weight and adds it to a
 * compensated double total, and adds the int weight to an int total. GetResult divides the two.
 * Next returns the same instance, so further merge levels reuse it.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageNullableInt32ByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageNullableInt32ByNullableInt32NextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state and is shared; all totals live in the Aggregators.
        /// </summary>
        public static AverageNullableInt32ByNullableInt32NextAggregation Instance { get; } = new AverageNullableInt32ByNullableInt32NextAggregation();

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
            /// Compensation for the double Results only; the int Weights is summed directly.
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

                // Partials without a value are skipped. Example: (4.0, weight 3) and (1.0, weight
                // 1) give Results 12 + 1 = 13 and Weights 4, an average of 3.25.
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
                    // The result is a double since Results is a double. Empty is returned when the
                    // weight total is zero.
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
            /// A wrong result type throws InvalidCastException; a null item is rejected by Add.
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
