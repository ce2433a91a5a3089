/*
 * Computes a weighted average of a nullable double read from each model, weighted by a nullable
 * int from the same model. Nulls are turned into 0, weighted values are summed as doubles with
 * compensation, and weights are summed as an int. Each GetAggregator call returns a fresh
 * Aggregator with these sums, and Next leads to the shared merge step for int-weighted results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double?, int?>")]
    internal sealed class AverageNullableDoubleByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageNullableDoubleByNullableInt32Aggregation(Func<TModel, double?> resultSelector, Func<TModel, int?> weightSelector)
        {
            // Both selectors are required.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double?> ResultSelector { get; }
        private Func<TModel, int?> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
            => AverageNullableDoubleByNullableInt32NextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableDoubleByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            private AverageNullableDoubleByNullableInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }
            private double ResultsCompensation;

            /// <summary>
            /// Integer weight total, which is the divisor and the reported weight.
            /// </summary>
            private int Weights { get; set; }

            public void Add(TModel value)
            {
                double? result = Owner.ResultSelector(value);
                int? weight = Owner.WeightSelector(value);

                // A null weight drops the model from both totals, while a null value that has a
                // weight adds only its weight. For example, (null, 2), (5, null) and (7, 2) give
                // 14 / 4 = 3.5 with weight 4.
                double weightedResult = result.GetValueOrDefault() * weight.GetValueOrDefault();

                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                Weights += weight.GetValueOrDefault();
            }

            public WeightedResult<double, int> GetResult()
            {
                // A zero total returns Empty rather than dividing.
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                // Zeroes the sum, its compensation and the int total.
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageNullableDoubleByNullableInt32NextAggregation.Instance;
    }
}
