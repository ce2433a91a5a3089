/*
 * Merges partial averages that carry an int weight into one weighted average, keeping the weight
 * total as an int. A single shared Instance has no state of its own, and each Aggregator from
 * GetAggregator holds the sums. Next returns the same instance, so merged results can be merged
 * again.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageNullableDoubleByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageNullableDoubleByInt32NextAggregation() { }

        public static AverageNullableDoubleByInt32NextAggregation Instance { get; } = new AverageNullableDoubleByInt32NextAggregation();

        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator() => new Aggregator();

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next() => this;

        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }

            private double Results { get; set; }
            private double ResultsCompensation;

            private int Weights { get; set; }

            public void Add(WeightedResult<double, int> value)
            {
                // Null throws, and results without a value are skipped.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // The int weight is widened for the product. For example, (1.5, weight 2) and
                    // (3, weight 2) merge to (3 + 6) / 4 = 2.25 with weight 4.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                // A zero total, including when every input lacked a value, gives Empty.
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0;
            }

            /// <summary>
            /// The untyped entry casts the item to the int-weighted result before calling the typed
            /// Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, int>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
