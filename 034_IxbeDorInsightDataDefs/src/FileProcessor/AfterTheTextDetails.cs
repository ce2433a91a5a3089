/*
 * Options for after-the-text locations: a number of characters, or before the text.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum AfterTheTextDetails
    {
        NumberOfChars,
        BeforeTheText
    }
}
