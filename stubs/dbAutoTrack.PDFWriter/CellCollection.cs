// Stand-in for the dbAutoTrack.PDFWriter row cell collection (Row.Cells) with its Add overloads.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using dbAutoTrack.PDFWriter.Graphics;

namespace dbAutoTrack.PDFWriter
{
    public class CellCollection : IEnumerable<Cell>
    {
        private readonly List<Cell> _cells = new List<Cell>();
        private readonly Row _row;

        internal CellCollection(Row row)
        {
            _row = row;
        }

        public int Count => _cells.Count;

        public Cell this[int index] => _cells[index];

        public Cell Add(string text, int colSpan = 1, TableStyle tableStyle = null)
        {
            return Add(new Cell { Text = text, ColSpan = colSpan, Style = tableStyle ?? _row.Style });
        }

        public Cell Add(string text, string url, int colSpan = 1, TableStyle tableStyle = null)
        {
            return Add(new Cell { Text = text, Url = url, ColSpan = colSpan, Style = tableStyle ?? _row.Style });
        }

        public Cell Add(Image image, float imageHeight, PictureAlignment pictureAlignment, SizeMode sizeMode, string url, string text, bool padding, int colSpan = 1, TableStyle tableStyle = null)
        {
            return Add(new Cell
            {
                Image = image,
                ImageHeight = imageHeight,
                PictureAlignment = pictureAlignment,
                SizeMode = sizeMode,
                Url = url,
                Text = text,
                Padding = padding,
                ColSpan = colSpan,
                Style = tableStyle ?? _row.Style
            });
        }

        private Cell Add(Cell cell)
        {
            if (cell.ColSpan < 1) cell.ColSpan = 1;
            _cells.Add(cell);
            return cell;
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            return _cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
