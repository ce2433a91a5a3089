// Stand-in for a dbAutoTrack.PDFWriter table cell: text (optionally a link) or an image with text,
// spanning columns, in a style.
using System.Drawing;
using dbAutoTrack.PDFWriter.Graphics;

namespace dbAutoTrack.PDFWriter
{
    public class Cell
    {
        public string Text { get; set; }
        public string Url { get; set; }
        public int ColSpan { get; set; } = 1;
        public TableStyle Style { get; set; }
        public Image Image { get; set; }
        public float ImageHeight { get; set; }
        public PictureAlignment PictureAlignment { get; set; }
        public SizeMode SizeMode { get; set; }
        public bool Padding { get; set; } = true;
    }
}
