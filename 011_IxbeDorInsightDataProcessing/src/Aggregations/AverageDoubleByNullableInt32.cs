/*
 * Computes a weighted average of a double value using a nullable int weight selected from each
 * model. In the first stage, a null weight counts as zero, so that model adds nothing to the
 * weighted sum or the weight total. The aggregator reports sum divided by total weight, with the
 * int total as the weight. Next returns a shared second stage that rebuilds each partial sum as
 * mean times weight and adds them up, letting partial results from separate aggregators merge.
 * Each GetAggregator call returns a new aggregator with its own totals.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double, int?>")]
    internal sealed class AverageDoubleByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageDoubleByNullableInt32Aggregation(Func<TModel, double> resultSelector, Func<TModel, int?> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector { get; }

        /// <summary>
        /// A null from this selector counts as weight zero in Add.
        /// </summary>
        private Func<TModel, int?> WeightSelector { get; }



        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageDoubleByNullableInt32NextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageDoubleByNullableInt32NextAggregation.Instance;
        }




        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageDoubleByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            private AverageDoubleByNullableInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            /// <summary>
            /// Plain int total of the non-null weights. It is both the divisor and the reported
            /// weight.
            /// </summary>
            private int Weights { get; set; }

            private double ResultsCompensation;



            /// <summary>
            /// GetValueOrDefault turns a null weight into 0, so that model's value is multiplied by
            /// zero and the weight total does not move. Example: value 5 with weight null and value
            /// 2 with weight 3 give Results 6 and Weights 3, so the result is 2 with weight 3.
            /// </summary>
            public void Add(TModel value)
            {
                var result = Owner.ResultSelector(value);
                int? weight = Owner.WeightSelector(value);

                double weightedResult = result * weight.GetValueOrDefault();


                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                Weights += weight.GetValueOrDefault();
            }

            /// <summary>
            /// If every weight was null or zero, or the weights cancel to zero, Empty is returned
            /// instead of dividing by zero.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                if (Weights != 0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0.0;
                ResultsCompensation = 0.0;
                Weights = 0;
            }



            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Has no instance state, so the single Instance is shared. Its Next returns itself, so later
    /// combining stages merge the same way.
    /// </summary>
    internal sealed class AverageDoubleByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageDoubleByNullableInt32NextAggregation()
        {
        }

        public static AverageDoubleByNullableInt32NextAggregation Instance { get; } = new AverageDoubleByNullableInt32NextAggregation();



        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator();
        }



        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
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



        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            private double Results { get; set; }

            private int Weights { get; set; }

            private double ResultsCompensation;




            /// <summary>
            /// Partial weights here are plain ints, since nulls were already turned into zero in
            /// the first stage. Example: (2, weight 3) and (5, weight 3) give Results 21 and
            /// Weights 6, so the mean is 3.5. Partials whose HasValue is false are ignored.
            /// </summary>
            public void Add(WeightedResult<double, int> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));


                if (value.HasValue)
                {
                    double weightedResult = value.Value * value.Weight;


                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                    Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                if (Weights != 0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0.0;
                ResultsCompensation = 0.0;
                Weights = 0;
            }




            /// <summary>
            /// Items of any other result type fail this cast with InvalidCastException.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, int>) item;
                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
