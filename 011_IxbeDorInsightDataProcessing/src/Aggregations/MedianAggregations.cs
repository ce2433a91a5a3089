/*
 * Computes the median of numeric values that a selector pulls from a stream of models, for Int32,
 * Int32?, Double and Double? inputs, always reporting a Double. Each aggregation holds only its
 * selector, and GetAggregator creates a new Aggregator that collects every value, duplicates
 * included, into its own list. Add appends a value and drops any cached result; GetResult returns
 * Empty while the list is empty, otherwise computes the value through PercentileSelector once and
 * caches it until the next Add or Reset. For an even count the two values PercentileSelector
 * returns for the half-count position are averaged in Double arithmetic; the nullable variants
 * skip nulls before they reach the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Median of Int32 values; the result is Double so an even count can produce a half, for
    /// example 2 and 3 give 2.5.
    /// </summary>
    [DebuggerDisplay("<Median, int>")]
    internal sealed class MedianInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<Double>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector so Add can call it without checking.
        /// </summary>
        public MedianInt32Aggregation(Func<TModel, Int32> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Int32> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Each call returns a new aggregator with an empty list and no cached result.
        /// </summary>
        public IAggregator<TModel, ValueResult<Double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// Returns null rather than a follow-on aggregation over the median.
        /// </summary>
        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }

        #endregion Public Methods

        #region Explicit Interface Methods

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        #endregion Explicit Interface Methods

        #region Private Classes

        /// <summary>
        /// Holds one median computation: the collected values plus a cached result that Add and
        /// Reset invalidate.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Double>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(MedianInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            #endregion Public Constructors

            #region Private Properties

            private MedianInt32Aggregation<TModel> Owner { get; set; }

            /// <summary>
            /// Cached median; null means it has not been computed since the last Add or Reset.
            /// </summary>
            private ValueResult<Double> Result { get; set; }

            /// <summary>
            /// Every value is kept, duplicates included, because the median depends on how many
            /// times each value occurs.
            /// </summary>
            private IList<Int32> Values { get; } = new List<Int32>();

            #endregion Private Properties

            #region Public Methods

            /// <summary>
            /// Clearing Result after appending is what keeps the cache correct; without it
            /// GetResult would keep returning the median from before this value.
            /// </summary>
            public void Add(TModel value)
            {
                Int32 item = Owner.Selector(value);
                Values.Add(item);
                Result = null;
            }

            /// <summary>
            /// An empty list yields ValueResult&lt;Double&gt;.Empty instead of 0, so a missing
            /// median can be told apart from a real zero; Empty is not stored in Result.
            /// </summary>
            public ValueResult<Double> GetResult()
            {
                if (Values.Count == 0)
                    return ValueResult<Double>.Empty;

                if (Result != null)
                    return Result;

                Double result = CalculateValue();

                Result = AggregationResult.Value(result);
                return Result;
            }

            /// <summary>
            /// halfCount is Count / 2 with integer division: 5 values give halfCount 2 and take the
            /// odd branch, 4 values give halfCount 2 and take the even branch.
            /// </summary>
            private double CalculateValue()
            {
                Int32 halfCount = Values.Count / 2;
                if (Values.Count % 2 == 0)
                {
                    // Adding the Int32 to (Double)nextValue makes the sum a Double, so
                    // Int32.MaxValue plus Int32.MaxValue cannot overflow, and the division by 2 is
                    // floating-point: 3 and 4 give 3.5, not 3.
                    return (PercentileSelector<Int32>.GetValue(Values, halfCount, Comparer<Int32>.Default, out Int32 nextValue) + (Double)nextValue) / 2;
                }

                return PercentileSelector<Int32>.GetValue(Values, halfCount, Comparer<Int32>.Default);
            }

            /// <summary>
            /// Clears both the values and the cache so the next GetResult starts from an empty
            /// list.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Delegates to the typed GetResult so the untyped interface shares the same cache.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Public Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Median of non-null Int32 values; models whose selector returns null are left out, so input
    /// that is all null yields Empty.
    /// </summary>
    [DebuggerDisplay("<Median, int?>")]
    internal sealed class MedianNullableInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<Double>>, IAggregation<TModel>
    {
        #region Public Constructors

        public MedianNullableInt32Aggregation(Func<TModel, Int32?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Int32?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Creates a new aggregator with its own list on every call.
        /// </summary>
        public IAggregator<TModel, ValueResult<Double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }

        #endregion Public Methods

        #region Explicit Interface Methods

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        #endregion Explicit Interface Methods

        #region Private Classes

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Double>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(MedianNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            #endregion Public Constructors

            #region Private Properties

            private MedianNullableInt32Aggregation<TModel> Owner { get; set; }

            private ValueResult<Double> Result { get; set; }

            private IList<Int32> Values { get; } = new List<Int32>();

            #endregion Private Properties

            #region Public Methods

            /// <summary>
            /// Result is cleared even when the item was null; that only forces a recomputation and
            /// gives the same median.
            /// </summary>
            public void Add(TModel value)
            {
                Int32? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
                Result = null;
            }

            /// <summary>
            /// Count here covers only non-null values, so 4, null, 6 has a count of 2 and a median
            /// of 5.
            /// </summary>
            public ValueResult<Double> GetResult()
            {
                if (Values.Count == 0)
                    return ValueResult<Double>.Empty;

                if (Result != null)
                    return Result;

                Double result = CalculateValue();

                Result = AggregationResult.Value(result);
                return Result;
            }

            private double CalculateValue()
            {
                Int32 halfCount = Values.Count / 2;
                if (Values.Count % 2 == 0)
                {
                    return (PercentileSelector<Int32>.GetValue(Values, halfCount, Comparer<Int32>.Default, out Int32 nextValue) + (Double)nextValue) / 2;
                }

                return PercentileSelector<Int32>.GetValue(Values, halfCount, Comparer<Int32>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Public Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Median of Double values; every model contributes one value.
    /// </summary>
    [DebuggerDisplay("<Median, double>")]
    internal sealed class MedianDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<Double>>, IAggregation<TModel>
    {
        #region Public Constructors

        public MedianDoubleAggregation(Func<TModel, Double> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Double> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }

        #endregion Public Methods

        #region Explicit Interface Methods

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        #endregion Explicit Interface Methods

        #region Private Classes

        /// <summary>
        /// Aggregator for Double values; ordering uses Comparer&lt;Double&gt;.Default.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Double>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(MedianDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            #endregion Public Constructors

            #region Private Properties

            private MedianDoubleAggregation<TModel> Owner { get; set; }

            private ValueResult<Double> Result { get; set; }

            private IList<Double> Values { get; } = new List<Double>();

            #endregion Private Properties

            #region Public Methods

            /// <summary>
            /// Appends the value and invalidates the cached median.
            /// </summary>
            public void Add(TModel value)
            {
                Double item = Owner.Selector(value);
                Values.Add(item);
                Result = null;
            }

            public ValueResult<Double> GetResult()
            {
                if (Values.Count == 0)
                    return ValueResult<Double>.Empty;

                if (Result != null)
                    return Result;

                Double result = CalculateValue();

                Result = AggregationResult.Value(result);
                return Result;
            }

            /// <summary>
            /// Comparer&lt;Double&gt;.Default orders NaN below every other value, so NaN inputs
            /// take the lowest positions instead of being discarded.
            /// </summary>
            private double CalculateValue()
            {
                Int32 halfCount = Values.Count / 2;
                if (Values.Count % 2 == 0)
                {
                    // The two values are already Double, so no cast is needed; the sum overflows
                    // to infinity only when both are near Double.MaxValue.
                    return (PercentileSelector<Double>.GetValue(Values, halfCount, Comparer<Double>.Default, out Double nextValue) + nextValue) / 2;
                }

                return PercentileSelector<Double>.GetValue(Values, halfCount, Comparer<Double>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Public Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Median of non-null Double values; nulls are skipped before they reach the list.
    /// </summary>
    [DebuggerDisplay("<Median, double?>")]
    internal sealed class MedianNullableDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<Double>>, IAggregation<TModel>
    {
        #region Public Constructors

        public MedianNullableDoubleAggregation(Func<TModel, Double?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Double?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
        {
            return null;
        }

        #endregion Public Methods

        #region Explicit Interface Methods

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        #endregion Explicit Interface Methods

        #region Private Classes

        /// <summary>
        /// Aggregator for nullable doubles; the list holds only unwrapped values.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Double>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(MedianNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            #endregion Public Constructors

            #region Private Properties

            private MedianNullableDoubleAggregation<TModel> Owner { get; set; }

            private ValueResult<Double> Result { get; set; }

            private IList<Double> Values { get; } = new List<Double>();

            #endregion Private Properties

            #region Public Methods

            /// <summary>
            /// A null selection adds nothing but still clears the cache; null-only input leaves the
            /// list empty and GetResult returns Empty.
            /// </summary>
            public void Add(TModel value)
            {
                Double? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
                Result = null;
            }

            public ValueResult<Double> GetResult()
            {
                if (Values.Count == 0)
                    return ValueResult<Double>.Empty;

                if (Result != null)
                    return Result;

                Double result = CalculateValue();

                Result = AggregationResult.Value(result);
                return Result;
            }

            /// <summary>
            /// Same halving rule as the other variants, applied only to the values that survived
            /// the null check.
            /// </summary>
            private double CalculateValue()
            {
                Int32 halfCount = Values.Count / 2;
                if (Values.Count % 2 == 0)
                {
                    return (PercentileSelector<Double>.GetValue(Values, halfCount, Comparer<Double>.Default, out Double nextValue) + nextValue) / 2;
                }

                return PercentileSelector<Double>.GetValue(Values, halfCount, Comparer<Double>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Delegates to the typed GetResult so both interfaces return the same cached median.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Public Methods
        }

        #endregion Private Classes
    }
}
