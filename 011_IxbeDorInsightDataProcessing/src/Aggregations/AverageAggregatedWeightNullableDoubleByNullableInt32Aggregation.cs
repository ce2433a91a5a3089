/*
 * Two-level average for models with a nullable double value and a nullable Int32 weight. The first
 * level skips models with a null value and averages the rest without weighting. It tags that mean
 * with the sum of their integer weights, a null weight counting as 0. Its Next returns a shared
 * second-level aggregation that turns each tagged mean back into value times weight, sums those
 * and divides by the total weight. Sums of doubles go through AddValueWithCompensation with a
 * paired compensation field, while the Int32 weight total uses plain addition.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Debugger label naming the value and weight types; the class itself only stores selectors for
    /// the aggregators it creates.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double?, int?>")]

    internal sealed class AverageAggregatedWeightNullableDoubleByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightNullableDoubleByNullableInt32Aggregation(Func<TModel, Double?> resultSelector, Func<TModel, Int32?> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }
        private Func<TModel, Double?> ResultSelector { get; }
        /// <summary>
        /// Returns Int32?; a null here is not an error and is read as a weight of 0 in Add.
        /// </summary>
        private Func<TModel, Int32?> WeightSelector { get; }
        public IAggregator<TModel, WeightedResult<Double, Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }
        public IAggregation<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>> Next()
        {
            return AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation.Instance;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation.Instance;
        }
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<Double, Int32>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableDoubleByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }
            private AverageAggregatedWeightNullableDoubleByNullableInt32Aggregation<TModel> Owner { get; set; }
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Int32 ResultsCount { get; set; }
            private Int32 Weights { get; set; }
            public void Add(TModel value)
            {
                var resultValue = this.Owner.ResultSelector(value);
                if (resultValue != null)
                {
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, resultValue.Value, ref this.ResultsCompensation);
                    this.ResultsCount++;
                    // A model with a value but a null weight still raises ResultsCount. Example:
                    // values 4 and 8 with weights null and 2 give mean 6 tagged with weight 2, so
                    // the 4 still shapes the mean even though it added no weight.
                    this.Weights += this.Owner.WeightSelector(value).GetValueOrDefault();
                }
            }
            /// <summary>
            /// Returns the plain mean of the non-null values, tagged with the total of the
            /// selected weights. Empty is returned when nothing was counted.
            /// </summary>
            public WeightedResult<Double, Int32> GetResult()
            {
                if (this.ResultsCount != 0)
                {
                    var result = this.Results / this.ResultsCount;
                    var weight = this.Weights;
                    return AggregationResult.Weighted(result, weight);
                }
                return WeightedResult<Double, Int32>.Empty;
            }
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.ResultsCount = 0;
                this.Weights = 0;
            }
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
    /// <summary>
    /// Second level for this pairing, with the same logic as the Int32-weight second level. It is
    /// stateless, so the single Instance is shared and Next returns itself.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation : IAggregation<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation()
        {
        }
        public static AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation Instance { get; } = new AverageAggregatedWeightNullableDoubleByNullableInt32NextAggregation();
        public IAggregator<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>> GetAggregator()
        {
            return new Aggregator();
        }
        public IAggregation<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>> Next()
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
        private sealed class Aggregator : IAggregator<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Int32 Weights { get; set; }
            public void Add(WeightedResult<Double, Int32> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Results without a value, such as Empty from a group with no counted values, are
                // skipped; a null argument throws instead.
                if (value.HasValue)
                {
                    var tmp = value.Value * value.Weight;

                    this.Results = Aggregation.AddValueWithCompensation(this.Results, tmp, ref this.ResultsCompensation);
                    this.Weights += value.Weight;
                }
            }
            public WeightedResult<Double, Int32> GetResult()
            {
                // Returns Empty when the integer weights total 0. That happens when every group
                // arrived with null or zero weights, or when positive and negative weights cancel.
                if (this.Weights != 0)
                {
                    // Example: (6.0, weight 2) and (3.0, weight 4) give 12 + 12 = 24 over 6, so
                    // 4.0 with weight 6.
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }
                return WeightedResult<Double, Int32>.Empty;
            }
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.Weights = 0;
            }
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Bridges the non-generic interface; any other result type fails at this cast.
                var typedItem = (WeightedResult<double, int>)item;
                this.Add(typedItem);
            }
            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
