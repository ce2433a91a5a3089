/*
 * Holds an immutable page window over a sequence as a start offset plus an item count, and rejects
 * negative values when constructed. It is serialized by data contract, and two windows are equal
 * when both values match.
 */
using IxbeDor.Insight.Common;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
    [Serializable, DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public readonly struct PagingOptions : IEquatable<PagingOptions>
    {
        public PagingOptions(int start, int size)
        {
            if (start < 0)
                throw new ArgumentOutOfRangeException(nameof(start), start, $"{nameof(start)} < 0");

            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size), size, $"{nameof(size)} < 0");

            this.start = start;
            this.size = size;
        }

        /// <summary>
        /// The serialized names match the public properties, so the data is written as StartIndex
        /// and Size.
        /// </summary>
        [DataMember(Name = "StartIndex")]
        private readonly int start;
        [DataMember(Name = "Size")]
        private readonly int size;

        public int StartIndex { get => start; }
        public int Size { get => size; }

        /// <summary>
        /// Gives the inclusive last index, so start 10 with size 5 gives 14, and size 0 gives
        /// StartIndex - 1.
        /// </summary>
        public int EndIndex { get => StartIndex + Size - 1; }

        public bool IsFirst { get => StartIndex == 0; }
        public bool IsEmpty { get => Size == 0; }

        public static PagingOptions FromPageIndex(int index, int size)
        {
            // Page 3 with size 20 starts at 60. A negative index gives a negative start, which the
            // constructor rejects.
            return new PagingOptions(index * size, size);
        }

        public override bool Equals(object obj)
        {
            return obj is PagingOptions options && Equals(options);
        }

        public override int GetHashCode()
        {
            // Hashes the same two values that Equals compares.
            return HashCode.Combine(StartIndex, Size);
        }

        public override string ToString()
        {
            return $"{Size} from {StartIndex}";
        }

        public bool Equals(PagingOptions other)
        {
            return other.StartIndex == StartIndex &&
                   other.Size == Size;
        }

        public static bool operator ==(PagingOptions left, PagingOptions right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PagingOptions left, PagingOptions right)
        {
            return !(left == right);
        }
    }
}
