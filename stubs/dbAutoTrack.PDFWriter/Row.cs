// Stand-in for dbAutoTrack.PDFWriter.Row (a table row with its default style and cells).
using dbAutoTrack.PDFWriter.Graphics;

namespace dbAutoTrack.PDFWriter
{
    public class Row
    {
        public Row(Table table, TableStyle style)
        {
            Table = table;
            Style = style ?? table?.Style;
            Cells = new CellCollection(this);
        }

        public Table Table { get; }
        public TableStyle Style { get; set; }
        public CellCollection Cells { get; }
    }
}
