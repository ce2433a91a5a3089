/*
 * Task log entry kinds: severity levels, plus started, completed and cancelled events.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum TaskLogEventType
    {
        Unknown,
        Information,
        Warning,
        Error,
        Started,
        Completed,
        Cancelled
    }
}
