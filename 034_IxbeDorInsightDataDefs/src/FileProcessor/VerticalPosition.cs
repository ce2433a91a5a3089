/*
 * A vertical side, top or bottom, with Top as the default 0.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum VerticalPosition
    {
        Top,
        Bottom
    }
}
