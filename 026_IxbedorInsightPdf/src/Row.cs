/*
 * Models table rows. RowCollection appends rows with consecutive indexes and gives each one the
 * owning table plus a style, falling back to the table's own style.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Pdf
{
    public class Row
    {
        internal Row(Table table, bool header, TableStyle rowStyle, int index)
        {
            Table = table;
            Header = header;
            RowStyle = rowStyle;
            Index = index;
            Cells = new CellsCollection(this);
        }

        public Table Table { get; set; }

        public bool Header { get; set; }

        /// <summary>
        /// null - defaults table style
        /// </summary>
        public TableStyle RowStyle { get; set; }

        public int Index { get; set; }
        public CellsCollection Cells { get; set; }
        public Row PreviewSpanedRow { get; private set; }
    }

    public class RowCollection : IEnumerable<Row>
    {
        private readonly Table _own;

        private readonly List<Row> _rows = new List<Row>();

        public RowCollection(Table own)
        {
            _own = own;
        }

        public Row this[int index] => _rows[index];

        public int Count
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// Counts only the unbroken run of header rows at the start; rows header, header, body,
        /// header give 2.
        /// </summary>
        internal int HeaderCount => _rows.TakeWhile(r => r.Header).Count();


        public IEnumerator<Row> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The new row's index equals the count before adding, so indexes run 0, 1, 2 in creation
        /// order. A null style is replaced with the table's TableStyle.
        /// </summary>
        public Row NewRow(TableStyle style = null, bool header = false)
        {
            int index = _rows.Count;
            var row = new Row(_own, header, style ?? _own.TableStyle, index);
            _rows.Add(row);
            return row;
        }
    }
}
