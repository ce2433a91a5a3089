/*
 * Represents one axis of a spreadsheet cell address: a column shown as letters or a row shown as a
 * number, with an optional "$" fixed marker. CellLink pairs a column index with a row index, and
 * the implicit int conversion lets callers such as CellLinkRange loop over index numbers directly.
 */
using System;

namespace WcfDataService.Code.Excel
{
    public struct CellIndex : IEquatable<CellIndex>
    {
        internal bool _isColumn;
        internal int Index;
        internal bool IsConst;

        internal CellIndex(int index, bool isColumn, bool isConst = false)
        {
            Index = index;
            _isColumn = isColumn;
            IsConst = isConst;
        }

        public override string ToString()
        {
            // IsConst adds a leading "$", columns render as letters and rows as plain digits, so
            // column 28 prints as "AB" or "$AB".
            return string.Format("{0}{1}", IsConst ? "$" : string.Empty, _isColumn ? GetColumnName(Index) : Index.ToString());
        }

        public static string GetColumnName(int index)
        {
            // Letters are 1-based with no zero digit, and the post-decrement shifts to 0-based, so
            // 0 gives "@". For 28 the loop sees 27: 27 % 26 = 1 gives "B", then 27 / 26 - 1 = 0
            // gives "A", so the result is "AB".
            if (index-- == 0)
                return "@";
            const int range = (90 - 65) + 1;
            var value = string.Empty;
            while (index > -1)
            {
                value = Convert.ToChar(65 + ((index % range))) + value;
                index = (index/range) - 1;
            }

            return value;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool Equals(CellIndex obj)
        {
            // Only Index is compared, so a fixed index and a relative index with the same number
            // are equal.
            return Index == obj.Index;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CellIndex))
                return false;
            return Equals((CellIndex)obj);
        }

        public static bool operator ==(CellIndex x, CellIndex y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(CellIndex x, CellIndex y)
        {
            return !(x == y);
        }

        public static implicit operator int(CellIndex cellIndex)
        {
            return cellIndex.Index;
        }
    }
}
