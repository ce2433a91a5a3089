/*
 * Merges partial weighted averages of type WeightedResult<double, double> into one weighted
 * average. A single shared Instance hands out independent Aggregator objects. Each Aggregator
 * multiplies an incoming average by its weight to recover that partial's weighted sum, then adds
 * the sum and the weight into compensated running totals; GetResult divides the totals. Next
 * returns the same instance, so any further merge levels use this same logic.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageInt32ByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageInt32ByDoubleNextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state, so one instance is shared; all running state lives in
        /// the Aggregator objects it creates.
        /// </summary>
        public static AverageInt32ByDoubleNextAggregation Instance { get; } = new AverageInt32ByDoubleNextAggregation();

        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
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

        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results
            {
                get;
                set;
            }

            private double Weights
            {
                get;
                set;
            }

            /// <summary>
            /// Example: partials (2.0, weight 3) and (5.0, weight 1) give Results 6 + 5 = 11 and
            /// Weights 4, so GetResult yields 2.75 with weight 4.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Partials without a value, such as the Empty result of a group whose weights
                // summed to zero, are skipped and add no weight.
                if (value.HasValue)
                {
                    var result = value.Value * value.Weight;
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, result, ref this.ResultsCompensation);
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, value.Weight, ref this.WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                if (this.Weights != 0)
                {
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Clears both totals and their compensation values so a new merge starts from zero.
            /// </summary>
            public void Reset()
            {
                this.Results = default;
                this.ResultsCompensation = default;
                this.Weights = default;
                this.WeightsCompensation = default;
            }

            /// <summary>
            /// The cast throws InvalidCastException for any other result type. A null item passes
            /// the cast and is then rejected by Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, double>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
