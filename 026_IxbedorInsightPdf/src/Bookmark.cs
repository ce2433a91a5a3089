/*
 * Pairs a bookmark title with the page that Document turns into a GoTo outline entry.
 */
namespace Ixbedor.Insight.Pdf
{
    public class Bookmark
    {
        public string Name { get; }

        public Page Page { get; }

        public Bookmark(string name, Page page)
        {
            Name = name;
            Page = page;
        }
    }
}
