/*
 * Combines partial weighted averages with double weights into one weighted average, the step after
 * the per-model aggregation. The class is a stateless singleton reached through Instance, and each
 * Aggregator from GetAggregator keeps its own compensated sums. Next returns the same instance, so
 * merging can repeat over several levels.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageNullableDoubleByNullableDoubleNextAggregation :
        IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageNullableDoubleByNullableDoubleNextAggregation() { }

        public static AverageNullableDoubleByNullableDoubleNextAggregation Instance { get; } = new AverageNullableDoubleByNullableDoubleNextAggregation();

        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator() => new Aggregator();

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next() => this;

        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }

            private double Results { get; set; }
            private double ResultsCompensation;

            private double Weights { get; set; }
            private double WeightsCompensation;

            public void Add(WeightedResult<double, double> value)
            {
                // Null throws. A result without a value contributes neither value nor weight.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Value times weight recovers each part's weighted sum. For example, (10,
                    // weight 1) and (4, weight 2) merge to (10 + 8) / 3 = 6 with weight 3.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                // No accumulated weight yields Empty instead of a division by zero.
                if (Weights != 0d)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0d;
                WeightsCompensation = 0d;
            }

            /// <summary>
            /// Untyped calls cast the item to the double-weighted result and reuse the typed Add,
            /// including its null check.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, double>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
