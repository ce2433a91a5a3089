/*
 * Holds two kinds of ordering helpers. One is an in-place selection of the k-th smallest element
 * of a list, optionally with the greatest element ranked below it. The other is a set of
 * aggregations that keep the selected value of the input item whose order key is smallest
 * ("First") or largest ("Last"), for int, int?, double, double? and bool keys. Each aggregation
 * stores only its two selectors and creates Aggregator objects that hold the running state. A
 * caller feeds items one by one through Add, reads GetResult, and can call Reset to start a new
 * group with the same aggregator.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Finds the element at a given zero-based rank in ascending order by repeated partitioning
    /// around a middle pivot (quickselect), without fully sorting. The list passed in is reordered
    /// in place, so callers that need the original order must pass a copy.
    /// </summary>
    internal sealed class PercentileSelector<T>
    {
        /// <summary>
        /// Private, so instances exist only for the length of one GetValue call; each call gets
        /// fresh state and PreviousValue cannot leak between calls.
        /// </summary>
        private PercentileSelector(
            IList<T> values,
            IComparer<T> comparer = null,
            bool previousValue = false)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            Values = values;
            // A null comparer falls back to the default ordering of T, so both public overloads
            // accept null.
            Comparer = comparer ?? Comparer<T>.Default;
            // Controls whether Select also computes PreviousValue, which costs one extra linear
            // scan over the elements ranked below the result.
            NeedPreviousValue = previousValue;
        }

        private IList<T> Values { get; }

        private IComparer<T> Comparer { get; }

        private bool NeedPreviousValue { get; }

        /// <summary>
        /// Stays default(T) unless Select runs with NeedPreviousValue set and reaches the end of
        /// its loop.
        /// </summary>
        private T PreviousValue { get; set; }

        /// <summary>
        /// Returns the element that would sit at index rank if the list were sorted ascending. For
        /// example, with [5,1,4,2,3] and rank 2 it returns 3 and leaves the list as [1,2,3,4,5].
        /// </summary>
        public static T GetValue(IList<T> list, int rank, IComparer<T> comparer)
        {
            var instance = new PercentileSelector<T>(list, comparer, false);

            return instance.Select(rank);
        }

        /// <summary>
        /// Also returns, through previous, the greatest element ranked below the result. For
        /// [5,1,4,2,3] and rank 2 that is 2. With rank 0 and more than one element, GetMaxValue
        /// gets an empty range and throws ArgumentException. With a single-element list, the early
        /// return in Select leaves previous as default(T).
        /// </summary>
        public static T GetValue(IList<T> list, int rank, IComparer<T> comparer, out T previous)
        {
            var instance = new PercentileSelector<T>(list, comparer, true);
            var result = instance.Select(rank);
            // Must be read after Select, because Select is what fills PreviousValue.
            previous = instance.PreviousValue;

            return result;
        }

        /// <summary>
        /// Narrows a half-open window [startIndex, endIndex) that always contains rank. Each
        /// partition puts one pivot into its final sorted slot, and the window shrinks to the side
        /// that holds rank until the pivot lands exactly on rank.
        /// </summary>
        private T Select(int rank)
        {
            // An empty list fails here for every rank, because 0 >= Count.
            if (rank < 0 || rank >= Values.Count)
            {
                var reason = string.Format("rank < 0 || rank >= {0}", this.Values.Count);

                throw new ArgumentOutOfRangeException("rank", rank, reason);
            }

            // A single element needs no partitioning. This shortcut skips the PreviousValue step
            // below as well.
            if (this.Values.Count == 1)
            {
                return this.Values[0];
            }

            var startIndex = 0;
            var endIndex = this.Values.Count;

            // Loop invariant: everything left of startIndex compares <= everything inside the
            // window, and everything at or right of endIndex compares >= it. Trace for
            // [5,1,4,2,3], rank 2: the pivot 4 lands at 3, so endIndex becomes 3; the pivot 1
            // lands at 0, so startIndex becomes 1; the pivot 2 lands at 1, so startIndex becomes
            // 2; the pivot 3 lands at 2 and the loop stops.
            while (true)
            {
                // The middle index of the current window. The window is never empty, because rank
                // stays inside it, so the pivot index is always valid.
                var pivotIndex = (startIndex + endIndex) / 2;
                var index = this.Partition(startIndex, endIndex, pivotIndex);

                // Each branch excludes the pivot's own slot, so the window strictly shrinks and
                // the loop ends after at most Count partitions.
                if (rank < index)
                {
                    endIndex = index;
                }
                else if (rank > index)
                {
                    startIndex = index + 1;
                }
                else
                {
                    break;
                }
            }

            // After the loop, every element at a lower index compares <= Values[rank]. A linear
            // maximum over [0, rank) therefore gives the next lower element in sorted order, or an
            // equal one if there are duplicates.
            if (this.NeedPreviousValue)
            {
                this.PreviousValue = this.GetMaxValue(0, rank);
            }

            return this.Values[rank];
        }

        /// <summary>
        /// Reorders Values[startIndex..endIndex) so that elements &lt;= the pivot come before it
        /// and larger ones after it. It returns the pivot's final index, and Select compares that
        /// index with rank.
        /// </summary>
        private int Partition(int startIndex, int endIndex, int pivotIndex)
        {
            var pivot = this.Values[pivotIndex];
            // Parks the pivot at the window start, out of the way of the scan. The swap at the end
            // moves it to its final slot.
            this.SwapElements(startIndex, pivotIndex);

            var less = startIndex + 1;

            // Skips a leading run of elements that are already <= the pivot without swapping them.
            // After this, less points at the first larger element, or at endIndex.
            while (less < endIndex && this.Comparer.Compare(this.Values[less], pivot) <= 0)
            {
                less++;
            }

            // Invariant: slots startIndex+1..less-1 hold elements <= the pivot, and slots
            // less..index-1 hold larger ones. Each small element found is swapped to less, and the
            // boundary grows by one.
            for (var index = less + 1; index < endIndex; index++)
            {
                if (this.Comparer.Compare(this.Values[index], pivot) <= 0)
                {
                    this.SwapElements(index, less);
                    less++;
                }
            }

            // less-1 is the last slot of the <= block. Swapping the pivot there puts every
            // smaller-or-equal element to its left. For example, [4,1,5,2,3] with pivot 4 becomes
            // [4,1,2,3,5], and the pivot then goes to index 3, giving [3,1,2,4,5].
            var pivotEnd = less - 1;
            this.SwapElements(startIndex, pivotEnd);

            return pivotEnd;
        }

        /// <summary>
        /// Writes back through the IList indexer, so a read-only list throws here.
        /// </summary>
        private void SwapElements(int first, int second)
        {
            var tmp = this.Values[first];
            this.Values[first] = this.Values[second];
            this.Values[second] = tmp;
        }

        /// <summary>
        /// Returns the greatest element in the half-open range [startIndex, endIndex). It throws
        /// ArgumentException when the range is empty, which is the rank 0 case from Select.
        /// </summary>
        private T GetMaxValue(int startIndex, int endIndex)
        {
            if (startIndex >= endIndex)
            {
                throw new ArgumentException("startIndex should be lower than endIndex", "startIndex");
            }

            var maxValue = this.Values[startIndex];

            for (var i = startIndex + 1; i < endIndex; i++)
            {
                // The <= test means that on ties the later element replaces the earlier one, so
                // the last of several equal maxima is returned.
                if (this.Comparer.Compare(maxValue, this.Values[i]) <= 0)
                {
                    maxValue = this.Values[i];
                }
            }

            return maxValue;
        }
    }

    /// <summary>
    /// Produces Selector's value for the item with the smallest int order key. The strict
    /// comparison in Add keeps the earliest such item when keys tie.
    /// </summary>
    [DebuggerDisplay("<First, int>")]
    internal sealed class FirstByInt32Aggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required. Add calls OrderBySelector on every item and calls Selector
        /// only for items that become the current pick.
        /// </summary>
        public FirstByInt32Aggregation(Func<TModel, TValue> selector, Func<TModel, int> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, int> OrderBySelector { get; }

        /// <summary>
        /// Each call creates a separate aggregator with its own state. The aggregation holds no
        /// running data, so one instance can feed any number of aggregators.
        /// </summary>
        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        /// <summary>
        /// Both interface views return null from Next. Only the generic and non-generic
        /// GetAggregator paths produce work.
        /// </summary>
        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        /// <summary>
        /// Holds the running pick for one group of items. Owner is read on every Add to reach the
        /// selectors.
        /// </summary>
        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(FirstByInt32Aggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public FirstByInt32Aggregation<TModel, TValue> Owner { get; }

            private int OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Separates "no item yet" from a real key equal to the zero that OrderByValue starts
            /// at. Without it, the first item's key would be compared against 0.
            /// </summary>
            private bool Any { get; set; }

            /// <summary>
            /// The first item is always taken. Later items replace the pick only when their key is
            /// strictly smaller.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // Strict less-than keeps the earlier item on ties. Keys 4, 2, 2 select the second
                // item, not the third.
                if (orderByValue < this.OrderByValue)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Gives an empty result when Add has not run since construction or the last Reset.
            /// Otherwise it wraps the stored value, which may itself be null or default.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Restores the constructed state so the aggregator can be reused for the next group.
            /// Clearing Any is what makes GetResult report empty again.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(int);
                this.Value = default(TValue);
                this.Any = false;
            }

            /// <summary>
            /// Exposes the same result through the non-generic interface, so both interface views
            /// agree.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Produces Selector's value for the item with the largest int order key. Ties also keep the
    /// earliest item, because the comparison in Add is strict.
    /// </summary>
    [DebuggerDisplay("<Last, int>")]
    internal sealed class LastByInt32Aggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByInt32Aggregation(Func<TModel, TValue> selector, Func<TModel, int> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, int> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByInt32Aggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public LastByInt32Aggregation<TModel, TValue> Owner { get; }

            private int OrderByValue { get; set; }

            private TValue Value { get; set; }

            private bool Any { get; set; }

            /// <summary>
            /// The first item is always taken. After that, an item replaces the pick only when its
            /// key is strictly greater than the stored key.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // With keys 1, 5, 5, the second item is kept. The third item's 5 is not greater
                // than the stored 5.
                if (this.OrderByValue < orderByValue)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Reports empty when no item has been added since construction or Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Clearing Any matters more than resetting the key: the next Add takes its item
            /// unconditionally.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(int);
                this.Value = default(TValue);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Like the int version, but items whose key is null are ignored entirely. A stored null key
    /// serves as the "nothing yet" marker, so no Any flag is needed.
    /// </summary>
    [DebuggerDisplay("<First, int?>")]
    internal sealed class FirstByNullableInt32Aggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByNullableInt32Aggregation(Func<TModel, TValue> selector, Func<TModel, int?> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, int?> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(FirstByNullableInt32Aggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public FirstByNullableInt32Aggregation<TModel, TValue> Owner { get; }

            private int? OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Null keys return before any comparison, so Selector is never called for them. Keys
            /// null, 7, 3 select the third item.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);

                if (!orderByValue.HasValue)
                {
                    return;
                }

                // The HasValue checks come first, so GetValueOrDefault here only ever reads real
                // keys. A strict less-than keeps the earliest item on ties.
                if (!this.OrderByValue.HasValue ||
                    orderByValue.GetValueOrDefault() < this.OrderByValue.GetValueOrDefault())
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty both when nothing was added and when every key seen was null.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.OrderByValue.HasValue)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Setting the key back to null is what marks the aggregator empty again.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(int?);
                this.Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Like the int version, but items with a null key are ignored. The stored key stays null until
    /// the first item with a real key arrives.
    /// </summary>
    [DebuggerDisplay("<Last, int?>")]
    internal sealed class LastByNullableInt32Aggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByNullableInt32Aggregation(Func<TModel, TValue> selector, Func<TModel, int?> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, int?> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByNullableInt32Aggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public LastByNullableInt32Aggregation<TModel, TValue> Owner { get; }

            private int? OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Null keys are skipped, so they neither win nor reset the pick. Keys 2, null, 9
            /// select the third item.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);

                if (!orderByValue.HasValue)
                {
                    return;
                }

                // The first real key is always accepted. After that, only a strictly greater key
                // replaces it, so ties keep the earlier item.
                if (!this.OrderByValue.HasValue ||
                    this.OrderByValue.GetValueOrDefault() < orderByValue.GetValueOrDefault())
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty when no item with a non-null key has been added since construction or Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.OrderByValue.HasValue)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Returning the key to null also discards the stored value's claim to be a result.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(int?);
                this.Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Selects by the smallest double key and treats NaN as lower than every number. A NaN key
    /// therefore wins over any real key.
    /// </summary>
    [DebuggerDisplay("<First, double>")]
    internal sealed class FirstByDoubleAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByDoubleAggregation(Func<TModel, TValue> selector, Func<TModel, double> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, double> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(FirstByDoubleAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public FirstByDoubleAggregation<TModel, TValue> Owner { get; }

            private double OrderByValue { get; set; }

            private TValue Value { get; set; }

            private bool Any { get; set; }

            /// <summary>
            /// The first item is always taken, whatever its key, including NaN.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // Any key compared with NaN gives false, so the explicit IsNaN test is what lets
                // NaN win. Keys 3, NaN, 1 select the second item: NaN replaces 3, then 1 < NaN is
                // false. A later NaN also replaces an earlier NaN, unlike ties between real keys.
                if (orderByValue < this.OrderByValue || double.IsNaN(orderByValue))
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty only when Add has not run. A stored NaN key still produces the selected value.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Clearing Any, not the key, decides emptiness, so the 0.0 written here is never
            /// compared.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(double);
                this.Value = default(TValue);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Selects by the largest double key. A stored NaN key is treated as the lowest, so any
    /// following item replaces it.
    /// </summary>
    [DebuggerDisplay("<Last, double>")]
    internal sealed class LastByDoubleAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByDoubleAggregation(Func<TModel, TValue> selector, Func<TModel, double> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, double> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByDoubleAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public LastByDoubleAggregation<TModel, TValue> Owner { get; }

            private double OrderByValue { get; set; }

            private TValue Value { get; set; }

            private bool Any { get; set; }

            /// <summary>
            /// The first item is taken unconditionally, even when its key is NaN. The check in the
            /// next step is what lets later items displace it.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // With keys NaN, 2, 5: 2 replaces NaN through the IsNaN test, then 5 replaces 2.
                // With keys 5, NaN, the pick stays at 5, because 5 < NaN is false and the stored
                // key is not NaN.
                if (this.OrderByValue < orderByValue || double.IsNaN(this.OrderByValue))
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty only when no item has been added since construction or Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Resetting Any ensures the next Add starts a new pick instead of comparing against
            /// 0.0.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(double);
                this.Value = default(TValue);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Combines the nullable and NaN rules. Null keys are ignored, NaN ranks below every number,
    /// and a null stored key marks "nothing yet".
    /// </summary>
    [DebuggerDisplay("<First, double?>")]
    internal sealed class FirstByNullableDoubleAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByNullableDoubleAggregation(Func<TModel, TValue> selector, Func<TModel, double?> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, double?> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(FirstByNullableDoubleAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public FirstByNullableDoubleAggregation<TModel, TValue> Owner { get; }

            private double? OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Null keys return early and never reach Selector, so items with no key cannot be
            /// selected.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);

                if (!orderByValue.HasValue)
                {
                    return;
                }

                // The three alternatives, in order: there is no stored key yet, the new key is
                // strictly smaller, or the new key is NaN. Keys null, 4, NaN, 1 select the third
                // item.
                if (!this.OrderByValue.HasValue ||
                    orderByValue.GetValueOrDefault() < this.OrderByValue.GetValueOrDefault() ||
                    double.IsNaN(orderByValue.GetValueOrDefault()))
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty both when nothing was added and when every key was null. A NaN key counts as
            /// present.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.OrderByValue.HasValue)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// A null key is both the reset state and the empty marker.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(double?);
                this.Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Combines the nullable and NaN rules for the largest key. Null keys are ignored, and a stored
    /// NaN is replaced by any later item with a non-null key.
    /// </summary>
    [DebuggerDisplay("<Last, double?>")]
    internal sealed class LastByNullableDoubleAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByNullableDoubleAggregation(Func<TModel, TValue> selector, Func<TModel, double?> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, double?> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByNullableDoubleAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public LastByNullableDoubleAggregation<TModel, TValue> Owner { get; }

            private double? OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Null keys are dropped first, so a stored NaN can be displaced only by an item that
            /// has a real key or another NaN.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);

                if (!orderByValue.HasValue)
                {
                    return;
                }

                // The pick is replaced when there is no stored key yet, the new key is strictly
                // larger, or the stored key is NaN. Keys NaN, null, 6 select the third item.
                if (!this.OrderByValue.HasValue ||
                    this.OrderByValue.GetValueOrDefault() < orderByValue.GetValueOrDefault() ||
                    double.IsNaN(this.OrderByValue.GetValueOrDefault()))
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty unless at least one item with a non-null key has been added since construction
            /// or Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.OrderByValue.HasValue)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Returning the key to null marks the aggregator empty for the next group.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(double?);
                this.Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Selects by a bool key using the default ordering, where false sorts before true. The result
    /// is the earliest item with a false key, or the first item when all keys are true.
    /// </summary>
    [DebuggerDisplay("<First, bool>")]
    internal sealed class FirstByBooleanAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByBooleanAggregation(Func<TModel, TValue> selector, Func<TModel, bool> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, bool> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(FirstByBooleanAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public FirstByBooleanAggregation<TModel, TValue> Owner { get; }

            private bool OrderByValue { get; set; }

            private TValue Value { get; set; }

            private bool Any { get; set; }

            /// <summary>
            /// The first item is always taken. Later items can only improve the pick from true to
            /// false.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // The comparer returns a negative value only when the new key is false and the
                // stored key is true. Keys true, true, false, false select the third item.
                if (Comparer<bool>.Default.Compare(orderByValue, this.OrderByValue) < 0)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty only when no item has been added since construction or Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Clearing Any makes the next Add take its item unconditionally, so the false written
            /// to the key has no effect.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(bool);
                this.Value = default(TValue);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }

    /// <summary>
    /// Selects by a bool key, preferring true. The result is the earliest item with a true key, or
    /// the first item when all keys are false.
    /// </summary>
    [DebuggerDisplay("<Last, bool>")]
    internal sealed class LastByBooleanAggregation<TModel, TValue> :
        IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByBooleanAggregation(Func<TModel, TValue> selector, Func<TModel, bool> orderBySelector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (orderBySelector == null)
            {
                throw new ArgumentNullException("orderBySelector");
            }

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, bool> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
            => new Aggregator(this);

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
            => null;

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
            => new Aggregator(this);

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
            => null;

        private sealed class Aggregator :
            IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByBooleanAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                this.Owner = owner;
            }

            public LastByBooleanAggregation<TModel, TValue> Owner { get; }

            private bool OrderByValue { get; set; }

            private TValue Value { get; set; }

            private bool Any { get; set; }

            /// <summary>
            /// The first item is always taken. Later items can only change the pick from a false
            /// key to a true one.
            /// </summary>
            public void Add(TModel value)
            {
                var orderByValue = this.Owner.OrderBySelector(value);
                if (!this.Any)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                    this.Any = true;

                    return;
                }

                // Negative only when the stored key is false and the new key is true. Keys false,
                // true, true select the second item.
                if (Comparer<bool>.Default.Compare(this.OrderByValue, orderByValue) < 0)
                {
                    this.OrderByValue = orderByValue;
                    this.Value = this.Owner.Selector(value);
                }
            }

            /// <summary>
            /// Empty only when Add has not been called since construction or the last Reset.
            /// </summary>
            public ValueResult<TValue> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<TValue>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            /// <summary>
            /// Resets all three fields, so the aggregator behaves as newly created for the next
            /// group.
            /// </summary>
            public void Reset()
            {
                this.OrderByValue = default(bool);
                this.Value = default(TValue);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
                => this.GetResult();
        }
    }
}
