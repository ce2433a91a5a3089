/*
 * A horizontal side, left or right, with Left as the 0 default.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum HorizontalPosition
    {
        Left,
        Right
    }
}
