/*
 * One rectangle of a named PDFlib matchbox; GetMatchBoxes fills it with a 1-based Index and a
 * Bound whose Y is y1 minus the height.
 */
using PDFlib_dotnet;
using System.Windows;

namespace Ixbedor.Insight.Pdf.Settings
{
    public class MatchBox
    {
        public int Index { get; }
        public string Name { get; }
        public Rect Bound { get; }

        public MatchBox(int index, string name, Rect bound)
        {
            Index = index;
            Name = name;
            Bound = bound;
        }
    }
}
