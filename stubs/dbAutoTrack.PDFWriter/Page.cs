// Stand-in for dbAutoTrack.PDFWriter.Page (a page of a given size in points, top-left origin, with
// its drawing surface).
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace dbAutoTrack.PDFWriter
{
    public class Page
    {
        public Page(float width, float height)
        {
            Width = width;
            Height = height;
            Graphics = new PageGraphics(this);
        }

        public Page(PageSize pageSize, PageOrientation orientation)
        {
            var (w, h) = Size(pageSize);
            Width = orientation == PageOrientation.Landscape ? h : w;
            Height = orientation == PageOrientation.Landscape ? w : h;
            Graphics = new PageGraphics(this);
        }

        public float Width { get; }
        public float Height { get; }
        public PageGraphics Graphics { get; }

        internal List<System.Action<XGraphics, PdfPage>> Commands { get; } = new List<System.Action<XGraphics, PdfPage>>();

        /// <summary>
        /// Portrait sizes in points (1/72 inch).
        /// </summary>
        private static (float, float) Size(PageSize size)
        {
            switch (size)
            {
                case PageSize.A0: return (2384, 3370);
                case PageSize.A1: return (1684, 2384);
                case PageSize.A2: return (1191, 1684);
                case PageSize.A3: return (842, 1191);
                case PageSize.A5: return (420, 595);
                case PageSize.B4: return (709, 1001);
                case PageSize.B5: return (499, 709);
                case PageSize.Executive: return (522, 756);
                case PageSize.Folio: return (612, 936);
                case PageSize.Ledger: return (1224, 792);
                case PageSize.Legal: return (612, 1008);
                case PageSize.Letter: return (612, 792);
                case PageSize.Quarto: return (610, 780);
                case PageSize.Size10x14: return (720, 1008);
                case PageSize.Statement: return (396, 612);
                case PageSize.Tabloid: return (792, 1224);
                default: return (595, 842);
            }
        }
    }
}
