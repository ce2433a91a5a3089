/*
 * Sums an int or double value picked from each model, with nullable variants that skip nulls. Each
 * kind also has a singleton second-stage aggregation that adds up the ValueResult outputs of
 * several first-stage aggregators. A first-stage Next returns that singleton, and the singleton's
 * Next returns itself, so partial totals can be combined through any number of levels. Every
 * aggregator tracks an Any flag, so a run with nothing to add reports Empty rather than zero.
 * Double sums pass a compensation field by ref to Aggregation.AddValueWithCompensation on every
 * addition, while int sums use plain addition.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;


    [DebuggerDisplay("<Sum, int>")]
    internal sealed class SumInt32Aggregation<TModel>
      :   IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public SumInt32Aggregation(Func<TModel, int> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, int> Selector { get; }


        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }


        /// <summary>
        /// Points to the stage that combines this aggregation's partial results. Both Next
        /// overloads return the same singleton.
        /// </summary>
        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return SumInt32NextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return SumInt32NextAggregation.Instance;
        }


        /// <summary>
        /// A new Aggregator is made per GetAggregator call, so each run keeps its own total and Any
        /// flag.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(SumInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SumInt32Aggregation<TModel> Owner { get; }

            private int Value { get; set; }
            /// <summary>
            /// Any separates an empty run from one whose values summed to zero: no models gives
            /// Empty, while 3 and -3 give a value of 0.
            /// </summary>
            private bool Any { get; set; }


            public void Add(TModel value)
            {
                // Integer addition is exact, so unlike the double sums there is no compensation
                // term to carry.
                Value = Value + Owner.Selector(value);

                Any = true;
            }


            public ValueResult<int> GetResult()
            {
                if (!Any) return ValueResult<int>.Empty;

                return AggregationResult.Value<int>(Value);
            }


            public void Reset()
            {
                Value = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    /// <summary>
    /// Combines int sums produced by earlier stages. It has no state of its own, so the one shared
    /// Instance serves every caller, and each GetAggregator call returns a fresh Aggregator that
    /// holds the running total.
    /// </summary>
    internal sealed class SumInt32NextAggregation
      :   IAggregation<ValueResult<int>, ValueResult<int>>, IAggregation<IAggregationResult>
    {
        /// <summary>
        /// The constructor is private, so Instance is the only object of this type.
        /// </summary>
        private SumInt32NextAggregation()
        {
        }


        public static SumInt32NextAggregation Instance { get; } = new SumInt32NextAggregation();


        public IAggregator<ValueResult<int>, ValueResult<int>> GetAggregator()
        {
            return new Aggregator();
        }


        /// <summary>
        /// Returning itself means a sum of sums is combined again by this same stage, so chains of
        /// any depth end here.
        /// </summary>
        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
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


        private sealed class Aggregator : IAggregator<ValueResult<int>, ValueResult<int>>, IAggregator<IAggregationResult>
        {
            private int Value { get; set; }
            private bool Any { get; set; }


            public void Add(ValueResult<int> value)
            {
                // A null partial result is rejected with an exception, while an Empty one is
                // simply skipped.
                if (value == null) throw new ArgumentNullException("value");

                // Only partials that carry a value count. Adding Empty, 5 and Empty gives 5, and
                // adding only Empty results gives Empty.
                if (value.HasValue)
                {
                    Value = Value + value.Value;
                    Any = true;
                }
            }


            public ValueResult<int> GetResult()
            {
                if (!Any) return ValueResult<int>.Empty;

                return AggregationResult.Value<int>(Value);
            }


            public void Reset()
            {
                Value = 0;
                Any = false;
            }


            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // The untyped path casts to ValueResult<int>. A result of any other type makes the
                // cast throw before anything is added.
                var value = (ValueResult<int>)item;

                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<Sum, int?>")]
    internal sealed class SumNullableInt32Aggregation<TModel>
      :   IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public SumNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, int?> Selector { get; }


        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }


        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return SumNullableInt32NextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return SumNullableInt32NextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(SumNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SumNullableInt32Aggregation<TModel> Owner { get; }

            private int Value { get; set; }
            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var nullableIntValue = Owner.Selector(value);
                // Null selections are skipped and leave Any unset, so an input made only of nulls
                // yields Empty rather than 0.
                if (nullableIntValue != null)
                {
                    Value = Value + nullableIntValue.GetValueOrDefault();
                    Any = true;
                }
            }


            public ValueResult<int> GetResult()
            {
                if (!Any) return ValueResult<int>.Empty;

                return AggregationResult.Value<int>(Value);
            }


            public void Reset()
            {
                Value = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    /// <summary>
    /// Combines the results of SumNullableInt32Aggregation. Nulls were already left out in the
    /// first stage, so its logic matches the plain int combiner: it adds partials that have a value
    /// and skips Empty ones.
    /// </summary>
    internal sealed class SumNullableInt32NextAggregation
      :   IAggregation<ValueResult<int>, ValueResult<int>>, IAggregation<IAggregationResult>
    {
        private SumNullableInt32NextAggregation()
        {
        }


        public static SumNullableInt32NextAggregation Instance { get; } = new SumNullableInt32NextAggregation();


        public IAggregator<ValueResult<int>, ValueResult<int>> GetAggregator()
        {
            return new Aggregator();
        }


        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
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


        private sealed class Aggregator : IAggregator<ValueResult<int>, ValueResult<int>>, IAggregator<IAggregationResult>
        {
            private int Value { get; set; }
            private bool Any { get; set; }


            public void Add(ValueResult<int> value)
            {
                // A null partial throws, which is separate from an Empty partial; an Empty partial
                // is accepted and ignored.
                if (value == null) throw new ArgumentNullException("value");

                if (value.HasValue)
                {
                    Value = Value + value.Value;
                    Any = true;
                }
            }


            public ValueResult<int> GetResult()
            {
                if (!Any) return ValueResult<int>.Empty;

                return AggregationResult.Value<int>(Value);
            }


            public void Reset()
            {
                Value = 0;
                Any = false;
            }


            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Only ValueResult<int> is accepted here, so feeding this stage results from a
                // double sum fails at the cast.
                var value = (ValueResult<int>)item;

                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<Sum, double>")]
    internal sealed class SumDoubleAggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public SumDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return SumDoubleNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return SumDoubleNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(SumDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SumDoubleAggregation<TModel> Owner { get; }

            /// <summary>
            /// Value and ValueCompensation form a pair. The compensation is a plain field because
            /// it is passed by ref, and the helper updates it on every addition.
            /// </summary>
            private double Value { get; set; }
            private bool Any { get; set; }
            private double ValueCompensation;


            public void Add(TModel value)
            {
                var doubleValue = Owner.Selector(value);
            
                // The helper returns the new total and adjusts ValueCompensation in place, so both
                // must be kept and cleared together.
                Value = Aggregation.AddValueWithCompensation(Value, doubleValue, ref ValueCompensation);

                Any = true;
            }


            public ValueResult<double> GetResult()
            {
                if (!Any) return ValueResult<double>.Empty;

                return AggregationResult.Value<double>(Value);
            }


            public void Reset()
            {
                Value = 0;
                // Clearing the compensation along with the total keeps a correction left from the
                // previous run out of the next one.
                ValueCompensation = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    /// <summary>
    /// Combines double sums produced by earlier stages. Each of its aggregators runs the partial
    /// totals through the same compensated helper with its own correction field, and the shared
    /// Instance itself holds no state.
    /// </summary>
    internal sealed class SumDoubleNextAggregation
      :   IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private SumDoubleNextAggregation()
        {
        }


        public static SumDoubleNextAggregation Instance { get; } = new SumDoubleNextAggregation();


        public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
        {
            return new Aggregator();
        }


        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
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

        
        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            private double Value { get; set; }
            private bool Any { get; set; }
            private double ValueCompensation;


            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                if (value.HasValue)
                {
                    // Empty partials are skipped. A partial of 0.0 still counts and sets Any, so
                    // the combined result is 0.0 rather than Empty.
                    Value = Aggregation.AddValueWithCompensation(Value, value.Value, ref ValueCompensation);
                    Any = true;
                }
            }


            public ValueResult<double> GetResult()
            {
                if (!Any) return ValueResult<double>.Empty;

                return AggregationResult.Value<double>(Value);
            }


            public void Reset()
            {
                Value = 0;
                ValueCompensation = 0;
                Any = false;
            }


            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Expects ValueResult<double>; passing an int result fails at the cast, so int and
                // double stages cannot be mixed.
                var value = (ValueResult<double>)item;

                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<Sum, double?>")]
    internal sealed class SumNullableDoubleAggregation<TModel>
      :   IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public SumNullableDoubleAggregation(Func<TModel, double?> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double?> Selector { get; }


        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return SumNullableDoubleNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return SumNullableDoubleNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(SumNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SumNullableDoubleAggregation<TModel> Owner { get; }

            private double Value { get; set; }
            private bool Any { get; set; }
            private double ValueCompensation;


            public void Add(TModel value)
            {
                var nullableDoubleValue = Owner.Selector(value);
                
                // Null selections are skipped, leaving both the total and its compensation
                // unchanged.
                if (nullableDoubleValue != null)
                {
                    Value = Aggregation.AddValueWithCompensation(Value, nullableDoubleValue.GetValueOrDefault(), ref ValueCompensation);
                    Any = true;
                }
            }


            public ValueResult<double> GetResult()
            {
                // Any is set only by non-null selections, so an input made only of nulls gives
                // Empty.
                if (!Any) return ValueResult<double>.Empty;

                return AggregationResult.Value<double>(Value);
            }


            public void Reset()
            {
                Value = 0;
                ValueCompensation = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    /// <summary>
    /// Combines the results of SumNullableDoubleAggregation. It uses the same compensated addition
    /// as the plain double combiner, and by this stage nulls have already become Empty results or
    /// been left out.
    /// </summary>
    internal sealed class SumNullableDoubleNextAggregation
      :   IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private SumNullableDoubleNextAggregation()
        {
        }


        public static SumNullableDoubleNextAggregation Instance { get; } = new SumNullableDoubleNextAggregation();


        public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
        {
            return new Aggregator();
        }


        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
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
        

        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            private double Value { get; set; }
            private bool Any { get; set; }
            private double ValueCompensation;


            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException("value");

                if (value.HasValue)
                {
                    // Each partial that has a value is added with compensation, and Empty partials
                    // neither change the total nor set Any.
                    Value = Aggregation.AddValueWithCompensation(Value, value.Value, ref ValueCompensation);
                    Any = true;
                }
            }


            public ValueResult<double> GetResult()
            {
                if (!Any) return ValueResult<double>.Empty;

                return AggregationResult.Value<double>(Value);
            }


            public void Reset()
            {
                Value = 0;
                ValueCompensation = 0;
                Any = false;
            }


            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // A result of any type other than ValueResult<double> makes this cast throw before
                // the typed Add runs.
                var value = (ValueResult<double>)item;

                Add(value);
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
