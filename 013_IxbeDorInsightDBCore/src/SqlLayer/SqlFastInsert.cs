/*
 * Holds a target table, a column list and rows of raw values for a bulk insert; it builds no SQL
 * itself. A column added here must have no table, in which case it is bound to this one, or
 * already point to this exact SqlTable instance. Every row is normalized as it enters, so null,
 * SqlConstant.Null and Type.Missing become DBNull.Value in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public sealed class SqlFastInsert
    {
        /// <summary>
        /// Wraps the name in a new SqlTable with its temporary flag set. It then chains to the
        /// column constructor with an empty params array, so no columns are added.
        /// </summary>
        public SqlFastInsert(string table, bool isLocalTemporary = false)
            : this(new SqlTable(table) { IsLocalTemporaryTable = isLocalTemporary })
        {
        }

        /// <summary>
        /// The ?. turns a null params array into null, and the main constructor then skips adding
        /// columns.
        /// </summary>
        public SqlFastInsert(SqlTable table, params SqlColumn[] columns)
            : this(table, columns?.AsEnumerable()) { }

        /// <summary>
        /// Columns is a read-only view over this same list, so columns added or removed later show
        /// through Columns.
        /// </summary>
        private List<SqlColumn> ColumnsList { get; } = new List<SqlColumn>();

        /// <summary>
        /// The private setter lets SetRange put the caller's own list here without copying it.
        /// Later changes the caller makes to that list appear in Rows.
        /// </summary>
        public List<object[]> Rows { get; private set; } = new List<object[]>();

        public SqlFastInsert(SqlTable table, IEnumerable<SqlColumn> columns)
        {
            Table = table ?? throw new ArgumentNullException(nameof(table));
            Columns = ColumnsList.AsReadOnly();

            if (columns != null)
            {
                AddColumns(columns);
            }
        }

        public SqlTable Table { get; }

        public IReadOnlyList<SqlColumn> Columns { get; }

        public int RowsCount => Rows.Count;

        /// <summary>
        /// Builds a nullable column bound to this table. Length is set only when a length is
        /// passed, so a null length keeps the column's default.
        /// </summary>
        public SqlColumn AddColumn(string columnName, DbType type, int? length = null)
        {
            var column = new SqlColumn(Table, columnName, type, true);
            if (length.HasValue)
            {
                column.Length = length.Value;
            }

            ColumnsList.Add(column);

            return column;
        }

        /// <summary>
        /// Ownership is tested by reference, so a different SqlTable instance with the same name is
        /// rejected. Adding the same column twice lists it twice.
        /// </summary>
        public void AddColumn(SqlColumn column)
        {
            if (column.Table == null)
            {
                column.Table = Table;
            }
            else if (!ReferenceEquals(column.Table, Table))
            {
                throw new ArgumentException("The column belongs to another table", nameof(column));
            }

            ColumnsList.Add(column);
        }

        /// <summary>
        /// Columns are added one at a time. If one fails, the columns before it stay added.
        /// </summary>
        public void AddColumns(IEnumerable<SqlColumn> columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            foreach (var column in columns)
            {
                AddColumn(column);
            }
        }

        public void ClearAllValues()
        {
            Rows.Clear();
        }

        /// <summary>
        /// The caller's array itself is rewritten by the normalization. AddRow(null) passes a null
        /// array and throws ArgumentNullException.
        /// </summary>
        public void AddRow(params object[] row)
        {
            CheckNullValues(row);
            Rows.Add(row);
        }

        /// <summary>
        /// All rows are checked before Rows is replaced, so a null row throws and leaves Rows as it
        /// was. The rows before it have already been normalized in place.
        /// </summary>
        public void SetRange(List<object[]> rows)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            foreach (object[] arrayOfValues in rows)
            {
                CheckNullValues(arrayOfValues);
            }
            Rows = rows;
        }

        public void RemoveColumnAt(int index)
        {
            ColumnsList.RemoveAt(index);
        }

        /// <summary>
        /// Takes IList so that writes go back into the object[] through the indexer. For example,
        /// {1, null, Type.Missing} becomes {1, DBNull.Value, DBNull.Value}. The == on object
        /// compares references, so SqlConstant.Null matches only that exact instance.
        /// </summary>
        private static void CheckNullValues(System.Collections.IList arrayOfValues)
        {
            if (arrayOfValues == null)
            {
                throw new ArgumentNullException(nameof(arrayOfValues));
            }

            for (int i = 0; i < arrayOfValues.Count; i++)
            {
                object value = arrayOfValues[i];

                if (value == null
                    || value == SqlConstant.Null
                    || value == Type.Missing)
                {
                    arrayOfValues[i] = DBNull.Value;
                }
            }
        }
    }
}
