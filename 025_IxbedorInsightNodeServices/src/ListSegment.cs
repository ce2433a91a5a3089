using System.Collections.Generic;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Represents a linear segment of an array instance.
    /// </summary>
    /// <typeparam name="T">The array element type.</typeparam>
    /// <remarks>Use the <see cref="ListSegment{T}"/> to build a custom data structures backed by the same array.</remarks>
    internal struct ListSegment<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListSegment{T}"/> struct.
        /// </summary>
        /// <param name="source">The array source instance.</param>
        /// <param name="offset">The start position of the segment.</param>
        /// <param name="length">The array segment size.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="source"/> is null.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="offset"/> and <paramref name="length"/> parameters are outside the <paramref name="source"/> bounds.</exception>
        public ListSegment(IList<T> source, int offset, int length)
            : this()
        {
            if (source == null)
            {
                throw new System.ArgumentNullException("source");
            }

            // Offset must name an existing element of the source, so with an empty source any
            // non-negative offset is rejected, even with length zero.
            if (offset >= source.Count)
            {
                throw new System.ArgumentException("Offset is out of range");
            }

            // The window must end at or before the end of the source. For a source of 10 items,
            // offset 7 with length 3 ends at 10 and passes, while length 4 is rejected.
            if (offset + length > source.Count)
            {
                throw new System.ArgumentException("Length is out of range");
            }

            // Only the reference is kept and every read goes back to Source, so later writes to
            // the list show through the segment. Count stays fixed at Length.
            Source = source;
            Offset = offset;
            Length = length;
        }

        /// <summary>
        /// Gets or sets the source array.
        /// </summary>
        private IList<T> Source { get; set; }

        /// <summary>
        /// Gets or sets the source offset.
        /// </summary>
        private int Offset { get; set; }

        /// <summary>
        /// Gets or sets source array segment length.
        /// </summary>
        private int Length { get; set; }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>The element at the specified index.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the current <see cref="ListSegment{T}"/>.</exception>
        /// <exception cref="System.NotSupportedException">Property is set and the <see cref="System.Collections.Generic.ICollection{T}"/> is read-only.</exception>
        public T this[int index]
        {
            get
            {
                // The index is relative to the segment and is checked against Count, not
                // Source.Count. With offset 4 and length 3, index 2 reads Source[6], and index 3
                // throws even if the source is longer.
                if ((index < 0) || (index >= Count))
                {
                    throw new System.ArgumentOutOfRangeException("index");
                }

                return Source[Offset + index];
            }

            set
            {
                // IList<T> requires a setter, but the segment is read-only, so every write throws.
                throw CreateReadOnlyException();
            }
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="ListSegment{T}"/>.
        /// </summary>
        /// <param name="item">The item to locate in the <see cref="ListSegment{T}"/>.</param>
        /// <returns>true if <paramref name="item"/> is found in the <see cref="ListSegment{T}"/>; otherwise, false.</returns>
        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        /// <summary>
        /// Gets the index in the <see cref="ListSegment{T}"/> for the specified item, if exists.
        /// </summary>
        /// <param name="item">The item to search for</param>
        /// <returns>The index of <paramref name="item"/> if found in the list</returns>
        public int IndexOf(T item)
        {
            // The loop scans source positions Offset to Offset + Length - 1, and any hit is mapped
            // back to a segment-relative index.
            for (var i = Offset; i < Offset + Length; i++)
            {
                // The default comparer uses IEquatable<T> when T implements it and Equals
                // otherwise, and a null item matches null elements.
                if (EqualityComparer<T>.Default.Equals(item, Source[i]))
                {
                    // With offset 5, a match at source index 7 returns 2.
                    return i - Offset;
                }
            }

            // -1 is returned when the item is absent or the segment is empty, and Contains relies
            // on this value.
            return -1;
        }

        /// <summary>
        /// Copies the elements of the <see cref="ListSegment{T}"/> to an <see cref="System.Array"/>, starting at a particular <see cref="System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from <see cref="System.Collections.Generic.ICollection{T}"/>. The <see cref="System.Array"/>must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="array"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="arrayIndex" /> is less than 0.</exception>
        /// <exception cref="System.ArgumentException">The number of elements in the source <see cref="System.Collections.Generic.ICollection{T}"/> is greater than the available space from arrayIndex to the end of the destination <see cref="System.Array"/>.</exception>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }

            if (arrayIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException("arrayIndex");
            }

            // Room is checked before any write, so a too-small array is left untouched. An array
            // of 10 with arrayIndex 8 and Length 3 leaves 2 slots and throws.
            if (array.Length - arrayIndex < Length)
            {
                throw new System.ArgumentException("The number of elements in the source System.Collections.Generic.ICollection<T> is greater than the available space from arrayIndex to the end of the destination array.");
            }

            for (var i = Offset; i < Offset + Count; i++)
            {
                // The destination position is arrayIndex plus the segment-relative position i -
                // Offset.
                array[arrayIndex + (i - Offset)] = Source[i];
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ListSegment{T}"/>.
        /// </summary>
        public int Count
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return Length;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="ListSegment{T}"/>.
        /// </summary>
        /// <returns>A <see cref="System.Collections.Generic.IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The iterator works on a copy of this struct taken when GetEnumerator is called. Each
            // element is read from Source only when the enumerator reaches it.
            for (var i = Offset; i < Offset + Length; i++)
            {
                yield return Source[i];
            }
        }

        /// <summary>
        /// Inserts an item to the <see cref="System.Collections.Generic.IList{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="System.Collections.Generic.IList{T}"/>.</param>
        /// <exception cref="System.NotSupportedException">In all cases since cannot modify read-only sequence</exception>
        void IList<T>.Insert(int index, T item)
        {
            throw CreateReadOnlyException();
        }

        /// <summary>
        /// Removes the <see cref="System.Collections.Generic.IList{T}"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="System.NotSupportedException">In all cases since cannot modify read-only sequence</exception>
        void IList<T>.RemoveAt(int index)
        {
            throw CreateReadOnlyException();
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ListSegment{T}"/> is read-only.
        /// </summary>
        /// <returns>true if the <see cref="ListSegment{T}"/> is read-only; otherwise, false.</returns>
        bool ICollection<T>.IsReadOnly
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Callers that test IsReadOnly can skip the mutating members, since all of them
                // throw NotSupportedException.
                return true;
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="System.Collections.Generic.ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="System.Collections.Generic.ICollection{T}"/>.</param>
        /// <exception cref="System.NotSupportedException">In all cases since cannot modify read-only sequence</exception>
        void ICollection<T>.Add(T item)
        {
            throw CreateReadOnlyException();
        }

        /// <summary>
        /// Removes all items from the <see cref="System.Collections.Generic.ICollection{T}"/>.
        /// </summary>
        /// <exception cref="System.NotSupportedException">In all cases since cannot modify read-only sequence</exception>
        void ICollection<T>.Clear()
        {
            throw CreateReadOnlyException();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="System.Collections.Generic.ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="System.Collections.Generic.ICollection{T}"/>.</param>
        /// <returns>true if item was successfully removed from the <see cref="System.Collections.Generic.ICollection{T}"/>; otherwise, <value>false</value>.</returns>
        /// <exception cref="System.NotSupportedException">In all cases since cannot modify read-only sequence</exception>
        bool ICollection<T>.Remove(T item)
        {
            throw CreateReadOnlyException();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration reuses the generic iterator, so both yield the same
            // sequence.
            return GetEnumerator();
        }

        /// <summary>
        /// Creates an exception that indicates a write operation is not supported.
        /// </summary>
        /// <returns>An exception that indicates a write operation is not supported.</returns>
        private System.Exception CreateReadOnlyException()
        {
            // Every mutating member gets its exception from here.
            return new System.NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified <see cref="ListSegment{T}"/> is equal to the current <see cref="ListSegment{T}"/>.
        /// </summary>
        /// <param name="other">The <see cref="ListSegment{T}"/> to compare with the current <see cref="ListSegment{T}"/></param>
        /// <returns>true if the specified <see cref="ListSegment{T}"/> is equal to the current <see cref="ListSegment{T}"/>; otherwise, false</returns>
        public bool Equals(ListSegment<T> other)
        {
            // Equality is identity of the window, not of its contents: the same list instance by
            // reference, the same Offset and the same Length. Two segments holding equal elements
            // over different lists are not equal, and neither are segments (0, 3) and (1, 2) over
            // one list.
            return (ReferenceEquals(Source, other.Source) && (Offset == other.Offset) && (Length == other.Length));
        }

        /// <summary>
        /// Determines whether the specified <see cref="ListSegment{T}"/> is equal to the current <see cref="ListSegment{T}"/>..
        /// </summary>
        /// <param name="obj">The object to compare with the current <see cref="ListSegment{T}"/>.</param>
        /// <returns>true if the specified <see cref="ListSegment{T}"/> is equal to the current <see cref="ListSegment{T}"/>; otherwise, false</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed ListSegment<T> can be equal, so any other type or null gives false.
            return (obj is ListSegment<T> && Equals((ListSegment<T>)obj));
        }

        /// <summary>
        /// Serves as a hash function for the <see cref="ListSegment{T}"/> type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="ListSegment{T}"/>.</returns>
        public override int GetHashCode()
        {
            // Consistent with Equals because equal segments share one Source reference and
            // therefore one Source hash code.
            return Source.GetHashCode() ^ Offset ^ Length;
        }
    }
}
