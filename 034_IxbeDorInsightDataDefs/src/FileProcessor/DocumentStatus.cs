/*
 * Says whether a document is under development or ready; only the first has display text.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum DocumentStatus
    {
        [Description("Under development")]
        UnderDevelopment,
        Ready
    }
}
