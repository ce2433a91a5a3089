using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Common.FrameworkExtentions
{
    /// <summary>
    /// A list that can be a hashtable key: two lists are equal when they hold equal items in the
    /// same order, and the hash code is made from the items. Changing a list that is a key breaks
    /// lookups.
    /// </summary>
    [Serializable]
    public class ListForHashtableKey<T> : List<T>, IEquatable<ListForHashtableKey<T>>
    {
        public ListForHashtableKey()
        {
        }

        public ListForHashtableKey(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public bool Equals(ListForHashtableKey<T> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            return Count == other.Count && this.SequenceEqual(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListForHashtableKey<T>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                foreach (var item in this)
                    hash = hash * 31 + (item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item));
                return hash;
            }
        }
    }
}
