/*
 * Computes weighted averages in two stages over models read through a pair of selectors, for six
 * combinations of value and weight types. Each first-stage aggregation stores the value and weight
 * selectors and gives out a fresh Aggregator per call. That aggregator takes the plain mean of the
 * selected values and the sum of the selected weights, and returns both as one WeightedResult.
 * Next returns a stateless singleton whose aggregators combine such results as sum(value × weight)
 * / sum(weight) and carry the total weight forward; its own Next returns itself, so the combine
 * step can repeat at further levels. Aggregators hold running sums and must be Reset or replaced
 * before reuse.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    #region 'int' Aggregations

    #region int?

    /// <summary>
    /// First stage for nullable int values with double weights. An item whose value is null is
    /// skipped entirely, so its weight is not counted either.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, int?, double>")]
    internal sealed class AverageAggregatedWeightNullableInt32ByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required, so a null selector fails here rather than on the first Add.
        /// </summary>
        public AverageAggregatedWeightNullableInt32ByDoubleAggregation(Func<TModel, int?> resultSelector, Func<TModel, double> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            // The selectors are only stored here; neither is invoked until an Aggregator's Add.
            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        /// <summary>
        /// The nested Aggregator reads this through its Owner reference. The aggregation itself
        /// holds no running state, so one instance can give out many independent aggregators.
        /// </summary>
        private Func<TModel, int?> ResultSelector
        {
            get;
        }

        private Func<TModel, double> WeightSelector
        {
            get;
        }

        /// <summary>
        /// Each call returns a new Aggregator with zeroed sums, so aggregators from the same
        /// aggregation never share totals.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// The shared stateless singleton below combines this stage's results, weighting each mean
        /// by its summed weight.
        /// </summary>
        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageAggregatedWeightNullableInt32ByDoubleNextAggregation.Instance;
        }

        /// <summary>
        /// The explicit non-generic members return the same kinds of objects as the typed ones, so
        /// callers holding either interface get the same behaviour.
        /// </summary>
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableInt32ByDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableInt32ByDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightNullableInt32ByDoubleAggregation<TModel> Owner { get; set; }

            /// <summary>
            /// A plain double sum of the int values, without the compensation used for double
            /// inputs. Divided by ResultsCount it gives the unweighted mean.
            /// </summary>
            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private double Weights { get; set; }

            /// <summary>
            /// The weight selector runs only for items with a non-null value, so a null value drops
            /// the whole item. Values 2, null, 6 with weights 1.5, 9, 0.5 give mean 4 and weight 2.
            /// </summary>
            public void Add(TModel value)
            {
                int? v = Owner.ResultSelector(value);

                if (v != null)
                {
                    Results += v.GetValueOrDefault();

                    ResultsCount++;
                    Weights += Owner.WeightSelector(value);
                }
            }

            /// <summary>
            /// The weights play no part in the mean at this stage; they are only summed. Empty is
            /// returned only when no non-null value was added, so a group whose weights sum to zero
            /// still yields its mean.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    double w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Clears all three running totals so the aggregator can start a new group. Without
            /// this, the next group would inherit the previous sums.
            /// </summary>
            public void Reset()
            {
                Results = 0;
                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage returned by Next of the int?-by-double first stage for any TModel. It has no
    /// state of its own, so one Instance is shared and each aggregator carries the state.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableInt32ByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        /// <summary>
        /// The constructor is private so that Instance is the only object of this type.
        /// </summary>
        private AverageAggregatedWeightNullableInt32ByDoubleNextAggregation()
        {
        }

        /// <summary>
        /// Created once when the type is initialised. Every Next call on the matching first stage
        /// returns this same object.
        /// </summary>
        public static AverageAggregatedWeightNullableInt32ByDoubleNextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightNullableInt32ByDoubleNextAggregation();

        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// Returns itself so that combined results can be combined again, by the same rule, at
        /// further levels.
        /// </summary>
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
            /// <summary>
            /// Running compensation terms, passed by ref to Aggregation.AddValueWithCompensation
            /// together with their sums. Each term must stay paired with its own sum and be cleared
            /// with it.
            /// </summary>
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results { get; set; }

            private double Weights { get; set; }

            /// <summary>
            /// Each incoming mean is scaled back to a weighted sum before it is added. Results
            /// (mean 4, weight 2) and (mean 10, weight 1) give Results 18 and Weights 3. Results
            /// without a value are skipped, and a null result throws.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            /// <summary>
            /// Divides the weighted sum by the total weight, so the example above yields 6 with
            /// weight 3. A total of exactly zero, including when only zero-weight results were
            /// added, returns Empty instead of dividing.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Clears the compensation terms along with the sums, because a leftover term would
            /// carry into the first total of the next group.
            /// </summary>
            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
                WeightsCompensation = 0;
            }

            /// <summary>
            /// Casts to the typed result before delegating, so an item of another result type fails
            /// at the cast, before Add sees it.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, double> value = (WeightedResult<double, double>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #region int?

    /// <summary>
    /// Same first stage, but with a nullable double weight. A null weight counts as zero, while a
    /// null value still drops the item and its weight.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, int?, double?>")]
    internal sealed class AverageAggregatedWeightNullableInt32ByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightNullableInt32ByNullableDoubleAggregation(Func<TModel, int?> resultSelector, Func<TModel, double?> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, int?> ResultSelector
        {
            get;
        }

        private Func<TModel, double?> WeightSelector
        {
            get;
        }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageAggregatedWeightNullableInt32ByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightNullableInt32ByNullableDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private double Weights { get; set; }

            /// <summary>
            /// Values 3 and 5 with weights null and 2 give mean 4 and weight 2, because the null
            /// weight adds nothing.
            /// </summary>
            public void Add(TModel value)
            {
                int? v = Owner.ResultSelector(value);

                if (v != null)
                {
                    Results += v.GetValueOrDefault();

                    ResultsCount++;
                    Weights += Owner.WeightSelector(value).GetValueOrDefault();
                }
            }

            /// <summary>
            /// Because null weights count as zero, a group whose weights are all null still returns
            /// its mean, with weight 0. A weight of 0 adds nothing to either sum in the combining
            /// stage.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    double w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage for the int?-by-double? first stage. It uses the same rule as the
    /// int?-by-double combining stage: each mean is weighted by its weight.
    /// </summary>
    internal sealed class AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation()
        {
        }

        public static AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightNullableInt32ByNullableDoubleNextAggregation();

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
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results { get; set; }

            private double Weights { get; set; }

            /// <summary>
            /// Weights arrive already summed per group. Null weights from the first stage show up
            /// here only as smaller or zero weights.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
                WeightsCompensation = 0;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, double> value = (WeightedResult<double, double>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #endregion

    #region 'double' Aggregations

    #region double

    /// <summary>
    /// First stage for double values with int weights. Neither selector is nullable, so every item
    /// counts, and both selectors run for each item.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double, int>")]
    internal sealed class AverageAggregatedWeightDoubleByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightDoubleByInt32Aggregation(Func<TModel, double> resultSelector, Func<TModel, int> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector
        {
            get;
        }

        private Func<TModel, int> WeightSelector
        {
            get;
        }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageAggregatedWeightDoubleByInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightDoubleByInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            /// <summary>
            /// Compensation term for the double value sum only. The int weight total uses plain
            /// integer addition.
            /// </summary>
            private double ResultsCompensation;

            public Aggregator(AverageAggregatedWeightDoubleByInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightDoubleByInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private int Weights { get; set; }

            /// <summary>
            /// Values go through the compensated sum, unlike in the int? stages. Values 1.5 and 2.5
            /// with weights 3 and 4 give mean 2 and weight 7.
            /// </summary>
            public void Add(TModel value)
            {
                double v = Owner.ResultSelector(value);

                Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);

                ResultsCount++;
                Weights += Owner.WeightSelector(value);
            }

            /// <summary>
            /// An empty group returns Empty. Otherwise the int weight total is reported as an int,
            /// with no conversion to double.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    int w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, int>.Empty;
            }

            /// <summary>
            /// Compensation is cleared together with Results, so a reused aggregator starts its
            /// value sum from zero.
            /// </summary>
            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage for double-by-int results. The weighted value sum is a compensated double,
    /// but the weight total stays an int.
    /// </summary>
    internal sealed class AverageAggregatedWeightDoubleByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightDoubleByInt32NextAggregation()
        {
        }

        public static AverageAggregatedWeightDoubleByInt32NextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightDoubleByInt32NextAggregation();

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
            private double ResultsCompensation;

            private double Results { get; set; }

            private int Weights { get; set; }

            /// <summary>
            /// Value × Weight multiplies a double by an int and gives a double product. Results
            /// (mean 2, weight 7) and (mean 5, weight 3) give Results 29 and Weights 10.
            /// </summary>
            public void Add(WeightedResult<double, int> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights += value.Weight;
                }
            }

            /// <summary>
            /// Results / Weights divides a double by the int total, so the example gives 2.9 with
            /// weight 10. A total of zero returns Empty.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, int> value = (WeightedResult<double, int>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #region double

    /// <summary>
    /// Same as the double-by-int first stage, except the weight selector may return null. A null
    /// weight counts as zero, and the value still enters the mean.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double, int?>")]
    internal sealed class AverageAggregatedWeightDoubleByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightDoubleByNullableInt32Aggregation(Func<TModel, double> resultSelector, Func<TModel, int?> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector
        {
            get;
        }

        private Func<TModel, int?> WeightSelector
        {
            get;
        }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            return AverageAggregatedWeightDoubleByNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightDoubleByNullableInt32NextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            private double ResultsCompensation;

            public Aggregator(AverageAggregatedWeightDoubleByNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightDoubleByNullableInt32Aggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private int Weights { get; set; }

            /// <summary>
            /// Here the null can only be in the weight, not the value, so the item is still
            /// counted. Values 2 and 4 with weights null and 5 give mean 3 and weight 5.
            /// </summary>
            public void Add(TModel value)
            {
                double v = Owner.ResultSelector(value);

                Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);

                ResultsCount++;
                Weights += Owner.WeightSelector(value).GetValueOrDefault();
            }

            /// <summary>
            /// The mean counts every added item, including those whose weight was null.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    int w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage for double-by-int? results. Nulls were already turned into zero in the int
    /// totals, so it combines by the same rule as the double-by-int stage.
    /// </summary>
    internal sealed class AverageAggregatedWeightDoubleByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightDoubleByNullableInt32NextAggregation()
        {
        }

        public static AverageAggregatedWeightDoubleByNullableInt32NextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightDoubleByNullableInt32NextAggregation();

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
            private double ResultsCompensation;

            private double Results { get; set; }

            private int Weights { get; set; }

            /// <summary>
            /// A result with weight 0 adds 0 to both sums, so it leaves the combined mean
            /// unchanged.
            /// </summary>
            public void Add(WeightedResult<double, int> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, int> value = (WeightedResult<double, int>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #region double

    /// <summary>
    /// First stage with double values and double weights. Every item counts toward both the mean
    /// and the weight total.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double, double>")]
    internal sealed class AverageAggregatedWeightDoubleByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightDoubleByDoubleAggregation(Func<TModel, double> resultSelector, Func<TModel, double> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector
        {
            get;
        }

        private Func<TModel, double> WeightSelector
        {
            get;
        }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageAggregatedWeightDoubleByDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightDoubleByDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            /// <summary>
            /// Only the value sum is compensated in this stage, and Weights uses plain addition.
            /// The combining stage compensates both sums.
            /// </summary>
            private double ResultsCompensation;

            public Aggregator(AverageAggregatedWeightDoubleByDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightDoubleByDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private double Weights { get; set; }

            /// <summary>
            /// Values 1, 2 and 6 with weights 0.5, 0.5 and 1 give mean 3 and weight 2.
            /// </summary>
            public void Add(TModel value)
            {
                double v = Owner.ResultSelector(value);

                Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);

                ResultsCount++;
                Weights += Owner.WeightSelector(value);
            }

            /// <summary>
            /// Empty comes only from a group with no items, because every Add increments
            /// ResultsCount.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    double w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage for double-by-double results. Both the weighted value sum and the weight
    /// total go through compensated addition.
    /// </summary>
    internal sealed class AverageAggregatedWeightDoubleByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightDoubleByDoubleNextAggregation()
        {
        }

        public static AverageAggregatedWeightDoubleByDoubleNextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightDoubleByDoubleNextAggregation();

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
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results { get; set; }

            private double Weights { get; set; }

            /// <summary>
            /// Each group contributes its first-stage mean times its summed weight, not a sum of
            /// per-item products. The combined value is therefore a weight-weighted average of the
            /// group means.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
                WeightsCompensation = 0;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, double> value = (WeightedResult<double, double>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #region double

    /// <summary>
    /// First stage with a double value and a nullable double weight. A null weight adds zero, while
    /// the value is still averaged.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("<AverageAggregatedWeight, double, double?>")]
    internal sealed class AverageAggregatedWeightDoubleByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageAggregatedWeightDoubleByNullableDoubleAggregation(Func<TModel, double> resultSelector, Func<TModel, double?> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }
            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector
        {
            get;
        }

        private Func<TModel, double?> WeightSelector
        {
            get;
        }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageAggregatedWeightDoubleByNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightDoubleByNullableDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            private double ResultsCompensation;

            public Aggregator(AverageAggregatedWeightDoubleByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private AverageAggregatedWeightDoubleByNullableDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }

            private int ResultsCount { get; set; }
            private double Weights { get; set; }

            /// <summary>
            /// Values 1 and 3 with weights 2.5 and null give mean 2 and weight 2.5.
            /// </summary>
            public void Add(TModel value)
            {
                double v = Owner.ResultSelector(value);

                Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);

                ResultsCount++;
                Weights += Owner.WeightSelector(value).GetValueOrDefault();
            }

            public WeightedResult<double, double> GetResult()
            {
                if (ResultsCount != 0)
                {
                    double i = Results / ResultsCount;
                    double w = Weights;

                    return AggregationResult.Weighted(i, w);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Also resets the count, so GetResult after Reset returns Empty until the next Add.
            /// </summary>
            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }

    /// <summary>
    /// Combining stage for double-by-double? results, using the same rule as the double-by-double
    /// one.
    /// </summary>
    internal sealed class AverageAggregatedWeightDoubleByNullableDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageAggregatedWeightDoubleByNullableDoubleNextAggregation()
        {
        }

        public static AverageAggregatedWeightDoubleByNullableDoubleNextAggregation Instance
        {
            get;
        } = new AverageAggregatedWeightDoubleByNullableDoubleNextAggregation();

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
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results { get; set; }

            private double Weights { get; set; }

            /// <summary>
            /// value.Weight is a plain double here; nullable weights exist only in the first
            /// stage's selector.
            /// </summary>
            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    double v = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, v, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            /// <summary>
            /// Returns Empty only when the compensated weight total is exactly zero. Otherwise it
            /// returns the weighted mean with that total.
            /// </summary>
            public WeightedResult<double, double> GetResult()
            {
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0;
                ResultsCompensation = 0;

                Weights = 0;
                WeightsCompensation = 0;
            }

            /// <summary>
            /// Lets the untyped chain feed this aggregator. The item must be the double-by-double
            /// result type, or the cast fails.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                WeightedResult<double, double> value = (WeightedResult<double, double>)item;

                Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
    #endregion

    #endregion
}
