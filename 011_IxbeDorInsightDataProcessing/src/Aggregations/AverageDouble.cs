/*
 * Computes an average of a double selected from each model in two stages. The first-stage
 * aggregator adds up the selected values, counts the models, and reports the mean with that count
 * as its weight. Next returns a shared second stage. Its aggregators take those weighted partial
 * results, rebuild each partial sum as mean times weight, and add both sums and weights. That way
 * partial means from separate aggregators merge into the mean of all their inputs. Each
 * GetAggregator call returns a new aggregator with its own running totals, reachable through both
 * the typed and the untyped interfaces.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Holds only the selector and no running totals; every total lives in the Aggregator instances
    /// it hands out.
    /// </summary>
    [DebuggerDisplay("<Average, double>")]
    internal sealed class AverageDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageDoubleAggregation(Func<TModel, double> resultSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));

            ResultSelector = resultSelector;
        }

        private Func<TModel, double> ResultSelector { get; }


        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageDoubleNextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageDoubleNextAggregation.Instance;
        }



        /// <summary>
        /// The owner is kept only to reach its ResultSelector on each Add.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public AverageDoubleAggregation<TModel> Owner { get; }

            /// <summary>
            /// Running sum of selected values. ResultsCompensation is passed by ref to the summing
            /// helper on every Add, so the two belong together and are cleared together in Reset.
            /// </summary>
            private double Results { get; set; }

            private int Weights { get; set; }

            private double ResultsCompensation;


            public void Add(TModel value)
            {
                var result = Owner.ResultSelector(value);

                Results = Aggregation.AddValueWithCompensation(Results, result, ref ResultsCompensation);

                Weights++;
            }

            /// <summary>
            /// Example: adding 1, 2 and 3 gives Results 6 and Weights 3, so the result is mean 2
            /// with weight 3. With a count of zero, which is the case after creation or Reset,
            /// Empty is returned instead of dividing by zero.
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
    /// Has no instance state, so the single Instance serves every caller. Its Next returns itself,
    /// so any further combining stage applies the same merge.
    /// </summary>
    internal sealed class AverageDoubleNextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageDoubleNextAggregation()
        {
        }

        public static AverageDoubleNextAggregation Instance { get; } = new AverageDoubleNextAggregation();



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
            /// Weighting each mean by its count keeps partials of different sizes in proportion.
            /// Example: partials (2, weight 3) and (10, weight 1) give Results 6 + 10 = 16 and
            /// Weights 4, so the merged mean is 4, the mean of 1, 2, 3 and 10. Inputs whose
            /// HasValue is false change neither total.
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
            /// An item that is not a WeightedResult&lt;double, int&gt; fails this cast with
            /// InvalidCastException before Add runs.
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
