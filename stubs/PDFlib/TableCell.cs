// Part of the PDFlib stand-in: one cell added with add_table_cell.
namespace PDFlib_dotnet
{
    internal class TableCell
    {
        public int Column;
        public int Row;
        public int ColSpan = 1;
        public int RowSpan = 1;
        public double? ColWidth;
        public double RowHeight;
        public double Margin;
        public int TextFlow = -1;
        public OptList FitTextFlow;
        public int Image = -1;
        public OptList FitImage;
        public string Text;
        public OptList TextOptions;
        public MatchBoxSpec MatchBox;
    }
}
