/*
 * Wraps a data reader so that values of chosen columns, such as the decimal columns found by
 * WrappedOracleDbCommand, come from OracleDBProvider.GetNumberValue instead of the inner reader.
 * GetValue, both indexers, GetValues and the numeric getters take that path; all other members,
 * including GetString and IsDBNull, forward straight to the inner reader. Row position and
 * lifetime belong to the inner reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle
{
    /// <summary>
    /// Reader whose number columns (the ordinals given) are read through the Oracle provider's
    /// GetNumberValue; every other call goes to the inner reader.
    /// </summary>
    public class WrappedOracleDataReader : IDataReader
    {
        private readonly IDataReader _reader;
        private readonly OracleDBProvider _provider;
        /// <summary>
        /// Zero-based ordinals of the columns read through the provider.
        /// </summary>
        private readonly HashSet<int> _numberColumns;

        public WrappedOracleDataReader(IDataReader reader, OracleDBProvider provider, HashSet<int> numberColumns)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _provider = provider;
            // A null set is replaced by an empty one, so that every column is then read from the
            // inner reader as is.
            _numberColumns = numberColumns ?? new HashSet<int>();
        }

        public object this[int i] => GetValue(i);

        /// <summary>
        /// The name is resolved by the inner reader's GetOrdinal, so name matching follows its
        /// rules; the value then takes the same number path as a lookup by ordinal.
        /// </summary>
        public object this[string name] => GetValue(GetOrdinal(name));

        public int Depth => _reader.Depth;

        public bool IsClosed => _reader.IsClosed;

        public int RecordsAffected => _reader.RecordsAffected;

        public int FieldCount => _reader.FieldCount;

        public object GetValue(int i)
        {
            // Example: with number columns {1, 2}, GetValue(1) returns what GetNumberValue gives
            // for column 1, while GetValue(0) is the inner reader's own value.
            return _numberColumns.Contains(i) ? _provider.GetNumberValue(_reader, i) : _reader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            // Copies only as many values as the shorter of the array and the column count, so a
            // short array gets a prefix and a long one keeps its extra slots.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public decimal GetDecimal(int i)
        {
            // The numeric getters convert GetValue's result with the current culture, so a number
            // column gets the provider's value converted; a DBNull there makes Convert throw
            // InvalidCastException.
            return Convert.ToDecimal(GetValue(i));
        }

        public double GetDouble(int i)
        {
            return Convert.ToDouble(GetValue(i));
        }

        public float GetFloat(int i)
        {
            return Convert.ToSingle(GetValue(i));
        }

        public short GetInt16(int i)
        {
            return Convert.ToInt16(GetValue(i));
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(GetValue(i));
        }

        public long GetInt64(int i)
        {
            return Convert.ToInt64(GetValue(i));
        }

        /// <summary>
        /// From here on each getter goes straight to the inner reader, so a number column read this
        /// way skips the provider.
        /// </summary>
        public bool GetBoolean(int i) => _reader.GetBoolean(i);

        public byte GetByte(int i) => _reader.GetByte(i);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);

        public char GetChar(int i) => _reader.GetChar(i);

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);

        public IDataReader GetData(int i) => _reader.GetData(i);

        public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);

        public DateTime GetDateTime(int i) => _reader.GetDateTime(i);

        public Type GetFieldType(int i) => _reader.GetFieldType(i);

        public Guid GetGuid(int i) => _reader.GetGuid(i);

        public string GetName(int i) => _reader.GetName(i);

        public int GetOrdinal(string name) => _reader.GetOrdinal(name);

        public string GetString(int i) => _reader.GetString(i);

        public bool IsDBNull(int i) => _reader.IsDBNull(i);

        public DataTable GetSchemaTable() => _reader.GetSchemaTable();

        public bool NextResult() => _reader.NextResult();

        public bool Read() => _reader.Read();

        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }
}
