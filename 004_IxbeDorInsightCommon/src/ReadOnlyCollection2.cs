/*
 * Presents any ICollection<T> as read-only without copying it. Every read goes straight to the
 * wrapped collection, so later changes to that collection show through. The mutating members are
 * explicit interface implementations that throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A read-only view over any collection (not only a list, so a set can be wrapped too). Its
    /// mutating ICollection members throw.
    /// </summary>
    [Serializable]
    public class ReadOnlyCollection2<T> : ICollection<T>, IReadOnlyCollection<T>, ICollection
    {
        /// <summary>
        /// One instance shared by all callers. It wraps a zero-length array, so its Count is always
        /// 0.
        /// </summary>
        public static readonly ReadOnlyCollection2<T> Empty = new ReadOnlyCollection2<T>(new T[0]);

        private readonly ICollection<T> _items;

        public ReadOnlyCollection2(ICollection<T> items)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
        }

        protected ICollection<T> Items => _items;

        public int Count => _items.Count;

        public bool IsReadOnly => true;

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void ICollection<T>.Add(T item) => throw CreateReadOnlyException();

        void ICollection<T>.Clear() => throw CreateReadOnlyException();

        bool ICollection<T>.Remove(T item) => throw CreateReadOnlyException();

        /// <summary>
        /// ICollection&lt;T&gt; has no CopyTo that takes an untyped Array, so the items are first
        /// copied into a List&lt;T&gt;. That list's non-generic CopyTo then checks the target
        /// array's type and bounds.
        /// </summary>
        void ICollection.CopyTo(Array array, int index) => ((ICollection)new List<T>(_items)).CopyTo(array, index);

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => this;

        protected static Exception CreateReadOnlyException() => new NotSupportedException("The collection is read-only.");
    }
}
