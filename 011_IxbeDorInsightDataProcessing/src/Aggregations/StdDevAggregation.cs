/*
 * Computes the sample standard deviation of an int or double value picked from each model, with
 * nullable variants that skip null selections. Each aggregation holds only its selector, and
 * GetAggregator hands out a new nested Aggregator. That Aggregator keeps a count, a running sum
 * and a running sum of squares, each sum paired with its own compensation field passed by ref to
 * Aggregation.AddValueWithCompensation. GetResult derives the deviation from these totals in one
 * step, so Add may be called any number of times before it. Reset returns all five fields to zero
 * for reuse, and no follow-up aggregation over partial results is offered.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;


    [DebuggerDisplay("<StdDev, int>")]
    internal sealed class StdDevInt32Aggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public StdDevInt32Aggregation(Func<TModel, int> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, int> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        /// <summary>
        /// Returns null, so these deviations cannot be merged from partial results through a second
        /// stage.
        /// </summary>
        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        /// <summary>
        /// Every run gets its own Aggregator, so the running totals are never shared between
        /// callers of GetAggregator.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(StdDevInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private StdDevInt32Aggregation<TModel> Owner { get; }

            /// <summary>
            /// Count, Sum and SqrSum are the only inputs to GetResult. Each compensation field
            /// belongs to the sum of the matching name and is changed only through the helper's ref
            /// argument, which is why they are fields: a property cannot be passed by ref.
            /// </summary>
            private long Count { get; set; }
            private double Sum { get; set; }
            private double SqrSum { get; set; }
            private double SumCompensation;
            private double SqrSumCompensation;


            public void Add(TModel value)
            {
                // The count includes every model added, because a plain int selection is never
                // skipped.
                Count++;

                // The int is widened to double here, so the square on the next lines is computed
                // in double arithmetic and cannot overflow int.
                double doubleValue = Owner.Selector(value);

                Sum = Aggregation.AddValueWithCompensation(Sum, doubleValue, ref SumCompensation);
                // Squares are summed next to the values so the variance can later be found as the
                // sum of squares minus count times mean squared, without storing the inputs.
                SqrSum = Aggregation.AddValueWithCompensation(SqrSum, (doubleValue * doubleValue), ref SqrSumCompensation);
            }


            public ValueResult<double> GetResult()
            {
                // Fewer than two values give Empty, since the divisor Count - 1 would be zero.
                if (Count <= 1L) return ValueResult<double>.Empty;

                var avg = Sum / Count;
                // sv is the sum of squared deviations from the mean. Example: inputs 2, 4, 6 give
                // Sum 12, SqrSum 56 and avg 4, so sv = 56 - 3*4*4 = 8.
                var sv  = SqrSum - (Count * avg * avg);

                // Dividing by Count - 1 gives the sample form, so the example yields sqrt(8 / 2) =
                // 2. For equal inputs, rounding can leave sv at zero or slightly below; the guard
                // then returns 0 instead of the NaN that Math.Sqrt gives for a negative argument.
                return AggregationResult.Value<double>(sv > 0 ? Math.Sqrt(sv / (Count - 1)) : 0);
            }


            public void Reset()
            {
                // All five accumulators are cleared together. A leftover compensation term would
                // skew the next run's sums.
                Count = 0;
                Sum = 0;
                SqrSum = 0;
                SumCompensation = 0;
                SqrSumCompensation = 0;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<StdDev, int?>")]
    internal sealed class StdDevNullableInt32Aggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public StdDevNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, int?> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(StdDevNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private StdDevNullableInt32Aggregation<TModel> Owner { get; }

            private long Count { get; set; }
            private double Sum { get; set; }
            private double SqrSum { get; set; }
            private double SumCompensation;
            private double SqrSumCompensation;


            public void Add(TModel value)
            {
                var nullableIntValue = Owner.Selector(value);
                // Null selections leave Count and both sums untouched, so they are not counted in
                // the n of n - 1. Inputs 5, null, 7 behave exactly like 5, 7.
                if (nullableIntValue != null)
                {
                    Count++;

                    double doubleValue = nullableIntValue.GetValueOrDefault();

                    Sum = Aggregation.AddValueWithCompensation(Sum, doubleValue, ref SumCompensation);
                    SqrSum = Aggregation.AddValueWithCompensation(SqrSum, (doubleValue * doubleValue), ref SqrSumCompensation);
                }
            }


            public ValueResult<double> GetResult()
            {
                // Count covers only non-null values, so a single non-null value among any number
                // of nulls still gives Empty.
                if (Count <= 1L) return ValueResult<double>.Empty;

                var avg = Sum / Count;
                var sv  = SqrSum - (Count * avg * avg);

                return AggregationResult.Value<double>(sv > 0 ? Math.Sqrt(sv / (Count - 1)) : 0);
            }


            public void Reset()
            {
                Count = 0;
                Sum = 0;
                SqrSum = 0;
                SumCompensation = 0;
                SqrSumCompensation = 0;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<StdDev, double>")]
    internal sealed class StdDevDoubleAggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public StdDevDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(StdDevDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private StdDevDoubleAggregation<TModel> Owner { get; }

            private long Count { get; set; }
            private double Sum { get; set; }
            private double SqrSum { get; set; }
            private double SumCompensation;
            private double SqrSumCompensation;


            public void Add(TModel value)
            {
                // Every model is counted, because a plain double selection is never skipped.
                Count++;

                // A double needs no widening and goes straight into both sums.
                var doubleValue = Owner.Selector(value);

                Sum = Aggregation.AddValueWithCompensation(Sum, doubleValue, ref SumCompensation);
                SqrSum = Aggregation.AddValueWithCompensation(SqrSum, (doubleValue * doubleValue), ref SqrSumCompensation);
            }


            public ValueResult<double> GetResult()
            {
                if (Count <= 1L) return ValueResult<double>.Empty;

                var avg = Sum / Count;
                var sv  = SqrSum - (Count * avg * avg);

                return AggregationResult.Value<double>(sv > 0 ? Math.Sqrt(sv / (Count - 1)) : 0);
            }


            public void Reset()
            {
                Count = 0;
                Sum = 0;
                SqrSum = 0;
                SumCompensation = 0;
                SqrSumCompensation = 0;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<StdDev, double?>")]
    internal sealed class StdDevNullableDoubleAggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public StdDevNullableDoubleAggregation(Func<TModel, double?> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double?> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(StdDevNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private StdDevNullableDoubleAggregation<TModel> Owner { get; }

            private long Count { get; set; }
            private double Sum { get; set; }
            private double SqrSum { get; set; }
            private double SumCompensation;
            private double SqrSumCompensation;


            public void Add(TModel value)
            {
                var nullableDoubleValue = Owner.Selector(value);

                // Only non-null selections change the count and the sums, so a run of nulls ends
                // with Count 0 and Empty.
                if (nullableDoubleValue != null)
                {
                    Count++;

                    // The value is known to be non-null here, so GetValueOrDefault returns it
                    // without the check that .Value would repeat.
                    var doubleValue = nullableDoubleValue.GetValueOrDefault();
                    
                    Sum = Aggregation.AddValueWithCompensation(Sum, doubleValue, ref SumCompensation);
                    SqrSum = Aggregation.AddValueWithCompensation(SqrSum, (doubleValue * doubleValue), ref SqrSumCompensation);
                }
            }


            public ValueResult<double> GetResult()
            {
                if (Count <= 1L) return ValueResult<double>.Empty;

                var avg = Sum / Count;
                var sv  = SqrSum - (Count * avg * avg);

                return AggregationResult.Value<double>(sv > 0 ? Math.Sqrt(sv / (Count - 1)) : 0);
            }


            public void Reset()
            {
                Count = 0;
                Sum = 0;
                SqrSum = 0;
                SumCompensation = 0;
                SqrSumCompensation = 0;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
