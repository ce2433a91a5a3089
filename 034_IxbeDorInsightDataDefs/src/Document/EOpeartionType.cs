/*
 * Marks an operation as a read or a write.
 */
namespace IxbeDor.Insight.DataDefs.Document
{
    public enum EOpeartionType
    {
        Read,
        Write
    }
}
