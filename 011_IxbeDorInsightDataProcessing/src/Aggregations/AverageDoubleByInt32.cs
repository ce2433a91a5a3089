/*
 * Computes a weighted average of a double value using an int weight selected from each model. The
 * first-stage aggregator adds value times weight to a compensated double sum and adds the weight
 * to a plain int total. It reports their quotient with the int total as the weight. Next returns a
 * shared second stage that rebuilds each partial sum as mean times weight and adds sums and
 * weights again, so partial results from separate aggregators merge. Every GetAggregator call
 * yields a new aggregator holding its own totals.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double, int>")]
    internal sealed class AverageDoubleByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageDoubleByInt32Aggregation(Func<TModel, double> resultSelector, Func<TModel, int> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector { get; }

        private Func<TModel, int> WeightSelector { get; }



        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageDoubleByInt32NextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageDoubleByInt32NextAggregation.Instance;
        }



        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageDoubleByInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            private AverageDoubleByInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            /// <summary>
            /// Integer total of weights, summed with plain addition and no compensation. It is the
            /// divisor in GetResult and also the weight reported with the result.
            /// </summary>
            private int Weights { get; set; }

            private double ResultsCompensation;



            /// <summary>
            /// The int weight is widened to double before multiplying. Example: values 1.5 and 3
            /// with weights 2 and 1 give Results 3 + 3 = 6 and Weights 3, so GetResult returns 2
            /// with weight 3.
            /// </summary>
            public void Add(TModel value)
            {
                var result = Owner.ResultSelector(value);
                int weight = Owner.WeightSelector(value);

                double weightedResult = result * weight;


                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                Weights += weight;
            }

            /// <summary>
            /// A total weight of zero returns Empty, including the case of positive and negative
            /// weights that cancel; any other total gives a double division.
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
    /// Has no instance state, so the single Instance is shared; Next returns itself, so deeper
    /// combining stages reuse this merge.
    /// </summary>
    internal sealed class AverageDoubleByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageDoubleByInt32NextAggregation()
        {
        }

        public static AverageDoubleByInt32NextAggregation Instance { get; } = new AverageDoubleByInt32NextAggregation();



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
            /// Example: partials (2, weight 3) and (6, weight 1) give Results 6 + 6 = 12 and
            /// Weights 4, so the merged mean is 3. Partials whose HasValue is false add nothing to
            /// either total.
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
            /// A WeightedResult with a different type argument, or any other result type, fails
            /// this cast with InvalidCastException.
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
