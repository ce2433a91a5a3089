/*
 * Computes a weighted average where both the int value and the double weight, selected from each
 * model, may be null. In the first stage, a null weight counts as zero, so that model drops out. A
 * null value with a non-null weight counts as a value of 0 and still adds its weight. Compensated
 * double sums of value times weight and of weight give the quotient, which is reported with the
 * total weight. Next returns a shared second stage that rebuilds each partial sum as mean times
 * weight and adds them, so partial results from separate aggregators merge.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Stores only the two selectors; running sums live in each Aggregator that GetAggregator
    /// creates.
    /// </summary>
    [DebuggerDisplay("<Average, int?, double?>")]
    internal sealed class AverageNullableInt32ByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageNullableInt32ByNullableDoubleAggregation(Func<TModel, int?> resultSelector, Func<TModel, double?> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, int?> ResultSelector { get; }

        private Func<TModel, double?> WeightSelector { get; }



        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageNullableInt32ByNullableDoubleNextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageNullableInt32ByNullableDoubleNextAggregation.Instance;
        }




        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableInt32ByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            private AverageNullableInt32ByNullableDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private double Weights { get; set; }

            private double ResultsCompensation;

            private double WeightsCompensation;




            /// <summary>
            /// Both nulls become zero through GetValueOrDefault. A null weight gives a zero product
            /// and adds nothing to Weights. A null value with a real weight adds 0 to Results but
            /// still adds its weight. Example: (null, 2), (3, null) and (6, 1) give Results 0 + 0 +
            /// 6 = 6 and Weights 3, so the result is 2 with weight 3.
            /// </summary>
            public void Add(TModel value)
            {
                int? result = Owner.ResultSelector(value);
                double? weight = Owner.WeightSelector(value);

                double weightedResult = result.GetValueOrDefault() * weight.GetValueOrDefault();


                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                Weights = Aggregation.AddValueWithCompensation(Weights, weight.GetValueOrDefault(), ref WeightsCompensation);
            }

            /// <summary>
            /// When every weight was null or zero, the weight sum is 0.0 and Empty is returned
            /// instead of dividing by zero.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0.0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Assigning the int literal 0 to the double Weights has the same effect as 0.0; the
            /// compensation fields are cleared along with the sums.
            /// </summary>
            public void Reset()
            {
                Results = 0.0;
                ResultsCompensation = 0.0;
                Weights = 0;
                WeightsCompensation = 0.0;
            }



            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Has no instance state, so the single Instance is shared; Next returns itself, so deeper
    /// combining stages reuse this merge.
    /// </summary>
    internal sealed class AverageNullableInt32ByNullableDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageNullableInt32ByNullableDoubleNextAggregation()
        {
        }

        public static AverageNullableInt32ByNullableDoubleNextAggregation Instance { get; } = new AverageNullableInt32ByNullableDoubleNextAggregation();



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



        /// <summary>
        /// With no access modifier, this nested type is private.
        /// </summary>
        sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            private double Results { get; set; }

            private double Weights { get; set; }

            private double ResultsCompensation;

            private double WeightsCompensation;




            /// <summary>
            /// Example: partials (2, weight 3) and (4, weight 1) give Results 6 + 4 = 10 and
            /// Weights 4, so the merged mean is 2.5. Partials whose HasValue is false leave both
            /// sums untouched.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));


                if (value.HasValue)
                {
                    double weightedResult = value.Value * value.Weight;


                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0.0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0.0;
                ResultsCompensation = 0.0;
                Weights = 0.0;
                WeightsCompensation = 0.0;
            }




            /// <summary>
            /// Items of any other result type fail this cast with InvalidCastException before Add
            /// runs.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, double>)item;
                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
