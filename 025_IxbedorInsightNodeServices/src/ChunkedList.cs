using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Collection that stores in it's internal data structure items as set of chunks.
    /// Each chunk is fixed length array, and could be allocation in any part of memory.
    /// It helps do not allocate huge continuous memory chunk without special memory manager that supports compaction in Garbage Collection.
    /// It supports all <see cref="IList{T}"/> requirements except that it cannot remove/insert elements.
    /// <para>NOTE: Do not use Remove, IndexOf, Insert and RemoveAt methods, as they are not supported and throws an exception.</para>
    /// </summary>
    /// <typeparam name="T">The type of elements in collection.</typeparam>
    internal sealed class ChunkedList<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Default initial capacity;
        /// </summary>
        private const int DefaultCapacity = 1000 * 1000;
        /// <summary>
        /// Default size of the chunk, in items in chunk.
        /// </summary>
        private const int DefaultChunkSize = 10 * 1000;

        /// <summary>
        /// Initializes a new instance of ChunkedList class with default initial capacity for 1 000 000 items and default chunk size of 10 000 items.
        /// </summary>
        public ChunkedList() : this(DefaultCapacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of ChunkedList class with specified initial capacity and alloctaion chunk size.
        /// </summary>
        /// <param name="capacity">Initial capacity.</param>
        /// <param name="chunkSize">Size of the chunk, in items in chunk.</param>
        public ChunkedList(int capacity, int chunkSize = 0)
        {
            // A chunkSize of zero or less selects DefaultChunkSize.
            ChunkSize = chunkSize > 0 ? chunkSize : DefaultChunkSize;
            // This only presizes the list of chunk references, one slot per full chunk, e.g. 1 000
            // 000 / 10 000 = 100. No item arrays are allocated here.
            int chunksCount = capacity / ChunkSize;
            Chunks = new List<T[]>(chunksCount);
            // There is always at least one chunk, even when empty. Count, the indexer, CopyTo and
            // the enumerator rely on Chunks[Count - 1] existing.
            AddChunk();
        }
        /// <summary>
        /// Size of the chunk, in items in runk.
        /// </summary>
        private int ChunkSize { get; set; }
        /// <summary>
        /// List of chunks.
        /// </summary>
        private IList<T[]> Chunks { get; set; }
        /// <summary>
        /// Next item position within last chunk.
        /// </summary>
        private int LastChunkPosition { get; set; }
        /// <summary>
        /// Referenec to a last chunk.
        /// </summary>
        private T[] LastChunk { get; set; }

        /// <summary>
        /// Every chunk is allocated at full ChunkSize. Only the last one may be partly filled, and
        /// LastChunkPosition marks its next free slot.
        /// </summary>
        private T[] AddChunk()
        {
            T[] newChunk = new T[ChunkSize];
            Chunks.Add(newChunk);
            LastChunk = newChunk;
            LastChunkPosition = 0;
            return newChunk;
        }

		public static ChunkedList<T> Create(IReadOnlyCollection<T> source, int chunkSize = 0, int externalCapacity = 0)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// externalCapacity reserves chunk slots for items the caller plans to add after the
			// copy.
			var result = new ChunkedList<T>(source.Count + externalCapacity, chunkSize);

			foreach (var e in source)
			{
				result.Add(e);
			}

			return result;
		}

		#region IList<T>

		public T this[int index]
        {
            get // Getter supported
            {
                int position;
                // Index to chunk/offset, e.g. with ChunkSize 10 000, index 25 003 is chunk 2,
                // position 5003. In the last chunk, offsets at or past LastChunkPosition are
                // unused slots and rejected.
                int chunk = Math.DivRem(index, ChunkSize, out position);
                if (chunk >= Chunks.Count || (chunk == Chunks.Count - 1 && position >= LastChunkPosition))
                {
                    throw new IndexOutOfRangeException();
                }

                return Chunks[chunk][position];
            }
            set // Setter supported
            {
                int position;
                int chunk = Math.DivRem(index, ChunkSize, out position);
                if (chunk >= Chunks.Count || (chunk == Chunks.Count - 1 && position >= LastChunkPosition))
                {
                    throw new IndexOutOfRangeException();
                }

                Chunks[chunk][position] = value;
            }
        }
		
        int IList<T>.IndexOf(T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ICollection<T>

        /// <summary>
        /// Gets number of items in collection.
        /// </summary>
        public int Count
        {
            [DebuggerStepThrough]
            get { return (Chunks.Count - 1) * ChunkSize + LastChunkPosition; }
        }

        bool ICollection<T>.IsReadOnly
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        /// <summary>
        /// Adds item to a collection.
        /// </summary>
        /// <param name="item">Item to add.</param>
        public void Add(T item)
        {
            // A new chunk is created only when an item actually arrives, so a list holding exactly
            // k * ChunkSize items never carries an empty trailing chunk.
            if (LastChunkPosition >= ChunkSize)
            {
                T[] newChunk = AddChunk();
                newChunk[LastChunkPosition++] = item;
            }
            else
            {
                LastChunk[LastChunkPosition++] = item;
            }
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear()
        {
            // AddChunk also resets LastChunkPosition to 0, which restores the one-empty-chunk
            // state the other members expect.
            Chunks.Clear();
            AddChunk();
        }

        /// <summary>
        /// Copies elements of the collection to the array.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            int itemIndex = arrayIndex;

            // Every chunk but the last is full, so each copies whole. The last copies only its
            // used part. The target must have room for Count items from arrayIndex.
            for (int i = 0; i < Chunks.Count - 1; i++)
            {
                Array.Copy(Chunks[i], 0, array, itemIndex, Chunks[i].Length);
                itemIndex += Chunks[i].Length;
            }

            Array.Copy(Chunks[Chunks.Count - 1], 0, array, itemIndex, LastChunkPosition);
        }

        /// <summary>
        /// Checks if an element belong to collection.
        /// </summary>
        /// <param name="item">Item to check.</param>
        bool ICollection<T>.Contains(T item)
        {
            // This is the null path for reference and nullable types, checked by identity with
            // null rather than by calling the comparer.
            if (item == null)
            {
                using (var enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current == null)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            EqualityComparer<T> c = EqualityComparer<T>.Default;
            foreach (T value in this)
            {
                if (c.Equals(value, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removing item is not supported.
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region IEnumerable<T>
        /// <summary>
        /// Gets the enumerator for all items in the collection.
        /// </summary>
        /// <returns>The enumerator for all items in the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Chunks are yielded one step behind. A chunk is known to be full only once a later
            // one exists, so the final chunk is held back and yields just LastChunkPosition items.
            T[] last = null;
            foreach (var chunk in Chunks)
            {
                T[] prev = last;
                last = chunk;
                if (prev != null)
                {
                    foreach (var item in prev)
                    {
                        yield return item;
                    }
                }
            }
            if (last != null)
            {
                for (int i = 0; i < LastChunkPosition; i++)
                {
                    yield return last[i];
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
