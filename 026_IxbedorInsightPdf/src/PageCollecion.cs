/*
 * Keeps track of which page is active, so only one PDFlib page is open at a time: adding or
 * switching pages suspends the current one first. The page list is shared with Document, which
 * closes all pages at the end.
 */
using System.Collections.Generic;

namespace Ixbedor.Insight.Pdf
{
    public class PageCollecion
    {
        private readonly PdfGraphics _graphics;
        private readonly List<Page> _pages;

        public PageCollecion(PdfGraphics graphics, List<Page> pages)
        {
            _graphics = graphics;
            _pages = pages;
        }

        public Page CurrentPage { get; private set; }

        public int Count => _pages.Count;

        public Page AddPage(double f, double h)
        {
            CurrentPage?.Suspend();

            var p = new Page(f, h, _pages.Count, _graphics);
            _pages.Add(p);
            return CurrentPage = p;
        }

        public Page SetCurrent(int index)
        {
            CurrentPage?.Suspend();
            CurrentPage = _pages[index];
            CurrentPage.Resume();
            return CurrentPage;
        }

        public Page GetNextPage()
        {
            int nextIndex = CurrentPage.Index + 1;
            if (_pages.Count > nextIndex)
            {
                SetCurrent(nextIndex);
                return CurrentPage;
            }
            // Returns null on the last page rather than adding one; CurrentPage must already
            // exist.
            return null;
        }
    }
}
