using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class AsciiStringComparer : IEqualityComparer<byte[]>, IComparer<byte[]>, IEqualityComparer, IComparer
    {
        private const int ThisHashCode = 13;
        private const int NullHashCode = 17;

        private static readonly AsciiStringComparer instance = new AsciiStringComparer();

        public static AsciiStringComparer Instance
        {
            [DebuggerStepThrough]
            get { return instance; }
        }

        private AsciiStringComparer() { }

        /// <summary>
        /// Only the ASCII capitals A-Z (65..90) fold to lowercase by adding 32. Every other byte,
        /// including values above 127, is compared as is.
        /// </summary>
        private static byte IgnoreCase(byte value)
        {
            if (value >= 65 && value <= 90)
            {
                return (byte)(value + 97 - 65);
            }
            return value;
        }

        #region IEqualityComparer

        /// <summary>
        /// Any instance counts as equal, so this matches the constant ThisHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Singleton
            return obj is AsciiStringComparer;
        }

        public override int GetHashCode()
        {
            return ThisHashCode;
        }

        bool IEqualityComparer.Equals(object x, object y)
        {
            return Equals(x as byte[], y as byte[]);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            return GetHashCode(obj as byte[]);
        }

        #endregion

        #region IEqualityComparer<byte[]>

        /// <summary>
        /// Two nulls are equal, and null never equals a non-null array. The length check comes
        /// first, so the loop needs no bounds check on y.
        /// </summary>
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == null)
            {
                return y == null;
            }

            if (y == null || x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                byte x1 = IgnoreCase(x[i]);
                byte y1 = IgnoreCase(y[i]);

                if (x1 != y1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each byte is folded exactly as in Equals, so arrays equal apart from ASCII case get the
        /// same hash, as the comparer contract requires.
        /// </summary>
        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                return NullHashCode;
            }

            // FNV-1a hashing
            int hash = unchecked((int)0x811c9dc5);
            for (int i = 0; i < obj.Length; i++)
            {
                byte value = IgnoreCase(obj[i]);
                hash = unchecked((hash ^ value) * 0x1000193);
            }

            // Avalanching
            hash += hash << 13;
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;

            return hash;
        }

        #endregion

        #region IComparer

        int IComparer.Compare(object x, object y)
        {
            return Compare(x as byte[], y as byte[]);
        }

        #endregion

        #region IComparer<byte[]>

        /// <summary>
        /// Null sorts before every array. Bytes are compared as unsigned values after case folding,
        /// and a shorter array that is a prefix of the other sorts first, so "ab" &lt; "ABC".
        /// </summary>
        public int Compare(byte[] x, byte[] y)
        {
            if (x == null)
            {
                return y != null ? -1 : 0; // 0 if both are null
            }

            if (y == null) // x is not null
            {
                return 1;
            }

            int minLength = Math.Min(x.Length, y.Length);
            for (int i = 0; i < minLength; i++)
            {
                byte x1 = IgnoreCase(x[i]);
                byte y1 = IgnoreCase(y[i]);

                int compare = x1.CompareTo(y1);
                if (compare != 0)
                {
                    return compare;
                }
            }

            if (x.Length < y.Length)
            {
                return -1;
            }
            if (x.Length > y.Length)
            {
                return 1;
            }
            return 0;
        }

        #endregion
    }
}
