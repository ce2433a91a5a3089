/*
 * Processing status: pending, executing, parsed, parsed with errors, or skipped by condition
 * filters; every member has display text.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum ExecutionStatus
    {
        [Description("Pending")]
        Pending,
        [Description("Execution")]
        Execution,
        [Description("Parsed")]
        Parsed,
        [Description("Parsed with errors")]
        ParsedWithErrors,
        [Description("Skipped due to defined condition filters")]
        Skipped
    }
}
