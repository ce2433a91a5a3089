/*
 * Holds one part of a spreadsheet cell reference: a number that prints either as column letters or
 * as a row number, with a leading '$' when IsConst is set. Equality looks only at Index, and the
 * implicit int conversion lets the index be used directly in arithmetic and loops.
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
			return string.Format("{0}{1}", IsConst ? "$" : string.Empty, _isColumn ? GetColumnName(Index) : Index.ToString());
		}

		public static string GetColumnName(int index)
		{
			// Index is 1-based: 0 maps to "@"; otherwise the post-decrement makes it 0-based for
			// the base-26 loop, e.g. 28 becomes 27, giving 'B' and then index 0 giving 'A', so the
			// result is "AB".
			if (index-- == 0)
				return "@";
			const int digits = 26;
			var result = string.Empty;
			while (index > -1)
			{
				result = Convert.ToChar('A' + (index % digits)) + result;
				index = (index / digits) - 1;
			}
			return result;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public bool Equals(CellIndex obj)
		{
			// Only Index is compared, so a column and a row with the same number, or a '$' and a
			// plain version, compare equal.
			return Index == obj.Index;
		}

		// Override the Object.Equals(object) method:
		public override bool Equals(object obj)
		{
			return obj is CellIndex && Equals((CellIndex)obj);
		}

		// Override the '==' operator to invoke your type specific method
		public static bool operator ==(CellIndex x, CellIndex y)
		{
			return x.Equals(y);
		}

		// Override the '!=' operator to invoke your type specific method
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
