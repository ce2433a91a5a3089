using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A read-only view over a hash set. Built from a sequence it owns a copy; built from a set
    /// it wraps that set, so changes to it show through.
    /// </summary>
    [Serializable]
    public class ReadOnlyHashSet<T> : ReadOnlySet<T>
    {
        public static readonly ReadOnlyHashSet<T> Empty = new ReadOnlyHashSet<T>(new HashSet<T>());

        public ReadOnlyHashSet(HashSet<T> items)
            : base(items)
        {
        }

        public ReadOnlyHashSet(IEnumerable<T> items)
            : this(items, null)
        {
        }

        public ReadOnlyHashSet(IEnumerable<T> items, IEqualityComparer<T> comparer)
            : base(new HashSet<T>(items ?? throw new ArgumentNullException(nameof(items)), comparer))
        {
        }

        public IEqualityComparer<T> Comparer => ((HashSet<T>)Items).Comparer;

        /// <summary>
        /// Compares two read-only hash sets by their items, as HashSet.CreateSetComparer does.
        /// </summary>
        public static IEqualityComparer<ReadOnlyHashSet<T>> CreateSetComparer()
        {
            return SetComparer.Instance;
        }

        private sealed class SetComparer : EqualityComparer<ReadOnlyHashSet<T>>
        {
            public static readonly SetComparer Instance = new SetComparer();

            private static readonly IEqualityComparer<HashSet<T>> Inner = HashSet<T>.CreateSetComparer();

            public override bool Equals(ReadOnlyHashSet<T> x, ReadOnlyHashSet<T> y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                return Inner.Equals((HashSet<T>)x.Items, (HashSet<T>)y.Items);
            }

            public override int GetHashCode(ReadOnlyHashSet<T> obj)
            {
                return obj == null ? 0 : Inner.GetHashCode((HashSet<T>)obj.Items);
            }
        }
    }
}
