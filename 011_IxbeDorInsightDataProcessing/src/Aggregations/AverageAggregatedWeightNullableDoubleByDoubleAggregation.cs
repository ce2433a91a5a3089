/*
 * Builds a two-level average for models that carry a nullable double value and a weight, with one
 * pair of classes for a plain double weight and one for a nullable double weight. At the first
 * level, an Aggregator created by GetAggregator takes models through Add and skips those whose
 * value is null. It reports the plain mean of the remaining values, tagged with the summed weight
 * of those same models. Next hands back a shared singleton whose Aggregator merges such tagged
 * results into a weighted mean by multiplying each mean by its weight. Both levels keep running
 * sums through Aggregation.AddValueWithCompensation with a paired compensation field, so Reset
 * must clear each pair together.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First-level aggregation for a nullable double value paired with a non-nullable double
    /// weight. It holds only the two selectors, and every aggregator it creates reads them through
    /// its Owner reference.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double?, double>")]
    internal sealed class AverageAggregatedWeightNullableDoubleByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors must be non-null. ResultSelector runs once per added item, and
        /// WeightSelector runs once per counted item.
        /// </summary>
        public AverageAggregatedWeightNullableDoubleByDoubleAggregation(Func<TModel, Double?> resultSelector, Func<TModel, Double> weightSelector)
        {
            // Both checks run at construction, so a missing selector fails here rather than on the
            // first Add.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }
        private Func<TModel, Double?> ResultSelector { get; }
        private Func<TModel, Double> WeightSelector { get; }
        /// <summary>
        /// Each call returns a fresh Aggregator with its own sums and count, so separate groups can
        /// be aggregated at once while sharing the same selectors.
        /// </summary>
        public IAggregator<TModel, WeightedResult<Double, Double>> GetAggregator()
        {
            return new Aggregator(this);
        }
        /// <summary>
        /// Returns the shared singleton rather than a new object. It holds no fields of its own;
        /// state lives only in the aggregators it creates.
        /// </summary>
        public IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>> Next()
        {
            return AverageAggregatedWeightNullableDoubleByDoubleNextAggregation.Instance;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }
        /// <summary>
        /// The non-generic interface view returns the same singleton, so callers that only know
        /// IAggregation&lt;TModel&gt; reach the same second level.
        /// </summary>
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableDoubleByDoubleNextAggregation.Instance;
        }
        /// <summary>
        /// Holds the running state for one group. Results and ResultsCount give the plain mean,
        /// while Weights only tags that mean with the group's total weight. Each sum has its own
        /// compensation field, which AddValueWithCompensation updates by ref.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<Double, Double>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableDoubleByDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }
            private AverageAggregatedWeightNullableDoubleByDoubleAggregation<TModel> Owner { get; set; }
            private Double Weights { get; set; }
            private Double WeightsCompensation = 0;
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Int32 ResultsCount { get; set; }
            public void Add(TModel value)
            {
                // The result selector runs for every model, but a null value drops the model
                // entirely. Its weight is never read and it adds nothing to the count, so weights
                // of skipped models never reach the total.
                var resultValue = this.Owner.ResultSelector(value);
                if (resultValue != null)
                {
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, resultValue.Value, ref this.ResultsCompensation);
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, this.Owner.WeightSelector(value), ref this.WeightsCompensation);
                    // ResultsCount counts only models whose value was non-null, and it is the
                    // divisor in GetResult.
                    this.ResultsCount++;
                }
            }
            /// <summary>
            /// When at least one value was counted, this returns the mean tagged with the total of the
            /// selected double weights. Otherwise it returns Empty.
            /// </summary>
            public WeightedResult<Double, Double> GetResult()
            {
                if (this.ResultsCount != 0)
                {
                    // The mean ignores the weights. Example: values 2 and 4 with weights 1 and 3
                    // give Results 6 and ResultsCount 2, so the result is 3 tagged with weight 4.
                    var result = this.Results / this.ResultsCount;
                    var weight = this.Weights;
                    return AggregationResult.Weighted(result, weight);
                }
                return WeightedResult<Double, Double>.Empty;
            }
            /// <summary>
            /// Zeroes each sum with its compensation and the count, so one aggregator can be reused
            /// for another group. A compensation field left set would carry a correction from the
            /// previous group into the next sum.
            /// </summary>
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.Weights = 0;
                this.WeightsCompensation = 0;
                this.ResultsCount = 0;
            }
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
    /// <summary>
    /// Second level for the double-weight pairing, combining first-level WeightedResult values into
    /// a weight-averaged mean. It has no instance state and a private constructor, so Instance is
    /// the only object.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableDoubleByDoubleNextAggregation :
                      IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightNullableDoubleByDoubleNextAggregation()
        {
        }
        public static AverageAggregatedWeightNullableDoubleByDoubleNextAggregation Instance { get; } = new AverageAggregatedWeightNullableDoubleByDoubleNextAggregation();
        public IAggregator<WeightedResult<Double, Double>, WeightedResult<Double, Double>> GetAggregator()
        {
            return new Aggregator();
        }
        public IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>> Next()
        {
            // Returns itself, so any further level combines results with this same weighted rule.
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
        private sealed class Aggregator : IAggregator<WeightedResult<Double, Double>, WeightedResult<Double, Double>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Double Weights { get; set; }
            private Double WeightsCompensation = 0;
            public void Add(WeightedResult<Double, Double> value)
            {
                // A null argument throws. A result without a value, such as Empty from a group
                // with no counted values, is skipped and adds no weight.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Multiplying the mean by its weight rebuilds that group's share of the
                    // weighted total, so dividing by the summed weights later yields a weighted
                    // mean.
                    var tmp = value.Value * value.Weight;
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, tmp, ref this.ResultsCompensation);
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, value.Weight, ref this.WeightsCompensation);
                }
            }
            public WeightedResult<Double, Double> GetResult()
            {
                // The test is on the total weight, not on a count. It returns Empty when there
                // were no valued inputs, when every weight was zero, or when weights cancel, such
                // as 2 and -2.
                if (this.Weights != 0)
                {
                    // Example: inputs (3, weight 4) and (6, weight 2) give Results 12 + 12 = 24
                    // and Weights 6, so the result is 4 with weight 6.
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }
                return WeightedResult<Double, Double>.Empty;
            }
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.Weights = 0;
                this.WeightsCompensation = 0;
            }
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Bridges the non-generic interface; an item that is not a WeightedResult<double,
                // double> fails at this cast before Add runs.
                var typedItem = (WeightedResult<double, double>)item;
                this.Add(typedItem);
            }
            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
    /// <summary>
    /// Same first-level behavior as the double-weight pairing, except that the weight selector
    /// returns a nullable double.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double?, double?>")]
    internal sealed class AverageAggregatedWeightNullableDoubleByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightNullableDoubleByNullableDoubleAggregation(Func<TModel, Double?> resultSelector, Func<TModel, Double?> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }
        private Func<TModel, Double?> ResultSelector { get; }
        private Func<TModel, Double?> WeightSelector { get; }
        public IAggregator<TModel, WeightedResult<Double, Double>> GetAggregator()
        {
            return new Aggregator(this);
        }
        public IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>> Next()
        {
            return AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation.Instance;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation.Instance;
        }
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<Double, Double>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableDoubleByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }
            private AverageAggregatedWeightNullableDoubleByNullableDoubleAggregation<TModel> Owner { get; set; }
            private Double Weights { get; set; }
            private Double WeightsCompensation = 0;
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Int32 ResultsCount { get; set; }
            public void Add(TModel value)
            {
                var resultValue = this.Owner.ResultSelector(value);
                if (resultValue != null)
                {

                    this.Results = Aggregation.AddValueWithCompensation(this.Results, resultValue.Value, ref this.ResultsCompensation);
                    // A null weight adds 0, but the model still counts toward the mean. Example:
                    // values 5 and 7 with weights null and 3 give mean 6 tagged with weight 3.
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, this.Owner.WeightSelector(value).GetValueOrDefault(), ref this.WeightsCompensation);
                    this.ResultsCount++;
                }
            }
            /// <summary>
            /// The weight is the total of the selected weights, a null weight counting as 0. A group
            /// with no counted values returns Empty.
            /// </summary>
            public WeightedResult<Double, Double> GetResult()
            {
                if (this.ResultsCount != 0)
                {
                    var result = this.Results / this.ResultsCount;
                    var weight = this.Weights;
                    return AggregationResult.Weighted(result, weight);
                }
                return WeightedResult<Double, Double>.Empty;
            }
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.Weights = 0;
                this.WeightsCompensation = 0;
                this.ResultsCount = 0;
            }
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
    /// <summary>
    /// Second level for the nullable-weight pairing. Its logic matches the double-weight second
    /// level, and null weights have already become 0 before reaching it.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation :
                      IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation()
        {
        }
        public static AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation Instance { get; } = new AverageAggregatedWeightNullableDoubleByNullableDoubleNextAggregation();
        public IAggregator<WeightedResult<Double, Double>, WeightedResult<Double, Double>> GetAggregator()
        {
            return new Aggregator();
        }
        public IAggregation<WeightedResult<Double, Double>, WeightedResult<Double, Double>> Next()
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
        private sealed class Aggregator : IAggregator<WeightedResult<Double, Double>, WeightedResult<Double, Double>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }
            private Double Results { get; set; }
            private Double ResultsCompensation = 0;
            private Double Weights { get; set; }
            private Double WeightsCompensation = 0;
            public void Add(WeightedResult<Double, Double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    var tmp = value.Value * value.Weight;
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, tmp, ref this.ResultsCompensation);
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, value.Weight, ref this.WeightsCompensation);
                }
            }
            public WeightedResult<Double, Double> GetResult()
            {
                // Returns Empty when the summed weight is exactly 0. That includes groups whose
                // weights were all null and counted as 0, even though those groups had values.
                if (this.Weights != 0)
                {
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }
                return WeightedResult<Double, Double>.Empty;
            }
            public void Reset()
            {
                this.Results = 0;
                this.ResultsCompensation = 0;
                this.Weights = 0;
                this.WeightsCompensation = 0;
            }
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Any result type other than WeightedResult<double, double> fails at this cast.
                var typedItem = (WeightedResult<double, double>)item;
                this.Add(typedItem);
            }
            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
