/*
 * Merges partial weighted averages, each a WeightedResult of average and total weight, into one
 * weighted average. A single stateless Instance is shared, and each GetAggregator call creates an
 * Aggregator holding its own sums. Next returns the same instance, so merging can be repeated on
 * merged results.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageDoubleByNullableDoubleNextAggregation :
        IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageDoubleByNullableDoubleNextAggregation() { }

        public static AverageDoubleByNullableDoubleNextAggregation Instance { get; } = new AverageDoubleByNullableDoubleNextAggregation();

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
                // A null result is rejected. A result without a value is skipped and adds no
                // weight.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Multiplying back by the weight restores each part's weighted sum. For
                    // example, (3, weight 2) and (6, weight 1) merge to (6 + 6) / 3 = 4 with
                    // weight 3.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                // Zero total weight, including when every input lacked a value, yields Empty
                // rather than a division.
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
            /// The untyped entry casts the item to the typed result, then applies the same null and
            /// HasValue rules.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, double>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
