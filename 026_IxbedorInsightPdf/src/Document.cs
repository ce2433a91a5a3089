/*
 * Wraps one in-memory PDFlib document. The constructor opens it, sets top-down coordinates and
 * font handling, and hands a shared page list to PageCollecion. Pages are added and drawn through
 * Pages. Generate then closes every page, writes bookmarks and returns the finished bytes, and
 * Dispose releases the PDFlib object.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.Pdf.Fonts;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf
{
    public class DocumentOptions
    {
        public FontFamily[] CustomFonts { get; set; }

        public Fonts.FontDescription[] InsightFonts { get; set; }
    }

    public class Document : IDisposable
    {
        private string _logFile;
        private PDFlib _pdfLib;

        private const string LicenseKey = "YOUR-PDFLIB-LICENSE-KEY";

        public List<Bookmark> Bookmarks { get; private set; } = new List<Bookmark>();

        public Document(DocumentOptions options)
        {
            _pdfLib = new PDFlib();
            _pdfLib.option = "license="+LicenseKey;
            // An empty file name makes PDFlib build the document in memory, read back through
            // buffer in Generate.
            _pdfLib.begin_document("", "");
            // Set after begin_document, so pages get a top-left origin with y growing downward.
            _pdfLib.option = "topdown=true";

            var m = new FontManager(_pdfLib, options.CustomFonts, options.InsightFonts);
            // _pages is already set by its field initializer, and the same list is shared with
            // PageCollecion, so the pages it adds are the ones Generate closes.
            Pages = new PageCollecion(new PdfGraphics(_pdfLib, m), _pages);
        }

        public string Producer { get; set; }

        public string Creator { get; set; }

        public string Author { get; set; }

        public PageCollecion Pages { get; }

        public Page CurrentPage => Pages.CurrentPage;

        public string LogFile
        {
            get => _logFile;
            set
            {
                _logFile = value;
                _pdfLib.option = "logging={filename=" + value + " remove}";
            }
        }

        private readonly List<Page> _pages = new List<Page>();

        /// <summary>
        /// Needs at least one page, since CurrentPage is dereferenced. Suspended pages are resumed
        /// before being ended, and Page.Finish skips pages already ended.
        /// </summary>
        public byte[] Generate()
        {
            CurrentPage.Finish();
            foreach (Page page in _pages)
            {
                page.Resume();
                page.Finish();
            }

            CreateBookmarks();

            _pdfLib.end_document("");

            return _pdfLib.buffer;
        }

        private void CreateBookmarks()
        {
            foreach (var bookmark in Bookmarks)
            {
                // Page.Index is zero-based while PDFlib page numbers start at 1.
                int pageNumber = bookmark.Page.Index + 1;
                int actionHandle = _pdfLib.create_action("GoTo", $"destination={{page={pageNumber}}} ");
                _pdfLib.create_bookmark(bookmark.Name, $"action={{activate={{{actionHandle}}}}}");
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_pdfLib != null)
                {
                    _pdfLib.Dispose();
                    _pdfLib = null;
                }
            }
        }

        ~Document()
        {
            Dispose(false);
        }
    }
}
