// Stand-in for dbAutoTrack.PDFWriter.Bookmark (an outline entry pointing at a page).
namespace dbAutoTrack.PDFWriter
{
    public class Bookmark
    {
        public Bookmark(string title, Page page)
        {
            Title = title;
            Page = page;
        }

        public string Title { get; }
        public Page Page { get; }
    }
}
