/*
 * Holds rows copied into memory as object arrays and replays them through IDataReader after their
 * source is gone. The constructor takes column names and CLR types from a schema table, AddRow
 * appends rows, and Read walks them forward once. GetValue turns null into DBNull, and the typed
 * getters convert with the invariant culture. There is one result set, and Close only stops
 * further reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Reader over rows already read into memory, so the command and connection they came from can
    /// be released before the rows are used. Columns are described by the source's schema table.
    /// </summary>
    public class LocalDataReader : IDataReader
    {
        private readonly DataTable _schemaTable;
        private readonly List<object[]> _rows = new List<object[]>();
        private readonly string[] _names;
        private readonly Type[] _types;
        /// <summary>
        /// Index of the current row: -1 before the first Read, and equal to the row count once Read
        /// has passed the end.
        /// </summary>
        private int _current = -1;
        private bool _isClosed;

        public LocalDataReader(DataTable schemaTable, EDatabaseType databaseType)
        {
            _schemaTable = schemaTable;
            DatabaseType = databaseType;
            // A null schema table gives zero columns, so FieldCount is 0 and GetOrdinal finds
            // nothing.
            int count = schemaTable == null ? 0 : schemaTable.Rows.Count;
            _names = new string[count];
            _types = new Type[count];
            for (int i = 0; i < count; i++)
            {
                DataRow column = schemaTable.Rows[i];
                _names[i] = Convert.ToString(column["ColumnName"], CultureInfo.InvariantCulture);
                // Without a DataType column, or where a row's DataType is not a Type, the column
                // is reported as object.
                _types[i] = schemaTable.Columns.Contains("DataType") ? column["DataType"] as Type ?? typeof(object) : typeof(object);
            }
        }

        /// <summary>
        /// Database type the rows were read from.
        /// </summary>
        public EDatabaseType DatabaseType { get; }

        public void AddRow(object[] values)
        {
            // The array is stored as given, without a copy, and its length is not checked against
            // FieldCount; GetValue indexes it directly, so a short row throws
            // IndexOutOfRangeException for the missing ordinals.
            _rows.Add(values);
        }

        private object[] Row
        {
            get
            {
                // Reading values before the first Read, or after Read has returned false, throws
                // here instead of indexing outside the list.
                if (_current < 0 || _current >= _rows.Count)
                {
                    throw new InvalidOperationException("No current row.");
                }
                return _rows[_current];
            }
        }

        public object this[int i] => GetValue(i);

        public object this[string name] => GetValue(GetOrdinal(name));

        public int Depth => 0;

        public bool IsClosed => _isClosed;

        public int RecordsAffected => -1;

        public int FieldCount => _names.Length;

        public bool Read()
        {
            // With two rows, Read moves _current from -1 to 0 and to 1, returning true, then to 2
            // and returns false; later calls see 2 >= 2 and return false without moving. After
            // Close it returns false, but the current row stays readable.
            if (_isClosed || _current >= _rows.Count)
            {
                return false;
            }
            _current++;
            return _current < _rows.Count;
        }

        public bool NextResult()
        {
            // Only one result set is held, so there is never a next one.
            return false;
        }

        public void Close()
        {
            _isClosed = true;
        }

        public void Dispose()
        {
            Close();
        }

        public DataTable GetSchemaTable() => _schemaTable;

        public string GetName(int i) => _names[i];

        public Type GetFieldType(int i) => _types[i];

        /// <summary>
        /// This gives the CLR type's short name, such as Int32, not the database's own type name.
        /// </summary>
        public string GetDataTypeName(int i) => _types[i].Name;

        public int GetOrdinal(string name)
        {
            for (int i = 0; i < _names.Length; i++)
            {
                // Case is ignored and the first matching column wins; an unknown name throws
                // IndexOutOfRangeException with the name as its message.
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        /// <summary>
        /// A null slot is reported as DBNull.Value, so callers and IsDBNull see nulls as a database
        /// reader would show them.
        /// </summary>
        public object GetValue(int i) => Row[i] ?? DBNull.Value;

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;

        /// <summary>
        /// Conversions use the invariant culture, so a string such as "1.5" parses the same on any
        /// machine; apart from GetString, a DBNull value makes these conversions throw rather than
        /// return a default.
        /// </summary>
        public bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture);

        public byte GetByte(int i) => Convert.ToByte(GetValue(i), CultureInfo.InvariantCulture);

        public char GetChar(int i) => Convert.ToChar(GetValue(i), CultureInfo.InvariantCulture);

        public DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture);

        public decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture);

        public double GetDouble(int i) => Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture);

        public float GetFloat(int i) => Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture);

        public short GetInt16(int i) => Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture);

        public int GetInt32(int i) => Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture);

        public long GetInt64(int i) => Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture);

        public string GetString(int i) => Convert.ToString(GetValue(i), CultureInfo.InvariantCulture);

        public Guid GetGuid(int i)
        {
            object value = GetValue(i);
            if (value is Guid guid)
            {
                return guid;
            }
            // A byte array must hold exactly 16 bytes and a string must be in a Guid format;
            // otherwise the Guid constructor throws.
            return value is byte[] bytes ? new Guid(bytes) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            var bytes = (byte[])GetValue(i);
            if (buffer == null)
            {
                // With no buffer, the full length is returned so a caller can size its buffer
                // before copying.
                return bytes.Length;
            }
            // The count is cut to what remains after fieldOffset and never drops below zero: 10
            // bytes, offset 7 and length 5 give min(5, 3) = 3, while offset 12 gives 0.
            int count = (int)Math.Max(0, Math.Min(length, bytes.Length - fieldOffset));
            Array.Copy(bytes, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            string value = GetString(i);
            if (buffer == null)
            {
                return value.Length;
            }
            int count = (int)Math.Max(0, Math.Min(length, value.Length - fieldoffset));
            // Works like GetBytes, but on the value's string form, so a non-string value is
            // converted first.
            value.CopyTo((int)fieldoffset, buffer, bufferoffset, count);
            return count;
        }

        public IDataReader GetData(int i)
        {
            // Nested readers cannot be built from the in-memory rows.
            throw new NotSupportedException();
        }
    }
}
