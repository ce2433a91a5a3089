using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Sequence helpers. Members whose LINQ namesakes take the same arguments (Single, Any, Concat of
    /// two sequences) are plain static methods, not extensions, so they never compete with
    /// System.Linq at a call site.
    /// </summary>
    public static class Sequence
    {
        /// <summary>
        /// A read-only list of exactly one item.
        /// </summary>
        public static Single<T> Single<T>(T item)
        {
            return new Single<T>(item);
        }

        /// <summary>
        /// True when the sequence has an item; a null sequence has none. Collections answer from
        /// their count without enumerating.
        /// </summary>
        public static bool Any<T>(IEnumerable<T> source)
        {
            switch (source)
            {
                case null:
                    return false;
                case ICollection<T> collection:
                    return collection.Count != 0;
                case IReadOnlyCollection<T> readOnlyCollection:
                    return readOnlyCollection.Count != 0;
                default:
                    return source.Any();
            }
        }

        /// <summary>
        /// Adds every item to the target in order. A null items sequence adds nothing.
        /// </summary>
        public static void Add<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (items == null)
                return;

            // A List grows once instead of item by item.
            if (target is List<T> list)
            {
                list.AddRange(items);
                return;
            }

            foreach (var item in items)
                target.Add(item);
        }

        public static void Add<T>(ICollection<T> target, T item)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            target.Add(item);
        }

        /// <summary>
        /// The same as <see cref="Add{T}(ICollection{T}, IEnumerable{T})"/>, for collections that
        /// have no AddRange of their own.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            Add(target, items);
        }

        /// <summary>
        /// Copies the sequence into a read-only list. A null sequence gives an empty list, and a
        /// list that is already read-only is returned as is.
        /// </summary>
        public static ReadOnlyCollection<T> ToReadOnlyList<T>(this IEnumerable<T> source)
        {
            switch (source)
            {
                case null:
                    return EmptyReadOnlyList<T>();
                case ReadOnlyCollection<T> readOnly:
                    return readOnly;
                default:
                    var list = source.ToList();
                    return list.Count == 0 ? EmptyReadOnlyList<T>() : list.AsReadOnly();
            }
        }

        /// <summary>
        /// Wraps a list without copying, so later changes to it show through; any other sequence
        /// is copied first. A null sequence gives an empty list.
        /// </summary>
        public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> source)
        {
            switch (source)
            {
                case null:
                    return EmptyReadOnlyList<T>();
                case ReadOnlyCollection<T> readOnly:
                    return readOnly;
                case IList<T> list:
                    return new ReadOnlyCollection<T>(list);
                default:
                    return source.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a sequence that already knows its count as is, and copies any other.
        /// </summary>
        public static IReadOnlyCollection<T> AsReadOnlyCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as IReadOnlyCollection<T> ?? source.ToList();
        }

        /// <summary>
        /// As <see cref="AsReadOnlyCollection{T}"/>, but a null sequence gives null.
        /// </summary>
        public static IReadOnlyCollection<T> GetReadOnlyCollection<T>(this IEnumerable<T> source)
        {
            return source?.AsReadOnlyCollection();
        }

        /// <summary>
        /// Returns a collection as is (so Remove acts on the original) and materializes any other
        /// sequence, which runs a deferred query once, here.
        /// </summary>
        public static ICollection<T> AsCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as ICollection<T> ?? source.ToList();
        }

        /// <summary>
        /// Returns a list as is and copies any other sequence into a new list.
        /// </summary>
        public static IList<T> AsList<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as IList<T> ?? source.ToList();
        }

        /// <summary>
        /// One shared empty read-only list per item type.
        /// </summary>
        public static ReadOnlyCollection<T> EmptyReadOnlyList<T>()
        {
            return EmptyHolder<T>.List;
        }

        public static ReadOnlyDictionary<TKey, TValue> EmptyReadOnlyDictionary<TKey, TValue>()
        {
            return EmptyDictionaryHolder<TKey, TValue>.Dictionary;
        }

        public static ReadOnlyHashSet<T> EmptyReadOnlyHashSet<T>()
        {
            return ReadOnlyHashSet<T>.Empty;
        }

        public static T[] EmptyArray<T>()
        {
            return EmptyHolder<T>.Array;
        }

        /// <summary>
        /// Copies the sequence into a read-only hash set with the given (or default) comparer. A
        /// null sequence gives the empty set.
        /// </summary>
        public static ReadOnlyHashSet<T> ToReadOnlyHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            if (source == null)
                return ReadOnlyHashSet<T>.Empty;

            return new ReadOnlyHashSet<T>(source, comparer);
        }

        /// <summary>
        /// Wraps the set without copying it.
        /// </summary>
        public static ReadOnlyHashSet<T> AsReadOnly<T>(this HashSet<T> source)
        {
            return new ReadOnlyHashSet<T>(source);
        }

        /// <summary>
        /// Puts the separator between the items of consecutive parts: [a, b], [c] with s gives
        /// a, b, s, c. Nothing is added around the result.
        /// </summary>
        public static IEnumerable<T> JoinMany<T>(this IEnumerable<IEnumerable<T>> source, T separator)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return Iterator();

            IEnumerable<T> Iterator()
            {
                var first = true;
                foreach (var part in source)
                {
                    if (!first)
                        yield return separator;
                    first = false;

                    foreach (var item in part)
                        yield return item;
                }
            }
        }

        /// <summary>
        /// The sequence followed by one more item. A null sequence gives just the item. Where the
        /// argument is itself a sequence of the item type, LINQ's Concat is the better match.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T item)
        {
            return (source ?? Enumerable.Empty<T>()).Concat(new[] { item });
        }

        /// <summary>
        /// Both sequences one after the other; a null sequence counts as empty.
        /// </summary>
        public static IEnumerable<T> Concat<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            return (first ?? Enumerable.Empty<T>()).Concat(second ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// Pairs each item (Key) with its zero-based position (Value).
        /// </summary>
        public static IEnumerable<KeyValuePair<T, int>> Indexed<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Select((item, index) => new KeyValuePair<T, int>(item, index));
        }

        /// <summary>
        /// The source when it has any item, otherwise the fallback.
        /// </summary>
        public static IEnumerable<T> Otherwise<T>(this IEnumerable<T> source, IEnumerable<T> fallback)
        {
            if (source == null)
                return fallback;

            var list = source.AsCollection();
            return list.Count != 0 ? list : fallback;
        }

        /// <summary>
        /// A null sequence gives an empty one.
        /// </summary>
        public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Full outer join on the keys: each key found on either side gives one result per
        /// matching pair; a side without the key passes default (null for classes). Left keys come
        /// first in their order, then keys only the right side has.
        /// </summary>
        public static IEnumerable<TResult> FullJoin<TLeft, TRight, TKey, TResult>(IEnumerable<TLeft> left, IEnumerable<TRight> right,
            Func<TLeft, TKey> leftKey, Func<TRight, TKey> rightKey, Func<TLeft, TRight, TKey, TResult> resultSelector,
            IEqualityComparer<TKey> comparer = null)
        {
            if (leftKey == null)
                throw new ArgumentNullException(nameof(leftKey));
            if (rightKey == null)
                throw new ArgumentNullException(nameof(rightKey));
            if (resultSelector == null)
                throw new ArgumentNullException(nameof(resultSelector));

            return Iterator();

            IEnumerable<TResult> Iterator()
            {
                var leftLookup = (left ?? Enumerable.Empty<TLeft>()).ToLookup(leftKey, comparer);
                var rightLookup = (right ?? Enumerable.Empty<TRight>()).ToLookup(rightKey, comparer);
                var keys = leftLookup.Select(item => item.Key)
                    .Concat(rightLookup.Select(item => item.Key))
                    .Distinct(comparer);

                foreach (var key in keys)
                {
                    var lefts = leftLookup.Contains(key) ? leftLookup[key] : new[] { default(TLeft) };
                    var rights = rightLookup.Contains(key) ? rightLookup[key] : new[] { default(TRight) };
                    foreach (var l in lefts)
                        foreach (var r in rights)
                            yield return resultSelector(l, r, key);
                }
            }
        }

        /// <summary>
        /// All items but the last count ones.
        /// </summary>
        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source, int count)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (count <= 0)
                return source;

            return Iterator();

            IEnumerable<T> Iterator()
            {
                var buffer = new Queue<T>(count + 1);
                foreach (var item in source)
                {
                    buffer.Enqueue(item);
                    if (buffer.Count > count)
                        yield return buffer.Dequeue();
                }
            }
        }

        /// <summary>
        /// The first item with the smallest key, or default for an empty sequence.
        /// </summary>
        public static T WithMin<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            comparer = comparer ?? Comparer<TKey>.Default;
            var found = false;
            T result = default;
            TKey min = default;
            foreach (var item in source)
            {
                var key = keySelector(item);
                if (!found || comparer.Compare(key, min) < 0)
                {
                    found = true;
                    result = item;
                    min = key;
                }
            }

            return result;
        }

        /// <summary>
        /// The only item (that matches), or default when there is none or more than one; it
        /// never throws for the count.
        /// </summary>
        public static T OneOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            T result = default;
            var count = 0;
            foreach (var item in source)
            {
                if (predicate != null && !predicate(item))
                    continue;
                if (++count > 1)
                    return default;
                result = item;
            }

            return result;
        }

        /// <summary>
        /// True when the sequence has more than one item; reads at most two.
        /// </summary>
        public static bool Many<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Take(2).Count() == 2;
        }

        /// <summary>
        /// The prefixes of the sequence, shortest first: [a, b, c] gives [a], [a, b], [a, b, c].
        /// </summary>
        public static IEnumerable<ReadOnlyCollection<T>> Iters<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var items = source.ToList();
            return Enumerable.Range(1, items.Count).Select(count => items.Take(count).ToList().AsReadOnly());
        }

        /// <summary>
        /// Wraps the list in a read-only view without copying it.
        /// </summary>
        public static ReadOnlyCollection<T> AsReadOnly<T>(this IList<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as ReadOnlyCollection<T> ?? new ReadOnlyCollection<T>(source);
        }

        /// <summary>
        /// A read-only view of the collection without copying it (a collection that is already
        /// read-only is returned as it is).
        /// </summary>
        public static IReadOnlyCollection<T> AsReadOnly<T>(this ICollection<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as IReadOnlyCollection<T> ?? source.ToList().AsReadOnly();
        }

        /// <summary>
        /// The items with the separator between each two of them: [a, b, c] with s gives
        /// a, s, b, s, c.
        /// </summary>
        public static IEnumerable<T> Join<T>(this IEnumerable<T> source, T separator)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Select(item => new[] { item }).JoinMany(separator);
        }

        /// <summary>
        /// True when both sequences hold the same distinct items, in any order.
        /// </summary>
        public static bool SetEquals<T>(this IEnumerable<T> source, IEnumerable<T> other)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new HashSet<T>(source).SetEquals(other);
        }

        /// <summary>
        /// True for a null or an empty sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Splits the sequence into runs of consecutive items with equal keys: keys a, a, b, a give
        /// [a, a], [b], [a]. Items are read lazily, one run ahead at most.
        /// </summary>
        public static IEnumerable<IReadOnlyList<T>> SequenceGroup<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            return Iterator(comparer ?? EqualityComparer<TKey>.Default);

            IEnumerable<IReadOnlyList<T>> Iterator(IEqualityComparer<TKey> keyComparer)
            {
                List<T> run = null;
                var runKey = default(TKey);
                foreach (var item in source)
                {
                    var key = keySelector(item);
                    if (run != null && !keyComparer.Equals(runKey, key))
                    {
                        yield return run.AsReadOnly();
                        run = null;
                    }

                    if (run == null)
                    {
                        run = new List<T>();
                        runKey = key;
                    }
                    run.Add(item);
                }

                if (run != null)
                    yield return run.AsReadOnly();
            }
        }

        /// <summary>
        /// True when the sequence has exactly one item; reads at most two.
        /// </summary>
        public static bool One<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Take(2).Count() == 1;
        }

        /// <summary>
        /// Every way to take one item from each set (the cartesian product), the first set
        /// changing fastest. No sets give one empty combination.
        /// </summary>
        public static IEnumerable<IReadOnlyList<T>> Combinations<T>(this IEnumerable<IEnumerable<T>> sets)
        {
            if (sets == null)
                throw new ArgumentNullException(nameof(sets));

            var lists = sets.Select(set => set.ToList()).ToList();
            return Iterator();

            IEnumerable<IReadOnlyList<T>> Iterator()
            {
                if (lists.Any(list => list.Count == 0))
                    yield break;

                var positions = new int[lists.Count];
                while (true)
                {
                    yield return lists.Select((list, index) => list[positions[index]]).ToList().AsReadOnly();

                    var level = 0;
                    while (level < positions.Length && ++positions[level] == lists[level].Count)
                        positions[level++] = 0;
                    if (level == positions.Length)
                        yield break;
                }
            }
        }

        /// <summary>
        /// The subsets of size items (every size from 1 up when size is null), in the order of the
        /// source; with repetition an item may occur more than once in a subset.
        /// </summary>
        public static IEnumerable<ReadOnlyCollection<T>> Combinations<T>(this IList<T> items, int? size, bool repetition = false)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            var sizes = size.HasValue ? Enumerable.Repeat(size.Value, 1) : Enumerable.Range(1, items.Count);
            return sizes.SelectMany(count => Subsets(items, count, repetition));
        }

        private static IEnumerable<ReadOnlyCollection<T>> Subsets<T>(IList<T> items, int count, bool repetition)
        {
            if (count < 0 || (!repetition && count > items.Count) || (count > 0 && items.Count == 0))
                yield break;

            var indexes = new int[count];
            for (var i = 0; i < count; i++)
                indexes[i] = repetition ? 0 : i;

            while (true)
            {
                yield return indexes.Select(index => items[index]).ToList().AsReadOnly();

                // Advance the rightmost index that can still move, then reset those after it.
                var position = count - 1;
                while (position >= 0 && indexes[position] == (repetition ? items.Count - 1 : items.Count - count + position))
                    position--;
                if (position < 0)
                    yield break;

                indexes[position]++;
                for (var i = position + 1; i < count; i++)
                    indexes[i] = repetition ? indexes[position] : indexes[i - 1] + 1;
            }
        }

        public static SortedSet<T> ToSortedSet<T>(this IEnumerable<T> source, IComparer<T> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new SortedSet<T>(source, comparer ?? Comparer<T>.Default);
        }

        public static LinkedList<T> ToLinkedList<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new LinkedList<T>(source);
        }

        /// <summary>
        /// True when the selector gives equal values for all items; an empty sequence gives true.
        /// </summary>
        public static bool AllEqual<T, TValue>(this IEnumerable<T> source, Func<T, TValue> selector, IEqualityComparer<TValue> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            comparer = comparer ?? EqualityComparer<TValue>.Default;
            var first = true;
            TValue value = default;
            foreach (var item in source)
            {
                var current = selector(item);
                if (first)
                {
                    value = current;
                    first = false;
                }
                else if (!comparer.Equals(value, current))
                {
                    return false;
                }
            }

            return true;
        }

        private static class EmptyHolder<T>
        {
            public static readonly T[] Array = new T[0];
            public static readonly ReadOnlyCollection<T> List = new ReadOnlyCollection<T>(Array);
        }

        private static class EmptyDictionaryHolder<TKey, TValue>
        {
            public static readonly ReadOnlyDictionary<TKey, TValue> Dictionary = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());
        }

        /// <summary>
        /// The items of the sequence, enumerated lazily; a cancelled token stops the enumeration with
        /// OperationCanceledException before the next item.
        /// </summary>
        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, CancellationToken cancellationToken)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return WithCancellationIterator(source, cancellationToken);
        }

        /// <summary>
        /// Like WithCancellation, but the token is looked at only before every checkInterval-th
        /// item (the first included), for long sequences of cheap items.
        /// </summary>
        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, CancellationToken cancellationToken, int checkInterval)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (checkInterval <= 0)
                throw new ArgumentOutOfRangeException(nameof(checkInterval));

            return WithCancellationIterator(source, cancellationToken, checkInterval);
        }

        private static IEnumerable<T> WithCancellationIterator<T>(IEnumerable<T> source, CancellationToken cancellationToken, int checkInterval)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (index++ % checkInterval == 0)
                    cancellationToken.ThrowIfCancellationRequested();
                yield return item;
            }
        }

        private static IEnumerable<T> WithCancellationIterator<T>(IEnumerable<T> source, CancellationToken cancellationToken)
        {
            foreach (var item in source)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return item;
            }
        }
    }
}
