/*
 * Implicit or explicit SSL, the two FTPS connection modes.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum SslType
    {
        Implicit,
        Explicit
    }
}
