/*
 * The five ways a record is recognized among the lines of a file.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum RecordIdentifierBy
    {
        AnyNonEmptyLine,
        BlockOfLines,
        LineLengthBetween,
        LineHasOccurrencesOfString,
        RecordStartingFrom
    }
}
