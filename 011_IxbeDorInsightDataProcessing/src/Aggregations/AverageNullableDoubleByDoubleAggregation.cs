/*
 * Computes a weighted average of a nullable double read from each model, weighted by a non-null
 * double from the same model. Each GetAggregator call gives a fresh Aggregator with separate
 * compensated sums of weighted values and of weights. Next returns the shared merge aggregation
 * that combines such partial results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double?, double>")]
    internal sealed class AverageNullableDoubleByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageNullableDoubleByDoubleAggregation(Func<TModel, double?> resultSelector, Func<TModel, double> weightSelector)
        {
            // Both selectors must be non-null, and the checks run before either one is stored.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double?> ResultSelector { get; }
        private Func<TModel, double> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
            => AverageNullableDoubleByDoubleNextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableDoubleByDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            private AverageNullableDoubleByDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }
            private double ResultsCompensation;

            /// <summary>
            /// Total weight, used as the divisor and reported as the result's weight.
            /// </summary>
            private double Weights { get; set; }
            private double WeightsCompensation;

            public void Add(TModel value)
            {
                double? result = Owner.ResultSelector(value);
                double weight = Owner.WeightSelector(value);

                // A null result is taken as 0 while its weight is still added. For example, (null,
                // weight 2) and (6, weight 1) give 6 / 3 = 2 with weight 3.
                double weightedResult = result.GetValueOrDefault() * weight;

                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                Weights = Aggregation.AddValueWithCompensation(Weights, weight, ref WeightsCompensation);
            }

            public WeightedResult<double, double> GetResult()
            {
                // Zero total weight, from no items or from cancelling weights, returns Empty
                // instead of dividing by zero.
                if (Weights != 0d)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                // All four fields are cleared so the next group starts from zero with no leftover
                // compensation.
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0d;
                WeightsCompensation = 0d;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageNullableDoubleByDoubleNextAggregation.Instance;
    }
}
