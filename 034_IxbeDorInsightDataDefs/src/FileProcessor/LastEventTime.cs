/*
 * Chooses which time counts as the last event time: the last record's time or the previous batch's
 * finish time.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum LastEventTime
    {
        [Description("The last record time")]
        LastRecordTime,
        [Description("The previous batch finish time")]
        PreviousBatchTime
    }
}
