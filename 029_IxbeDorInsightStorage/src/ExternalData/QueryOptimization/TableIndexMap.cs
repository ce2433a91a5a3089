/*
 * Records, by index, which columns of a source row form the key and which form the returned
 * values. RowKey takes its key columns from this map, and CachedRowReader takes its value columns
 * from it.
 */
using System;

namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    internal class TableIndexMap
    {
        private readonly int[] _keysIndexes;
        private readonly int[] _valuesIndexes;

        public TableIndexMap(int[] keysIndexes, int[] valuesIndexes)
        {
            _valuesIndexes = valuesIndexes;
            _keysIndexes = keysIndexes;
        }

        private static Object[] TransformRow(int[] indexes, Object[] dataRow)
        {
            // A negative index yields DBNull.Value instead of reading the source row: for indexes
            // {2, -1, 0} over row {a, b, c}, the result is {c, DBNull.Value, a}.
            var transformedRow = new Object[indexes.Length];
            for (int c = 0; c < indexes.Length; c++)
            {
                if (indexes[c] >= 0)
                {
                    transformedRow[c] = dataRow[indexes[c]];
                }
                else
                {
                    transformedRow[c] = DBNull.Value;
                }
            }
            return transformedRow;
        }

        private static int FillRow(int[] indexes, Object[] srcRow, Object[] destRow)
        {
            int c = 0;
            // Stops at whichever is shorter, the index list or the destination, and returns how
            // many slots were written: with three indexes and a two-slot destination it writes two
            // and returns 2.
            for (; c < indexes.Length && c < destRow.Length; c++)
            {
                if (indexes[c] >= 0)
                {
                    destRow[c] = srcRow[indexes[c]];
                }
                else
                {
                    destRow[c] = DBNull.Value;
                }
            }
            return c;
        }

        public int FieldsCount
        {
            get
            {
                // Counts value columns only; key columns are not included.
                return _valuesIndexes.Length;
            }
        }

        public Object GetValue(int idx, Object[] srcRow)
        {
            if (_valuesIndexes[idx] >= 0)
            {
                return srcRow[_valuesIndexes[idx]];
            }
            return DBNull.Value;
        }

        internal Object[] CreateValues(Object[] dataRow)
        {
            return TransformRow(_valuesIndexes, dataRow);
        }

        internal int FillValues(Object[] srcRow, Object[] destRow)
        {
            return FillRow(_valuesIndexes, srcRow, destRow);
        }

        internal Object[] CreateKeys(Object[] dataRow)
        {
            return TransformRow(_keysIndexes, dataRow);
        }
    }
}
