/*
 * Parses and formats A1-style cell addresses such as "B12" or "$AB$7" into a column CellIndex and
 * a row CellIndex. TryCreate does the parsing and returns null on bad text. Create and the
 * explicit string conversion wrap it and throw instead, and ToString rebuilds the text from both
 * indices.
 */
using System;
using System.Linq;

namespace WcfDataService.Code.Excel
{
    
    public struct CellLink
    {
        /// <summary>
        /// This is the bound on the address parts: TryCreate accepts 1 to MinLength column letters
        /// and at most MinLength characters after them, counting a "$" row marker.
        /// </summary>
        public const int MinLength = 3;
        public CellIndex Column;
        public CellIndex Row;

        public CellLink(int column, int row, bool constColumn = false, bool constRow = false)
        {
            Column = new CellIndex(column, true, constColumn);
            Row = new CellIndex(row, false, constRow);
        }

        public static CellLink Create(string cellName)
        {
            var cellLink = TryCreate(cellName);
            if (cellLink == null)
                throw new ArgumentOutOfRangeException(string.Format("'{0}' cannot be converted to CellLink.", cellName));
            return cellLink.Value;
        }

        public static CellLink? TryCreate(string cellName)
        {
            // The text needs at least one letter and one digit; the check is repeated after a
            // leading "$" column marker is stripped.
            if (cellName.Length < 2)
                return null;

            var constColumn = cellName[0] == '$';
            if (constColumn)
                cellName = cellName.Substring(1);
            if (cellName.Length < 2)
                return null;

            CellLink? result = null;
            // Only uppercase A-Z count as column letters; CellLinkRange uppercases its input
            // before calling here.
            var columnlink = string.Join("", cellName.TakeWhile(chr =>
            {
                return 'A' <= chr && chr <= 'Z';
            }));
            // This needs 1-3 letters, at most three remaining characters, and something after the
            // letters. For "$AB$7" the column part is "AB" and "$7" remains, giving a fixed row 7.
            if (columnlink.Length > 0 && columnlink.Length < MinLength + 1 && cellName.Length < columnlink.Length + MinLength + 1 && columnlink != cellName)
            {
                var constRow = cellName[columnlink.Length] == '$';
                var rowPart = constRow ? columnlink.Length + 1 : columnlink.Length;

                int row;
                if (rowPart < cellName.Length && int.TryParse(cellName.Substring(rowPart), out row))
                {
                    var column = 0;
                    foreach (var chr in columnlink)
                    {
                        // The letters are read as bijective base 26 with A=1, so "AB" gives 1*26 +
                        // 2 = 28, which matches CellIndex.GetColumnName.
                        column *= 26;
                        column += ((chr - 'A') + 1);
                    }
                    result = Create(column, row, constColumn, constRow);
                }
            }

            return result;
        }

        public static CellLink Create(int column, int row, bool constColumn = false, bool constRow = false)
        {
            return new CellLink(column, row, constColumn, constRow);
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
            if (obj == null)
                return false;

            // Equality goes through CellIndex, which compares Index only, so "$A$1" equals "A1".
            return Column == obj.Column && Row == obj.Row;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CellLink))
                return false;
            return Equals((CellLink)obj);
        }

        public static bool operator ==(CellLink x, CellLink y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null)
                return false;
            return x.Equals(y);
        }

        public static bool operator !=(CellLink x, CellLink y)
        {
            return !(x == y);
        }

        public static explicit operator CellLink(string link)
        {
            // Create throws ArgumentOutOfRangeException when the text cannot be parsed.
            return Create(link);
        }
    }
}
