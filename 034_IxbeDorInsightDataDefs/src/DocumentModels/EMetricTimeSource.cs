/*
 * Sets where a metric's time comes from: a record field, the time of data load, or a fixed value.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public enum EMetricTimeSource
    {
        RecordField,
        TimeOfDataLoad,
        FixedValue
    }
}
