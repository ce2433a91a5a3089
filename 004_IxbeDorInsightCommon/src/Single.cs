/*
 * Read-only list of exactly one item, usable wherever IList<T> or IReadOnlyList<T> is expected.
 * Reads go through the private indexer and Contains, and every mutating interface member throws
 * InvalidOperationException. There are two enumerators: the public struct Enumerator, which
 * foreach binds to when the static type is Single<T>, and ClassEnumerator, returned through the
 * interfaces. Both yield Value once, by dropping their Owner reference after the first MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Represents a  collection of one strongly-typed item.
    /// </summary>
    public sealed class Single<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Private constant behind both explicit Count properties; the class exposes no public
        /// Count.
        /// </summary>
        private const int Count = 1;


        /// <summary>
        /// Initializes a new instance of the <see cref="Single{T}"/> class.
        /// </summary>
        public Single(T value)
        {
            Value = value;
        }

        private T Value { get; }

        /// <summary>
        /// Only index 0 is valid; any other index, including a negative one, throws
        /// ArgumentOutOfRangeException carrying the bad index.
        /// </summary>
        private T this[int index]
        {
            [DebuggerStepThrough]
            get
            {
                if (index != 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, null);
                }

                return Value;
            }
        }

        /// <summary>
        /// Returns an enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public Enumerator GetEnumerator()
        {
            // Because this public method returns the struct, foreach over a variable typed
            // Single<T> binds here without allocating, while foreach over an interface reference
            // gets ClassEnumerator.
            return new Enumerator(this);
        }

        private bool Contains(T item)
        {
            // Uses the default equality comparer, so null equals null and a type implementing
            // IEquatable<T> is compared through it.
            return EqualityComparer<T>.Default.Equals(Value, item);
        }

        private static Exception CreateReadOnlyException()
        {
            var message = $"{typeof(Single<T>)} is a read-only collection.";
            return new InvalidOperationException(message);
        }

        #region IList<T> Members

        /// <summary>
        /// Yields 0 when item equals Value and -1 otherwise; for example, new Single&lt;int&gt;(5)
        /// gives 0 for 5 and -1 for 6.
        /// </summary>
        int IList<T>.IndexOf(T item)
        {
            if (!Contains(item))
            {
                return -1;
            }

            return 0;
        }

        void IList<T>.Insert(int index, T item)
        {
            throw CreateReadOnlyException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw CreateReadOnlyException();
        }

        T IList<T>.this[int index]
        {
            [DebuggerStepThrough]
            get { return this[index]; }
            set { throw CreateReadOnlyException(); }
        }

        #endregion

        #region ICollection<T> Members

        void ICollection<T>.Add(T item)
        {
            throw CreateReadOnlyException();
        }

        void ICollection<T>.Clear()
        {
            throw CreateReadOnlyException();
        }

        bool ICollection<T>.Contains(T item)
        {
            return Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            // Writes the one value at arrayIndex; bounds are left to the array access itself.
            array[arrayIndex] = Value;
        }

        int ICollection<T>.Count => Count;

        /// <summary>
        /// Reports read-only, matching the throwing Add, Clear, Insert, Remove, RemoveAt and
        /// indexer setter.
        /// </summary>
        bool ICollection<T>.IsReadOnly => true;

        bool ICollection<T>.Remove(T item)
        {
            throw CreateReadOnlyException();
        }

        #endregion

        #region IReadOnlyList<T> Members

        T IReadOnlyList<T>.this[int index] => this[index];

        int IReadOnlyCollection<T>.Count => Count;

        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new ClassEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ClassEnumerator(this);
        }

        #endregion

        #region Nested type: ClassEnumerator

        /// <summary>
        /// Heap enumerator for interface callers. Reset throws NotSupportedException, so an
        /// enumeration cannot be restarted, only replaced by a new GetEnumerator call.
        /// </summary>
        private sealed class ClassEnumerator : IEnumerator<T>
        {
            public ClassEnumerator(Single<T> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                Owner = owner;
            }

            private Single<T> Owner { get; set; }

            #region IEnumerator<T> Members

            public T Current { get; private set; }

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (Owner == null)
                {
                    return false;
                }

                // The first call copies Value and clears Owner, so the second call returns false;
                // Current keeps the value afterwards.
                Current = Owner.Value;
                Owner = null;
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }

            #endregion
        }

        #endregion

        #region Nested type: Enumerator

        /// <summary>
        /// Provides enumeration capabilities.
        /// </summary>
        public struct Enumerator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Enumerator"/> struct.
            /// </summary>
            public Enumerator(Single<T> owner) : this()
            {
                // Chaining to this() initializes the auto-property backing fields, so every field
                // is assigned before Owner is set.
                Owner = owner;
            }

            private Single<T> Owner { get; set; }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value of the enumerator.</value>
            public T Current { get; private set; }

            /// <summary>
            /// Moves to next item.
            /// </summary>
            /// <returns>True if the item is found, false if the end is reached.</returns>
            public bool MoveNext()
            {
                // A default(Enumerator) has a null Owner and yields nothing. Because the struct is
                // mutable, a copy taken before MoveNext enumerates independently of the original.
                if (Owner == null)
                {
                    return false;
                }

                Current = Owner.Value;
                Owner = null;
                return true;
            }
        }

        #endregion
    }
}
