/*
 * Holds a target table, a list of typed columns and a list of value rows for a bulk insert. Rows
 * added through AddRow or SetRange are rewritten in place so that null, SQLConstant.NULL or
 * Type.Missing entries become DBNull.Value. Columns made by AddColumn are bound to the same
 * SQLTable the instance holds.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class FastInsert
    {
        private readonly SQLTable _table;

        public readonly List<SQLColumn> Columns = new List<SQLColumn>();
        public List<Object[]> Rows = new List<Object[]>();

        public FastInsert(string table, bool isLocalTemporary = false) {
            // The table gets no database name, and the local temporary flag is set from the
            // argument.
            _table = new SQLTable(table, null) {IsLocalTemporaryTable = isLocalTemporary};
        }

        public FastInsert(SQLTable table) {
            if ( table == null )
                throw new ArgumentNullException(nameof(table));
            _table = table;
        }

        public int RowsCount => Rows.Count;

        public SQLTable Table => _table;

        public SQLColumn AddColumn(string columnName, DbType type, int? length = null) {
            var newColumn = new SQLColumn(Table, columnName, type);

            if ( length.HasValue )
                newColumn.Length = length.Value;

            Columns.Add(newColumn);
            return newColumn;
        }

        public void ClearAllValues() {
            Rows.Clear();
        }

        public void AddRow(params Object[] row) {
            CheckNullValues(row);
            Rows.Add(row);
        }

        public void SetRange(List<Object[]> rows) {
            foreach ( var row in rows )
                CheckNullValues(row);
            // The caller's list itself is kept, not copied, so later changes to that list show up
            // in Rows.
            Rows = rows;
        }

        private static void CheckNullValues(System.Collections.IList arrayOfValues) {
            for ( var i = 0; i < arrayOfValues.Count; i++ ) {
                var item = arrayOfValues[i];
                // Since item is typed object, == compares references, so only the SQLConstant.NULL
                // instance itself is replaced. For example, AddRow(null, 5) changes entry 0 of the
                // caller's array to DBNull.Value.
                if ( item == null || item == SQLConstant.NULL || item == Type.Missing )
                    arrayOfValues[i] = DBNull.Value;
            }
        }
    }
}
