using System;
using System.Data;
using System.Globalization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// A data reader that owns what it was opened with: closing it closes the reader, disposes the
    /// command and closes the connection when it was given one to close. Besides the IDataReader
    /// members it reads a row column by column (GetNextColumnValue), from the first column after
    /// ReadAndResetColumnIndex.
    /// </summary>
    public class ReaderWrapper : IDataReader
    {
        private readonly IDbConnection _connection;
        private readonly IDbCommand _command;
        private bool _closed;
        private int _columnIndex;

        /// <param name="reader">The reader to wrap.</param>
        /// <param name="connectionToClose">Connection closed with the reader; null keeps the connection open.</param>
        /// <param name="commandToDispose">Command disposed with the reader; may be null.</param>
        public ReaderWrapper(IDataReader reader, IDbConnection connectionToClose, IDbCommand commandToDispose)
        {
            DataReader = reader ?? throw new ArgumentNullException(nameof(reader));
            _connection = connectionToClose;
            _command = commandToDispose;
        }

        /// <param name="connection">Connection the reader reads from.</param>
        /// <param name="reader">The reader to wrap.</param>
        /// <param name="closeConnection">Whether closing the reader closes the connection.</param>
        /// <param name="command">Command disposed with the reader; may be null.</param>
        public ReaderWrapper(IDbConnection connection, IDataReader reader, bool closeConnection, IDbCommand command)
            : this(reader, closeConnection ? connection : null, command)
        {
        }

        /// <summary>
        /// The wrapped reader.
        /// </summary>
        public IDataReader DataReader { get; }

        /// <summary>
        /// Moves to the next row and starts the column-by-column reading at the first column.
        /// </summary>
        public bool ReadAndResetColumnIndex()
        {
            _columnIndex = 0;
            return DataReader.Read();
        }

        /// <summary>
        /// Reads the current column into value and moves to the next column. A NULL leaves value
        /// as it was and gives false.
        /// </summary>
        public bool GetNextColumnValue<T>(ref T value)
        {
            var index = _columnIndex++;
            if (DataReader.IsDBNull(index))
            {
                return false;
            }

            value = ConvertValue<T>(DataReader.GetValue(index));
            return true;
        }

        /// <summary>
        /// Moves to the next column without reading the current one.
        /// </summary>
        public void SkipColumn()
        {
            _columnIndex++;
        }

        private static T ConvertValue<T>(object raw)
        {
            if (raw is T typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object result;
            if (target == typeof(Guid))
            {
                result = raw is byte[] bytes && bytes.Length == 16 ? new Guid(bytes) : Guid.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture));
            }
            else if (target.IsEnum)
            {
                result = raw is string enumName ? Enum.Parse(target, enumName, true) : Enum.ToObject(target, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            }
            else if (target == typeof(bool) && raw is string boolText)
            {
                result = boolText == "1" || bool.Parse(boolText);
            }
            else if (target == typeof(TimeSpan) && !(raw is TimeSpan))
            {
                result = TimeSpan.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                result = Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
            }
            return (T)result;
        }

        #region IDataReader

        public object this[int i] => DataReader[i];

        public object this[string name] => DataReader[name];

        public int Depth => DataReader.Depth;

        public bool IsClosed => _closed || DataReader.IsClosed;

        public int RecordsAffected => DataReader.RecordsAffected;

        public int FieldCount => DataReader.FieldCount;

        public void Close()
        {
            if (_closed)
            {
                return;
            }

            _closed = true;
            try
            {
                DataReader.Close();
                DataReader.Dispose();
            }
            finally
            {
                try
                {
                    _command?.Dispose();
                }
                finally
                {
                    _connection?.Close();
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        public bool GetBoolean(int i) => DataReader.GetBoolean(i);

        public byte GetByte(int i) => DataReader.GetByte(i);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => DataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);

        public char GetChar(int i) => DataReader.GetChar(i);

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => DataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);

        public IDataReader GetData(int i) => DataReader.GetData(i);

        public string GetDataTypeName(int i) => DataReader.GetDataTypeName(i);

        public DateTime GetDateTime(int i) => DataReader.GetDateTime(i);

        public decimal GetDecimal(int i) => DataReader.GetDecimal(i);

        public double GetDouble(int i) => DataReader.GetDouble(i);

        public Type GetFieldType(int i) => DataReader.GetFieldType(i);

        public float GetFloat(int i) => DataReader.GetFloat(i);

        public Guid GetGuid(int i) => DataReader.GetGuid(i);

        public short GetInt16(int i) => DataReader.GetInt16(i);

        public int GetInt32(int i) => DataReader.GetInt32(i);

        public long GetInt64(int i) => DataReader.GetInt64(i);

        public string GetName(int i) => DataReader.GetName(i);

        public int GetOrdinal(string name) => DataReader.GetOrdinal(name);

        public DataTable GetSchemaTable() => DataReader.GetSchemaTable();

        public string GetString(int i) => DataReader.GetString(i);

        /// <summary>
        /// The column's text, or defaultValue when the column is NULL.
        /// </summary>
        public string GetString(int i, string defaultValue) => DataReader.IsDBNull(i) ? defaultValue : DataReader.GetString(i);

        /// <summary>
        /// The column's value, or null when the column is NULL.
        /// </summary>
        public int? GetNullableInt32(int i) => DataReader.IsDBNull(i) ? (int?)null : Convert.ToInt32(DataReader.GetValue(i));

        public DateTime? GetNullableDateTime(int i) => DataReader.IsDBNull(i) ? (DateTime?)null : DataReader.GetDateTime(i);

        public bool? GetNullableBoolean(int i) => DataReader.IsDBNull(i) ? (bool?)null : Convert.ToBoolean(DataReader.GetValue(i));

        public object GetValue(int i) => DataReader.GetValue(i);

        public int GetValues(object[] values) => DataReader.GetValues(values);

        public bool IsDBNull(int i) => DataReader.IsDBNull(i);

        public bool NextResult() => DataReader.NextResult();

        public bool Read() => DataReader.Read();

        #endregion
    }
}
