/*
 * Flattens an ADOMD cell set into an in-memory, forward-only IDataReader so that table-oriented
 * code can read OLAP results. The constructor builds every column name and row array at once. Read
 * then only moves an index over that list, and every getter reads the current row array through
 * Row. Typed getters convert the stored object with invariant culture, and field types are
 * inferred from the data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.AnalysisServices.AdomdClient;

namespace IxbeDor.Insight.DataBaseManager.Adomd
{
    /// <summary>
    /// A cell set read as a table: one row per position of the row axis, a column for each
    /// hierarchy on the row axis (the member names) and a column for each position of the column
    /// axis (the cell values). A cell set without axes gives one row with its single value.
    /// </summary>
    public sealed class OlapDataReader : IDataReader
    {
        /// <summary>
        /// Row-axis hierarchy names come first, then one name per column-axis position; each row
        /// array uses the same order.
        /// </summary>
        private readonly List<string> _names = new List<string>();
        private readonly List<object[]> _rows = new List<object[]>();
        /// <summary>
        /// -1 means before the first row; Read must be called before any getter, since Row indexes
        /// the list directly.
        /// </summary>
        private int _current = -1;
        private bool _isClosed;

        /// <param name="useUniqueNames">Members are named by unique name instead of caption.</param>
        public OlapDataReader(CellSet cellSet, bool useUniqueNames)
        {
            if (cellSet == null)
            {
                throw new ArgumentNullException(nameof(cellSet));
            }
            // Axis 0 is the column axis and axis 1 the row axis; further axes are not read.
            Axis columnAxis = cellSet.Axes.Count > 0 ? cellSet.Axes[0] : null;
            Axis rowAxis = cellSet.Axes.Count > 1 ? cellSet.Axes[1] : null;
            Func<Member, string> memberName = member => useUniqueNames ? member.UniqueName : member.Caption;

            int headerCount = rowAxis == null ? 0 : rowAxis.Set.Hierarchies.Count;
            for (int h = 0; h < headerCount; h++)
            {
                _names.Add(rowAxis.Set.Hierarchies[h].Name);
            }
            // Without a column axis there is a single value column, named "Value".
            int columnCount = columnAxis == null ? 1 : columnAxis.Positions.Count;
            for (int c = 0; c < columnCount; c++)
            {
                // Each name joins the position's member captions or unique names with dots:
                // members Q1 and Sales give "Q1.Sales".
                _names.Add(columnAxis == null ? "Value" : string.Join(".", columnAxis.Positions[c].Members.Cast<Member>().Select(memberName)));
            }

            // Example: two hierarchies and five positions on the row axis with three column
            // positions give five rows of 2 + 3 = 5 fields.
            int rowCount = rowAxis == null ? 1 : rowAxis.Positions.Count;
            for (int r = 0; r < rowCount; r++)
            {
                var values = new object[headerCount + columnCount];
                for (int h = 0; h < headerCount; h++)
                {
                    values[h] = memberName(rowAxis.Positions[r].Members[h]);
                }
                for (int c = 0; c < columnCount; c++)
                {
                    // Cells are indexed by column, then row; without a row axis, the single-index
                    // form picks the cell by its ordinal along the column axis.
                    Cell cell = rowAxis != null ? cellSet.Cells[c, r] : cellSet.Cells[c];
                    // Empty cells become DBNull so that IsDBNull and the nullable readers treat
                    // them as missing.
                    values[headerCount + c] = cell.Value ?? DBNull.Value;
                }
                _rows.Add(values);
            }
        }

        private object[] Row => _rows[_current];

        public object this[int i] => GetValue(i);

        public object this[string name] => GetValue(GetOrdinal(name));

        public int Depth => 0;

        public bool IsClosed => _isClosed;

        public int RecordsAffected => -1;

        public int FieldCount => _names.Count;

        public bool Read()
        {
            // Once past the end, _current stays at Count, so repeated calls keep returning false
            // instead of counting further.
            if (_isClosed || _current >= _rows.Count)
            {
                return false;
            }
            _current++;
            return _current < _rows.Count;
        }

        public bool NextResult() => false;

        public void Close() => _isClosed = true;

        public void Dispose() => Close();

        public string GetName(int i) => _names[i];

        public int GetOrdinal(string name)
        {
            // Names match ignoring case, and the first match wins when two columns share a name.
            int index = _names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new IndexOutOfRangeException(name);
            }
            return index;
        }

        public object GetValue(int i) => Row[i];

        public int GetValues(object[] values)
        {
            // Copies at most as many values as the buffer holds and returns how many were written.
            int count = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, count);
            return count;
        }

        /// <summary>
        /// The type of the column's first non-null value; object when there is none.
        /// </summary>
        public Type GetFieldType(int i)
        {
            // Scans every row, not only the current one. A column whose cells are all empty
            // reports object, and a column holding mixed types reports the type of the first value
            // found.
            object value = _rows.Select(row => row[i]).FirstOrDefault(v => v != DBNull.Value);
            return value == null ? typeof(object) : value.GetType();
        }

        public string GetDataTypeName(int i) => GetFieldType(i).Name;

        public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;

        public bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture);

        public byte GetByte(int i) => Convert.ToByte(GetValue(i), CultureInfo.InvariantCulture);

        public char GetChar(int i) => Convert.ToChar(GetValue(i), CultureInfo.InvariantCulture);

        public DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture);

        public decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture);

        public double GetDouble(int i) => Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture);

        public float GetFloat(int i) => Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture);

        /// <summary>
        /// The Guid is parsed from the value's text.
        /// </summary>
        public Guid GetGuid(int i) => new Guid(GetString(i));

        public short GetInt16(int i) => Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture);

        public int GetInt32(int i) => Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture);

        public long GetInt64(int i) => Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture);

        public string GetString(int i) => Convert.ToString(GetValue(i), CultureInfo.InvariantCulture);

        /// <summary>
        /// The schema table has only name, ordinal and data type columns.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            for (int i = 0; i < FieldCount; i++)
            {
                table.Rows.Add(_names[i], i, GetFieldType(i));
            }
            return table;
        }

        /// <summary>
        /// Values are held as whole objects, so chunked reads are not offered.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        public IDataReader GetData(int i)
        {
            throw new NotSupportedException();
        }
    }
}
