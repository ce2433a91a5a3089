/*
 * Builds a two-level average for models with a nullable double value and an Int32 weight. The
 * first-level Aggregator keeps only models whose value is non-null, averages those values plainly
 * and tags the mean with the sum of their integer weights. Next returns a shared singleton whose
 * Aggregator multiplies each tagged mean by its weight, then divides the compensated total by the
 * summed weights. The result is a weighted mean, and further levels recombine it the same way.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Holds just the two selectors. Each call to GetAggregator gives an aggregator with its own
    /// state, which reads them through Owner.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double?, int>")]
    internal sealed class AverageAggregatedWeightNullableDoubleByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required. The result selector runs once per added item; the weight
        /// selector runs once per counted item.
        /// </summary>
        public AverageAggregatedWeightNullableDoubleByInt32Aggregation(Func<TModel, Double?> resultSelector, Func<TModel, Int32> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }
        private Func<TModel, Double?> ResultSelector { get; }
        private Func<TModel, Int32> WeightSelector { get; }
        public IAggregator<TModel, WeightedResult<Double, Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }
        public IAggregation<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>> Next()
        {
            return AverageAggregatedWeightNullableDoubleByInt32NextAggregation.Instance;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableDoubleByInt32NextAggregation.Instance;
        }
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<Double, Int32>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableDoubleByInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }
            private AverageAggregatedWeightNullableDoubleByInt32Aggregation<TModel> Owner { get; set; }
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Int32 ResultsCount { get; set; }
            /// <summary>
            /// Weights is summed as an Int32 with plain addition and has no compensation field,
            /// unlike the double Results; Reset still has to zero it along with the others.
            /// </summary>
            private Int32 Weights { get; set; }
            public void Add(TModel value)
            {
                var resultValue = this.Owner.ResultSelector(value);
                if (resultValue != null)
                {

                    this.Results = Aggregation.AddValueWithCompensation(this.Results, resultValue.Value, ref this.ResultsCompensation);
                    // The weight selector runs only after a non-null value, so weights of skipped
                    // models are never read.
                    this.Weights += this.Owner.WeightSelector(value);
                    this.ResultsCount++;
                }
            }
            public WeightedResult<Double, Int32> GetResult()
            {
                if (this.ResultsCount != 0)
                {
                    // Divides by the count, not by the weights. Example: values 1.5 and 2.5 with
                    // weights 2 and 5 give result 2.0 tagged with weight 7.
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
    /// Second level with no instance state and a private constructor. Instance is shared by every
    /// first-level aggregation of this pairing, and Next returns it again for each further level.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableDoubleByInt32NextAggregation : IAggregation<WeightedResult<Double, Int32>, WeightedResult<Double, Int32>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightNullableDoubleByInt32NextAggregation()
        {
        }
        public static AverageAggregatedWeightNullableDoubleByInt32NextAggregation Instance { get; } = new AverageAggregatedWeightNullableDoubleByInt32NextAggregation();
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

                if (value.HasValue)
                {
                    // The double mean times the Int32 weight is computed in double, so this
                    // product does not use integer arithmetic; only the weight total stays an
                    // Int32.
                    var tmp = value.Value * value.Weight;

                    this.Results = Aggregation.AddValueWithCompensation(this.Results, tmp, ref this.ResultsCompensation);
                    this.Weights += value.Weight;
                }
            }
            public WeightedResult<Double, Int32> GetResult()
            {
                if (this.Weights != 0)
                {
                    // Results is a double, so the division is done in double. Example: (2.0,
                    // weight 7) and (4.0, weight 3) give 14 + 12 = 26 over 10, so 2.6 with weight
                    // 10. A total weight of 0 returns Empty.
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
                // An item of any other result type fails at this cast, before Add's null check.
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
