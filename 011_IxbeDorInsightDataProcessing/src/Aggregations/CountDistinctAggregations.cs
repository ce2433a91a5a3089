/*
 * Counts how many different values a selector yields across a stream of models, with one
 * aggregation class per value type: int?, double, double?, bool, bool?, string, DateTime,
 * DateTime?, Guid and Guid?. Each aggregation holds only its selector, and GetAggregator builds a
 * new private Aggregator with its own HashSet, so aggregators made from one aggregation never
 * share collected values. A caller feeds models through Add, can read the count with GetResult at
 * any point, and can call Reset to empty the set and start over. The nullable variants skip null
 * selections, and the string variant skips null and empty strings, so those never add to the
 * count. Next returns null on every class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Counts distinct non-null Int32 values and implements both the typed and the untyped
    /// aggregation interfaces, so callers get the same behaviour whether they expect
    /// ValueResult&lt;Int32&gt; or IAggregationResult.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, int?>")]
    internal sealed class CountDistinctNullableInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// A null selector is rejected here so that Add can call it without checking; the selector
        /// is then shared by every aggregator this instance creates.
        /// </summary>
        public CountDistinctNullableInt32Aggregation(Func<TModel, Int32?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        /// <summary>
        /// Read by the nested Aggregator through its Owner reference; being get-only, it cannot
        /// change after aggregators have been handed out.
        /// </summary>
        private Func<TModel, Int32?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Each call returns a new Aggregator with an empty set, so two aggregators from the same
        /// aggregation keep separate counts.
        /// </summary>
        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// Returns null rather than a follow-on aggregation to apply to the count.
        /// </summary>
        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
        {
            return null;
        }

        #endregion Public Methods

        #region Explicit Interface Methods

        /// <summary>
        /// Untyped path to the same Aggregator type, so results agree whichever interface the
        /// caller goes through.
        /// </summary>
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
        /// Holds the state of one count: Owner supplies the selector and Values holds the distinct
        /// values seen since creation or the last Reset.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctNullableInt32Aggregation<TModel> Owner { get; private set; }

            /// <summary>
            /// Set membership is what removes duplicates: adding 5, 5 and 7 leaves {5, 7}, a count
            /// of 2.
            /// </summary>
            private ISet<Int32> Values { get; } = new HashSet<Int32>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// Null selections are dropped before they reach the set, so models without a value do
            /// not count; the sequence 3, null, 3, 4 gives 2.
            /// </summary>
            public void Add(TModel value)
            {
                Int32? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
            }

            /// <summary>
            /// Read straight from the set size with no caching, so it may be called between Adds;
            /// with nothing added it reports 0 rather than an empty result.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            /// <summary>
            /// Clears the collected values but keeps the owner, so one aggregator can be reused for
            /// the next group.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            /// <summary>
            /// Delegates to the typed GetResult so both interfaces return the same result.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct Double values; the selector is not nullable, so every added model
    /// contributes a value to the set.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, double>")]
    internal sealed class CountDistinctDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector up front; the stored delegate is used unchanged by every
        /// aggregator created from this instance.
        /// </summary>
        public CountDistinctDoubleAggregation(Func<TModel, Double> selector)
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

        /// <summary>
        /// Each aggregator gets its own set, so the count is kept per aggregator and not per
        /// aggregation.
        /// </summary>
        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Same shape as the other count aggregators, but the set holds plain Double values.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctDoubleAggregation<TModel> Owner { get; private set; }

            /// <summary>
            /// Uses Double's default equality: every NaN is equal to every other NaN, so any number
            /// of NaN values count once, while values that differ in the last bit count as two.
            /// </summary>
            private ISet<Double> Values { get; } = new HashSet<Double>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// No null check is needed because the selector returns a plain Double; a value already
            /// in the set leaves the count unchanged.
            /// </summary>
            public void Add(TModel value)
            {
                Double item = Owner.Selector(value);
                Values.Add(item);
            }

            /// <summary>
            /// Always equals the number of distinct doubles added since the last Reset; 1.0, 1.0,
            /// 2.5 gives 2.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            /// <summary>
            /// Empties the set so the next GetResult reports 0 until more models are added.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct non-null Double values; nulls are ignored rather than counted as a value of
    /// their own.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, double?>")]
    internal sealed class CountDistinctNullableDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// The selector must be non-null; it may return null for any model, which Add handles.
        /// </summary>
        public CountDistinctNullableDoubleAggregation(Func<TModel, Double?> selector)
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

        /// <summary>
        /// Creates a fresh aggregator with an empty set on every call.
        /// </summary>
        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for nullable doubles; only values that pass the null check reach its set.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctNullableDoubleAggregation<TModel> Owner { get; private set; }

            /// <summary>
            /// Holds unwrapped Double values, so a null can never be stored or counted.
            /// </summary>
            private ISet<Double> Values { get; } = new HashSet<Double>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// The sequence 1.5, null, 1.5, 2.0 leaves {1.5, 2.0}, a count of 2; a run of only
            /// nulls gives 0.
            /// </summary>
            public void Add(TModel value)
            {
                Double? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
            }

            /// <summary>
            /// Reports the set size at the time of the call; there is no cached value to
            /// invalidate.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct Boolean values, so the result can only be 0, 1 or 2.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, bool>")]
    internal sealed class CountDistinctBooleanAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector; the delegate is kept for the life of the aggregation.
        /// </summary>
        public CountDistinctBooleanAggregation(Func<TModel, Boolean> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Boolean> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for Boolean values; its set can hold at most two entries.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctBooleanAggregation<TModel> Owner { get; private set; }

            private ISet<Boolean> Values { get; } = new HashSet<Boolean>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// Every model contributes either true or false; once both have been seen, further Adds
            /// cannot raise the count.
            /// </summary>
            public void Add(TModel value)
            {
                Boolean item = Owner.Selector(value);
                Values.Add(item);
            }

            /// <summary>
            /// All true gives 1, a mix of true and false gives 2, and no Adds gives 0.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct non-null Boolean values; null is skipped rather than treated as a third
    /// state, so the result is still at most 2.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, bool?>")]
    internal sealed class CountDistinctNullableBooleanAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// The selector may return null for a model but may not itself be null.
        /// </summary>
        public CountDistinctNullableBooleanAggregation(Func<TModel, Boolean?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Boolean?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for nullable Booleans; only true and false are ever stored.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctNullableBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctNullableBooleanAggregation<TModel> Owner { get; private set; }

            private ISet<Boolean> Values { get; } = new HashSet<Boolean>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// true, null, null gives 1; null-only input gives 0.
            /// </summary>
            public void Add(TModel value)
            {
                Boolean? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
            }

            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            /// <summary>
            /// Clears the set so a reused aggregator starts again from 0.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct strings, ignoring null and empty strings, with equality decided by
    /// DimensionComparers.StringComparer instead of the default string comparison.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, string>")]
    internal sealed class CountDistinctStringAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector; the selector itself may still return null or empty strings,
        /// which Add filters out.
        /// </summary>
        public CountDistinctStringAggregation(Func<TModel, String> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, String> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for strings; its set is built with the shared dimension comparer.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctStringAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            /// <summary>
            /// Unlike the other aggregators, Owner has no setter at all, so it is fixed by the
            /// constructor.
            /// </summary>
            public CountDistinctStringAggregation<TModel> Owner { get; }

            /// <summary>
            /// Equality and hashing come from DimensionComparers.StringComparer, so two strings
            /// count once whenever that comparer treats them as equal, not only when their
            /// characters match exactly.
            /// </summary>
            private ISet<String> Values { get; } = new HashSet<String>(DimensionComparers.StringComparer);

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// IsNullOrEmpty skips null and zero-length strings, but whitespace-only strings pass
            /// and are counted; "a", null, "", "a" gives 1.
            /// </summary>
            public void Add(TModel value)
            {
                String item = Owner.Selector(value);
                if (!String.IsNullOrEmpty(item))
                {
                    Values.Add(item);
                }
            }

            /// <summary>
            /// Set size after filtering, so skipped null and empty strings never appear in the
            /// count.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct DateTime values; every model contributes one value.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, DateTime>")]
    internal sealed class CountDistinctDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector; it is stored for every aggregator this instance creates.
        /// </summary>
        public CountDistinctDateTimeAggregation(Func<TModel, DateTime> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, DateTime> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for DateTime values using the type's default equality.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctDateTimeAggregation<TModel> Owner { get; private set; }

            /// <summary>
            /// DateTime equality compares ticks only and ignores Kind, so equal tick values marked
            /// Utc and Local count once, while one instant stored with different tick values counts
            /// twice.
            /// </summary>
            private ISet<DateTime> Values { get; } = new HashSet<DateTime>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// No null check is needed because DateTime is a value type; a repeated timestamp
            /// leaves the count unchanged.
            /// </summary>
            public void Add(TModel value)
            {
                DateTime item = Owner.Selector(value);
                Values.Add(item);
            }

            /// <summary>
            /// Set size at the time of the call; no Adds gives 0.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct non-null DateTime values; models whose selector returns null are left out of
    /// the count.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, DateTime?>")]
    internal sealed class CountDistinctNullableDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// The selector may return null per model but must itself be non-null.
        /// </summary>
        public CountDistinctNullableDateTimeAggregation(Func<TModel, DateTime?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, DateTime?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for nullable DateTime values; the set stores unwrapped DateTime values.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctNullableDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctNullableDateTimeAggregation<TModel> Owner { get; private set; }

            private ISet<DateTime> Values { get; } = new HashSet<DateTime>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// Only a non-null selection is unwrapped and added; two nulls and one date give 1.
            /// </summary>
            public void Add(TModel value)
            {
                DateTime? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
            }

            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            /// <summary>
            /// Empties the set so the aggregator can collect a new group.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct Guid values; every model contributes one value.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, Guid>")]
    internal sealed class CountDistinctGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// Rejects a null selector; it is shared by every aggregator built from this instance.
        /// </summary>
        public CountDistinctGuidAggregation(Func<TModel, Guid> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Guid> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for Guid values using the default Guid equality.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctGuidAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctGuidAggregation<TModel> Owner { get; private set; }

            private ISet<Guid> Values { get; } = new HashSet<Guid>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// Every model adds its Guid, so the count equals the number of models only when no
            /// Guid repeats.
            /// </summary>
            public void Add(TModel value)
            {
                Guid item = Owner.Selector(value);
                Values.Add(item);
            }

            /// <summary>
            /// Reports how many different Guids were added since the last Reset.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }

    /// <summary>
    /// Counts distinct non-null Guid values; null selections do not add to the count.
    /// </summary>
    [DebuggerDisplay("<CountDistinct, Guid?>")]
    internal sealed class CountDistinctNullableGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Int32>>, IAggregation<TModel>
    {
        #region Public Constructors

        /// <summary>
        /// The selector must be non-null; it may return null for individual models.
        /// </summary>
        public CountDistinctNullableGuidAggregation(Func<TModel, Guid?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        #endregion Public Constructors

        #region Private Properties

        private Func<TModel, Guid?> Selector { get; }

        #endregion Private Properties

        #region Public Methods

        public IAggregator<TModel, ValueResult<Int32>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Int32>, ValueResult<Int32>> Next()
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
        /// Aggregator for nullable Guids; only unwrapped values are kept in its set.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, ValueResult<Int32>>, IAggregator<TModel>
        {
            #region Public Constructors

            public Aggregator(CountDistinctNullableGuidAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            #endregion Public Constructors

            #region Properties

            public CountDistinctNullableGuidAggregation<TModel> Owner { get; private set; }

            private ISet<Guid> Values { get; } = new HashSet<Guid>();

            #endregion Properties

            #region Public Methods

            /// <summary>
            /// A null Guid is skipped, so three models with one repeated Guid and one null give 1.
            /// </summary>
            public void Add(TModel value)
            {
                Guid? item = Owner.Selector(value);
                if (item != null)
                {
                    Values.Add(item.Value);
                }
            }

            /// <summary>
            /// Set size at the time of the call; null-only input gives 0.
            /// </summary>
            public ValueResult<Int32> GetResult()
            {
                return AggregationResult.Value(Values.Count);
            }

            public void Reset()
            {
                Values.Clear();
            }

            #endregion Public Methods

            #region Explicit Interface Methods

            /// <summary>
            /// Delegates to the typed GetResult so the untyped interface sees the same count.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion Explicit Interface Methods
        }

        #endregion Private Classes
    }
}
