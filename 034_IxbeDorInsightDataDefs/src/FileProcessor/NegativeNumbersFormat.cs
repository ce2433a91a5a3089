/*
 * Ways a negative number is written: leading minus, trailing minus, or brackets.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum NegativeNumbersFormat
    {
        LeadingMinus,
        TrailingMinus,
        Brackets
    }
}
