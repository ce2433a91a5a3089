/*
 * Record field layout: delimited, fixed-length, or fields marked by prefixes.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum RecordStructure
    {
        DelimitedFields,
        FixedLengthsFields,
        FieldsWithPrefixes
    }
}
