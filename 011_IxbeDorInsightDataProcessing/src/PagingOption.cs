/*
 * Describes an immutable, serializable window over a sequence as a start index and item count,
 * rejecting negative values at construction and comparing by value.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
    [Serializable, DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class PagingOption : IEquatable<PagingOption>
    {
        /// <summary>
        /// Serialized under the public property names.
        /// </summary>
        [DataMember(Name = "StartIndex")] private readonly int start;
        [DataMember(Name = "Size")] private readonly int size;

        public PagingOption(int start, int size)
        {
            if (start < 0)
                throw new ArgumentOutOfRangeException(nameof(start), start, $"{nameof(start)} < 0");

            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size), size, $"{nameof(size)} < 0");

            this.start = start;
            this.size = size;
        }

        public int StartIndex => start;

        public int Size => size;

        /// <summary>
        /// Inclusive last index: start 10 with size 5 gives 14, while an empty window gives
        /// StartIndex - 1.
        /// </summary>
        public int EndIndex => StartIndex + Size - 1;

        public bool IsFirst => StartIndex == 0;

        public bool IsEmpty => Size == 0;

        /// <summary>
        /// Converts a zero-based page number to a start offset: page 2 of size 10 starts at 20. The
        /// constructor rejects negative results.
        /// </summary>
        public static PagingOption FromPageIndex(int index, int size)
        {
            return new PagingOption(index * size, size);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PagingOption);
        }

        public override int GetHashCode()
        {
            // Equal options share both fields, so they hash alike.
            return StartIndex ^ Size;
        }

        public override string ToString()
        {
            return $"{Size} from {StartIndex}";
        }

        public bool Equals(PagingOption other)
        {
            return other != null
                   && other.StartIndex == StartIndex
                   && other.Size == Size;
        }

        public static bool operator ==(PagingOption left, PagingOption right)
        {
            // object.Equals handles null on either side before calling the instance Equals.
            return Equals(left, right);
        }

        public static bool operator !=(PagingOption left, PagingOption right)
        {
            return !(left == right);
        }
    }
}
