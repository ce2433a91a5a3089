/*
 * Computes a weighted average of a nullable double read from each model, weighted by an int from
 * the same model. The weighted values are summed as doubles with compensation, while the weights
 * are summed as an int. Each GetAggregator call returns a fresh Aggregator holding these sums, and
 * Next returns the shared merge aggregation for int-weighted results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double?, int>")]
    internal sealed class AverageNullableDoubleByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageNullableDoubleByInt32Aggregation(Func<TModel, double?> resultSelector, Func<TModel, int> weightSelector)
        {
            // A null selector throws at construction.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double?> ResultSelector { get; }
        private Func<TModel, int> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
            => AverageNullableDoubleByInt32NextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableDoubleByInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            private AverageNullableDoubleByInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }
            private double ResultsCompensation;

            /// <summary>
            /// Integer total of the weights, used as the divisor and as the reported weight.
            /// </summary>
            private int Weights { get; set; }

            public void Add(TModel value)
            {
                double? result = Owner.ResultSelector(value);
                int weight = Owner.WeightSelector(value);

                // A null result counts as 0, but its weight is still added. For example, (null, 1)
                // and (9, 2) give 18 / 3 = 6 with weight 3.
                double weightedResult = result.GetValueOrDefault() * weight;

                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                Weights += weight;
            }

            public WeightedResult<double, int> GetResult()
            {
                // A zero integer total returns Empty. In the division the int total is widened to
                // double.
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                // Clears the sum, its compensation and the int total.
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageNullableDoubleByInt32NextAggregation.Instance;
    }
}
