/*
 * Computes a weighted average of a nullable int value using a double weight selected from each
 * model. In the first stage, a null value counts as 0 while its weight is still added. The
 * aggregator keeps compensated double sums of value times weight and of weight, and reports their
 * quotient as a double with the total weight attached. Next returns a shared second stage that
 * rebuilds each partial sum as mean times weight and adds sums and weights, so partial results
 * from separate aggregators merge. Each GetAggregator call returns a new aggregator with its own
 * totals.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Stores only the selectors; the running sums live in each Aggregator.
    /// </summary>
    [DebuggerDisplay("<Average, int?, double>")]
    internal sealed class AverageNullableInt32ByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageNullableInt32ByDoubleAggregation(Func<TModel, int?> resultSelector, Func<TModel, double> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, int?> ResultSelector { get; }

        private Func<TModel, double> WeightSelector { get; }



        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageNullableInt32ByDoubleNextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageNullableInt32ByDoubleNextAggregation.Instance;
        }



        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableInt32ByDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            private AverageNullableInt32ByDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            /// <summary>
            /// Weight total as a double with its own compensation field, since weights can be
            /// fractional.
            /// </summary>
            private double Weights { get; set; }

            private double ResultsCompensation;

            private double WeightsCompensation;


            /// <summary>
            /// GetValueOrDefault turns a null value into 0, and its weight is still added to
            /// Weights, so the model counts as a zero value. Example: value null with weight 1 and
            /// value 4 with weight 1 give Results 4 and Weights 2, so the result is 2. The int
            /// value is widened to double before multiplying.
            /// </summary>
            public void Add(TModel value)
            {
                int? result = Owner.ResultSelector(value);
                double weight = Owner.WeightSelector(value);

                double weightedResult = result.GetValueOrDefault() * weight;


                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                Weights = Aggregation.AddValueWithCompensation(Weights, weight, ref WeightsCompensation);
            }

            /// <summary>
            /// Empty is returned when the weight sum is exactly 0.0, as with no input or only zero
            /// weights; otherwise the quotient is a double even though the inputs are ints.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0.0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Both compensation fields are cleared too, so a reused aggregator starts from the
            /// same state as a new one.
            /// </summary>
            public void Reset()
            {
                Results = 0.0;
                ResultsCompensation = 0.0;
                Weights = 0.0;
                WeightsCompensation = 0.0;
            }



            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Has no instance state, so one Instance is shared. Its Next returns itself for any further
    /// combining stage.
    /// </summary>
    internal sealed class AverageNullableInt32ByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageNullableInt32ByDoubleNextAggregation()
        {
        }

        public static AverageNullableInt32ByDoubleNextAggregation Instance { get; } = new AverageNullableInt32ByDoubleNextAggregation();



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



        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            private double Results { get; set; }

            private double Weights { get; set; }

            private double ResultsCompensation;

            private double WeightsCompensation;




            /// <summary>
            /// Example: partials (2, weight 2) and (5, weight 1) give Results 4 + 5 = 9 and Weights
            /// 3, so the merged mean is 3. Partials whose HasValue is false are skipped, and both
            /// sums stay unchanged.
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
            /// Items of any other result type fail this cast with InvalidCastException.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, double>) item;
                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
