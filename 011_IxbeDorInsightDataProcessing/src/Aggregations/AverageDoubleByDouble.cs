/*
 * Computes a weighted average where both the value and its weight are doubles selected from each
 * model. The first-stage aggregator adds value times weight to one running sum and the weight to
 * another. It reports their quotient with the total weight attached. Next returns a shared second
 * stage that takes such results, turns each mean back into mean times weight, and adds sums and
 * weights the same way, so partial results merge without losing their relative sizes. Both running
 * sums go through the compensated summing helper, each with its own compensation field.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Stores only the two selectors; running totals live in each Aggregator, and GetAggregator
    /// creates a new one per call.
    /// </summary>
    [DebuggerDisplay("<Average, double, double>")]
    internal sealed class AverageDoubleByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageDoubleByDoubleAggregation(Func<TModel, double> resultSelector, Func<TModel, double> weightSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector { get; }

        private Func<TModel, double> WeightSelector { get; }



        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }



        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageDoubleByDoubleNextAggregation.Instance;
        }




        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageDoubleByDoubleNextAggregation.Instance;
        }




        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageDoubleByDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            private AverageDoubleByDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            /// <summary>
            /// Sum of weights kept as a double with its own compensation, because selected weights
            /// can be fractional.
            /// </summary>
            private double Weights { get; set; }

            private double ResultsCompensation;

            private double WeightsCompensation;



            /// <summary>
            /// Example: values 2 and 4 with weights 0.5 and 1.5 give Results 1 + 6 = 7 and Weights
            /// 2, so GetResult returns 3.5 with weight 2. A zero weight adds nothing to either sum,
            /// so that model drops out of the average.
            /// </summary>
            public void Add(TModel value)
            {
                var result = Owner.ResultSelector(value);
                double weight = Owner.WeightSelector(value);

                double weightedResult = result * weight;


                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);

                Weights = Aggregation.AddValueWithCompensation(Weights, weight, ref WeightsCompensation);
            }

            /// <summary>
            /// Empty is returned whenever the weight sum is exactly 0.0. This happens with no
            /// input, with only zero weights, or when positive and negative weights cancel out.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0.0)
                    return AggregationResult.Weighted(Results / Weights, Weights);


                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Both compensation fields are cleared along with the sums; otherwise a reused
            /// aggregator would feed the previous run's compensation into the next run's sums.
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
    /// Has no instance state, so one Instance is shared. Its Next returns itself, so every later
    /// combining stage merges in the same way.
    /// </summary>
    internal sealed class AverageDoubleByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageDoubleByDoubleNextAggregation()
        {
        }

        public static AverageDoubleByDoubleNextAggregation Instance { get; } = new AverageDoubleByDoubleNextAggregation();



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
            /// Example: partials (3.5, weight 2) and (1, weight 2) give Results 7 + 2 = 9 and
            /// Weights 4, so the merged mean is 2.25. Partials whose HasValue is false are skipped
            /// and leave both sums unchanged.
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
