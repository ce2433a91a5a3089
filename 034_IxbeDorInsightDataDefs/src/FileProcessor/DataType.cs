/*
 * Field value kinds for file processing: number, date or string.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum DataType
    {
        Number,
        Date,
        String
    }
}
