/*
 * Element state: actual, added, changed or deleted, with Actual as 0.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum ElementState
    {
        Actual,
        Added,
        Changed,
        Deleted
    }
}
