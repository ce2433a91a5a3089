/*
 * Parses and formats A1-style spreadsheet references. CellLink pairs a column CellIndex with a row
 * CellIndex and is built either from numbers or from uppercase text such as "$AB$12".
 * CellLinkRange splits "start:end" text, validates each side through CellLink.TryCreate and, when
 * constructed, expands the rectangle into AllLinks. ToString on both types rebuilds the text form,
 * using the ':' from ParamDelimiters for ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.Excel
{
	public struct CellLink
	{
		/// <summary>
		/// Also bounds lengths in TryCreate: column text may be 1 to 3 letters, and the part after
		/// the letters must be shorter than 4 characters.
		/// </summary>
		public const int MinLength = 3; // ex. AA0

		public CellIndex Column;
		public CellIndex Row;

		public CellLink(int column, int row, bool constColumn = false, bool constRow = false)
		{
			Column = new CellIndex(column, true, constColumn);
			Row = new CellIndex(row, false, constRow);
		}

		public static CellLink Create(string cellName)
		{
			var res = TryCreate(cellName);
			if (res == null)
			{
				throw new ArgumentOutOfRangeException(string.Format("'{0}' cannot be converted to CellLink.", cellName));
			}
			return res.Value;
		}

		public static CellLink? TryCreate(string cellName)
		{
			// The length is checked both before and after stripping a leading '$', since at least
			// one letter and one row character are needed.
			if (cellName.Length < 2)
				return null; // to short

			var constColumn = cellName[0] == '$';
			if (constColumn)
				cellName = cellName.Substring(1);

			if (cellName.Length < 2)
				return null; // to short

			CellLink? result = null;
			//only uppercased cell links are handled!
			var column = string.Join("", cellName
				.TakeWhile(chr => 'A' <= chr && chr <= 'Z'));

			// The name needs 1 to 3 letters, at most 3 characters after them and something besides
			// letters; e.g. "ABCD1" and "A1234" both fail here.
			if (column.Length > 0 &&
				 column.Length < MinLength + 1 && // +1 column length it max number of chars (weird but may be some day it will be changed)
				 cellName.Length < column.Length + MinLength + 1 && // +1 the same as above but with row
				 column != cellName)
			{
				// A '$' right after the letters marks a fixed row and is skipped before the row
				// text is parsed.
				var constRow = cellName[column.Length] == '$';
				var rowStart = constRow ? column.Length + 1 : column.Length;
				if (rowStart < cellName.Length)
				{
					var row = cellName.Substring(rowStart);
					int rowId;
					if (int.TryParse(row, out rowId))
					{
						// Letters are read as base 26 with A=1: for "AB", 0*26+1 gives 1, then
						// 1*26+2 gives 28, which matches CellIndex.GetColumnName.
						var columnId = 0;
						foreach (var chr in column)
						{
							columnId = (columnId * 26);
							columnId = columnId + (chr - 'A') + 1;
						}
						result = Create(columnId, rowId, constColumn, constRow);
					}
				}
			}
			return result;
		}

		public static CellLink Create(int column, int row, bool constColumn = false, bool constRow = false)
		{
			return new CellLink(column: column, row: row, constColumn: constColumn, constRow: constRow);
		}

		public override string ToString()
		{
			return string.Format("{0}{1}", Column, Row);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public bool Equals(CellLink obj)
		{
			if (null == (object)obj) return false;
			// Both parts use CellIndex equality, which ignores the '$' flags, so "$A$1" equals
			// "A1".
			return Column == obj.Column && Row == obj.Row;
		}

		// Override the Object.Equals(object) method:
		public override bool Equals(object obj)
		{
			return obj is CellLink && Equals((CellLink)obj);
		}

		// Override the '==' operator to invoke your type specific method
		public static bool operator ==(CellLink x, CellLink y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (null == (object)x) return false; //(if here then but y is not null so return false)
			return x.Equals(y);
		}

		// Override the '!=' operator to invoke your type specific method
		public static bool operator !=(CellLink x, CellLink y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException through Create for text that TryCreate rejects.
		/// </summary>
		public static explicit operator CellLink(string link)
		{
			return Create(link);
		}
	}

	public class CellLinkRange
	{
		public CellLink LinkStart;
		public CellLink LinkEnd;

		public CellLinkRange(CellLink startLink, CellLink endLink)
		{
			LinkStart = startLink;
			LinkEnd = endLink;
			// AllLinks is computed once here; later changes to the public LinkStart or LinkEnd
			// fields do not refresh it.
			AllLinks = GetAllLinks();
		}

		public static CellLinkRange TryCreate(string link)
		{
			if (string.IsNullOrWhiteSpace(link))
			{
				return null;
			}
			// Upper-casing lets lowercase input pass CellLink's uppercase-only parser; empty
			// pieces are dropped, so "a1:" is treated as the single cell A1.
			var parts = link.ToUpperInvariant().Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 2)
			{
				return null;
			}
			foreach (var item in parts)
			{
				// Every part is checked first because the explicit casts below throw on invalid
				// text.
				if (!CellLink.TryCreate(item).HasValue)
				{
					return null;
				}
			}
			if (parts.Length == 2)
			{
				return new CellLinkRange((CellLink)parts[0], (CellLink)parts[1]);
			}
			// A single reference becomes a range whose start and end are the same cell.
			return new CellLinkRange((CellLink)parts[0], (CellLink)parts[0]);
		}

		public List<CellLink> AllLinks { get; private set; }

		public override string ToString()
		{
			// A one-cell range prints as just that cell; otherwise it prints as "start:end".
			return LinkStart != LinkEnd ? string.Format("{0}{1}{2}", LinkStart, ParamDelimiters.CompactLink, LinkEnd) : LinkStart.ToString();
		}

		List<CellLink> GetAllLinks()
		{
			List<CellLink> list = null;

			// Columns are walked in the outer loop and rows in the inner one, both inclusive, so
			// "A1:B2" yields A1, A2, B1, B2. If the end lies before the start on either axis, the
			// list stays empty. The generated links carry no '$' flags.
			if (LinkStart != LinkEnd)
			{
				var cellLink = LinkStart;
				var cellLink1 = LinkEnd;
				list = new List<CellLink>();
				for (int i = cellLink.Column; i <= cellLink1.Column; i++)
				{
					for (int j = cellLink.Row; j <= cellLink1.Row; j++)
					{
						list.Add(CellLink.Create(i, j));
					}
				}
			}
			else
			{
				list = new List<CellLink> { LinkStart };
			}
			return list;
		}

		#region Equals and GetHashCode implementation

		public static bool operator ==(CellLinkRange range1, CellLinkRange range2)
		{
			if (ReferenceEquals(range1, range2))
				return true;
			if (ReferenceEquals(range1, null))
				return false;
			if (ReferenceEquals(range2, null))
				return false;

			// Two ranges are equal when both end points match under CellLink equality.
			return range1.LinkStart == range2.LinkStart && range1.LinkEnd == range2.LinkEnd;
		}

		public static bool operator !=(CellLinkRange range1, CellLinkRange range2)
		{
			return !(range1 == range2);
		}

		public bool Equals(CellLinkRange obj)
		{
			return this == obj;
		}

		public override bool Equals(object obj)
		{
			return this == (obj as CellLinkRange);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion
	}
}
