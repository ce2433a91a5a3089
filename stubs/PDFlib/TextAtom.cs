// Part of the PDFlib stand-in: one unit of a textflow (a word, a space, a line or paragraph
// break, an empty matchbox, or a "return" stop).
namespace PDFlib_dotnet
{
    internal enum AtomKind
    {
        Word,
        Space,
        Break,
        Box,
        Return
    }

    internal class TextAtom
    {
        public AtomKind Kind;
        public string Text;
        public TextStyle Style;
        public MatchBoxSpec MatchBox;
        public double Width;
    }
}
