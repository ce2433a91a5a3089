/*
 * Gives each distinct value a stable index in insertion order. A list serves index-to-value reads
 * and a dictionary serves value-to-index lookups, using the given comparer or the default one.
 */
using System.Collections.Generic;
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations
{
    internal sealed class ListIndexTable<T> : IndexTable<T>
    {
        private const int NullValueIndex = 0;

        /// <summary>
        /// True for reference and nullable types. For these, index 0 is reserved for null and the
        /// first non-null value added gets 1; for value types the first value gets 0.
        /// </summary>
        private static readonly bool IsNullable = default(T) == null;

        public ListIndexTable(int capacity = 0, IEqualityComparer<T> comparer = null)
        {
            List = new List<T>(capacity);
            if(IsNullable)
            {
                // Reserving slot 0 keeps list positions equal to the indexes AddCore returns,
                // because null never enters the dictionary.
                List.Add(default(T));
            }

            Dictionary = new Dictionary<T, int>(capacity, comparer);
        }

        private IList<T> List
        {
            get;
            set;
        }

        private IDictionary<T, int> Dictionary
        {
            get;
            set;
        }

        private bool HasNullValue
        {
            get;
            set;
        }

        protected override int AddCore(T value)
        {
            // Null is only flagged, never stored, so FindCore returns 0 for null once null has
            // been added and no index before that.
            if(value == null)
            {
                HasNullValue = true;
                return NullValueIndex;
            }
            int result;
            if(!Dictionary.TryGetValue(value, out result))
            {
                // A new value takes the next list position. For example, with null in slot 0 and
                // two values already added, the third value gets 3; a repeated value returns its
                // first index.
                result = List.Count;
                List.Insert(result, value);
                Dictionary.Add(value, result);
            }
            return result;
        }

        protected override int? FindCore(T value)
        {
            if(value == null)
            {
                return HasNullValue
                    ? new int?(NullValueIndex)
                    : default(int?);
            }
            int r;
            return Dictionary.TryGetValue(value, out r) ? r : default(int?);
        }

        protected override T GetValueCore(int index)
        {
            return List[index];
        }
    }
}
