/*
 * Tells how a footer is found: by the last non-empty lines or by where a string occurs.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum FooterIndication
    {
        LastNonEmptyLines,
        OccurrenceOfString
    }
}
