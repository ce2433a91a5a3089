/*
 * Generic sequence helpers built on foreach: per-item actions with an optional running index,
 * first and last position searches that return -1 when nothing matches, depth-first flattening of
 * trees through a child selector, a substring test with a chosen comparison, and first-per-key
 * filtering. The tree methods and DistinctBy are iterators, so their work and their argument
 * checks run only when the result is enumerated. The other methods check their arguments and run
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Common
{
    public static class LinqExtension
    {
        /// <summary>
        /// Result of every index search when no item matches.
        /// </summary>
        private const int NotFound = -1;

        /// <summary>
        /// Runs at once rather than lazily, so both null checks throw before any item is read.
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// The index counts from zero in enumeration order, so for {"a","b"} the action gets
        /// ("a",0) and then ("b",1).
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource, int> action)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            int counter = 0;
            foreach (var item in source)
            {
                action(item, counter);
                ++counter;
            }
        }

        /// <summary>
        /// Stops at the first match, so later items are never enumerated. For {5,7,9} and x &gt; 6
        /// the result is 1. An empty source gives -1.
        /// </summary>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> match)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            int counter = 0;
            foreach (var item in source)
            {
                if (match(item))
                {
                    return counter;
                }
                ++counter;
            }
            return NotFound;
        }

        /// <summary>
        /// The value searched for may be null. A null comparer falls back to the default equality
        /// of the type.
        /// </summary>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, TSource match,
            IEqualityComparer<TSource> comparer = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var genericComparer = comparer ?? EqualityComparer<TSource>.Default;
            int counter = 0;
            foreach (var item in source)
            {
                if (genericComparer.Equals(item, match))
                {
                    return counter;
                }
                ++counter;
            }
            return NotFound;
        }

        /// <summary>
        /// Both paths return the same position. For {1,2,1} and 1 the result is 2.
        /// </summary>
        public static int LastIndexOf<TSource>(this IEnumerable<TSource> source, TSource match, IEqualityComparer<TSource> comparer = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var genericComparer = comparer ?? EqualityComparer<TSource>.Default;

            // Lists are scanned backwards through the indexer, so the search can stop at the last
            // match instead of reading every item.
            if (source is IList<TSource> list)
            {
                for (int i = list.Count - 1; i >= 0; --i)
                {
                    if (genericComparer.Equals(list[i], match))
                    {
                        return i;
                    }
                }
                return NotFound;
            }

            // Other sequences need one full pass that keeps overwriting the latest matching
            // position.
            int counter = 0;
            int lastPosition = NotFound;
            foreach (var item in source)
            {
                if (genericComparer.Equals(item, match))
                {
                    lastPosition = counter;
                }
                ++counter;
            }
            return lastPosition;
        }

        /// <summary>
        /// Flattens pre-order: each item comes before its descendants. If A has children B and C,
        /// and B has child D, the order is A, B, D, C. If getItems returns null, the recursive call
        /// throws ArgumentNullException when that level is reached.
        /// </summary>
        public static IEnumerable<T> TreeAsEnumerable<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> getItems)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (getItems == null)
            {
                throw new ArgumentNullException(nameof(getItems));
            }

            foreach (var item in source)
            {
                yield return item;

                foreach (var nestedItem in getItems(item).TreeAsEnumerable(getItems))
                {
                    yield return nestedItem;
                }
            }
        }

        /// <summary>
        /// Retrieves the root as tree.
        /// </summary>
        /// <param name="source">Source item.</param>
        /// <param name="getItems">The get items function.</param>
        /// <param name="returnRoot">if set to <c>true</c>[return root].</param>
        /// <typeparam name="T">Generic parameter.</typeparam>
        /// <returns>Sequence of tree items.</returns>
        public static IEnumerable<T> RootAsEnumerable<T>(T source, Func<T, IEnumerable<T>> getItems, bool returnRoot = true)
        {
            // Because this is an iterator, the null check only throws on the first MoveNext, not
            // when the method is called.
            if (getItems == null)
            {
                throw new ArgumentNullException(nameof(getItems));
            }

            // The flag affects only the top node. Recursive calls use the default, so every
            // descendant is yielded.
            if (returnRoot)
            {
                yield return source;
            }

            // SelectMany yields each child's whole subtree before the next child, which gives the
            // same pre-order as TreeAsEnumerable.
            var items = getItems(source).SelectMany(item => RootAsEnumerable(item, getItems));
            foreach (var item in items)
            {
                yield return item;
            }
        }

        public static bool Contains(this String text, String part, StringComparison comparison)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // An empty part is found at index 0, so it always gives true.
            return text.IndexOf(part, comparison) >= 0;
        }

        /// <summary>
        /// Keeps the first item for each key. A new set is made for each enumeration, so every
        /// pass over the result yields the same items.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var uniq = new HashSet<TKey>();
            // HashSet.Add returns false for a key already seen, so Where drops that item. For keys
            // x, y, x only the first two items pass.
            foreach (var item in source.Where(p => uniq.Add(keySelector(p))))
            {
                yield return item;
            }
        }
    }
}
