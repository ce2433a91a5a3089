// Stand-in for dbAutoTrack.PDFWriter.Document (the paid dbAutoTrack PDFWriter document): pages and
// bookmarks, written as PDF by PDFsharp in Generate. LicenseKey/LicenseHash are kept but not
// checked: this stand-in is no dbAutoTrack library and knows no keys.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace dbAutoTrack.PDFWriter
{
    public class Document
    {
        public string Producer { get; set; }
        public string Creator { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseHash { get; set; }
        public List<Page> Pages { get; } = new List<Page>();
        public List<Bookmark> Bookmarks { get; } = new List<Bookmark>();

        public byte[] Generate()
        {
            var document = new PdfDocument();
            // Producer is never read here, so a value set on it does not reach the PDF's info.
            if (Author != null) document.Info.Author = Author;
            if (Creator != null) document.Info.Creator = Creator;
            if (Title != null) document.Info.Title = Title;
            var pdfPages = new Dictionary<Page, PdfPage>();
            foreach (var page in Pages)
            {
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Width);
                pdfPage.Height = XUnit.FromPoint(page.Height);
                using (var g = XGraphics.FromPdfPage(pdfPage))
                {
                    foreach (var command in page.Commands)
                        command(g, pdfPage);
                }
                pdfPages[page] = pdfPage;
            }
            foreach (var bookmark in Bookmarks)
            {
                if (bookmark.Page != null && pdfPages.TryGetValue(bookmark.Page, out var target))
                    document.Outlines.Add(bookmark.Title, target);
            }
            using (var ms = new MemoryStream())
            {
                document.Save(ms, false);
                return ms.ToArray();
            }
        }
    }
}
