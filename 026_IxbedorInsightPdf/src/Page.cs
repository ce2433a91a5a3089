/*
 * Tracks one PDFlib page and its state. The constructor begins the page at once, so any other open
 * page must already have been suspended or ended. Resume, Suspend and Finish map to PDFlib page
 * calls, and flags keep Resume and Finish from acting twice.
 */
namespace Ixbedor.Insight.Pdf
{
    public class Page
    {
        private bool isFinished;
        private bool isSuspended;

        public Page(double width, double height, int index, PdfGraphics graphics)
        {
            Width = width;
            Height = height;
            Index = index;

            Graphics = graphics;

            graphics.PdfLib.begin_page_ext(width, height, "");
        }

        public double Width { get; private set; }

        public double Height { get; set; }

        public int Index { get; }

        public PdfGraphics Graphics { get; }

        public void Resume()
        {
            if (isSuspended)
            {
                // PDFlib page numbers are one-based.
                Graphics.PdfLib.resume_page("pagenumber=" + (Index + 1));
                isSuspended = false;
            }
        }

        public void Suspend()
        {
            Graphics.PdfLib.suspend_page("");
            isSuspended = true;
        }

        public void Finish()
        {
            if (!isFinished)
            {
                Graphics.PdfLib.end_page_ext("");
                isFinished = true;
            }
        }
    }
}
