// Part of the PDFlib stand-in: one PDF page, drawn on directly through PDFsharp.
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PDFlib_dotnet
{
    internal class PageCanvas : Canvas
    {
        public PageCanvas(PdfPage page) : base(page.Width.Point, page.Height.Point)
        {
            Page = page;
            Graphics = XGraphics.FromPdfPage(page);
        }

        public PdfPage Page { get; }

        public XGraphics Graphics { get; private set; }

        public bool Ended { get; set; }

        public override void Draw(Action<XGraphics> draw)
        {
            draw(Graphics);
        }

        public void Close()
        {
            Graphics?.Dispose();
            Graphics = null;
        }
    }
}
