/*
 * Pairs an integer index with a flag telling whether it indexes a list, and lets it stand in for a
 * plain int. Equality between two items compares both fields, but comparing with an int,
 * converting to one, or ToString looks only at Index.
 */
using System;

namespace IxbeDor.Insight.DataDefs.Process
{
    public struct IndexItem
    {
        public readonly int Index;
        public readonly bool IsListIndex;

        internal IndexItem(int index)
        {
            Index = index;
            IsListIndex = false;
        }

        public IndexItem(int index, bool isListIndex)
        {
            Index = index;
            IsListIndex = isListIndex;
        }

        public override string ToString()
        {
            return Index.ToString();
        }

        public bool Equals(IndexItem item)
        {
            return item.Index == Index && item.IsListIndex == IsListIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != typeof(IndexItem))
            {
                return false;
            }

            IndexItem i = (IndexItem)obj;
            return i.Index == Index && i.IsListIndex == IsListIndex;
        }

        /// <summary>
        /// Hashes Index alone, which stays consistent with Equals: two items equal on both fields
        /// always share the index and so the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }

        public static bool operator ==(IndexItem id1, IndexItem id2)
        {
            return id1.Equals(id2);
        }

        public static bool operator !=(IndexItem id1, IndexItem id2)
        {
            return !id1.Equals(id2);
        }

        /// <summary>
        /// Mixed comparisons ignore IsListIndex, so new IndexItem(3, true) == 3 is true, while it
        /// is not equal to (IndexItem)3.
        /// </summary>
        public static bool operator ==(IndexItem id1, int id2)
        {
            return (id1.Index.Equals(id2));
        }

        public static bool operator !=(IndexItem id1, int id2)
        {
            return !(id1.Index.Equals(id2));
        }

        public static bool operator ==(int id2, IndexItem id1)
        {
            return (id1.Index.Equals(id2));
        }

        public static bool operator !=(int id2, IndexItem id1)
        {
            return !(id1.Index.Equals(id2));
        }

        public static implicit operator int(IndexItem indexItem)
        {
            return (indexItem.Index);
        }

        /// <summary>
        /// Explicit because the flag cannot be recovered from an int; the result always has
        /// IsListIndex false.
        /// </summary>
        public static explicit operator IndexItem(int i)
        {
            return (new IndexItem(i));
        }
    }
}
