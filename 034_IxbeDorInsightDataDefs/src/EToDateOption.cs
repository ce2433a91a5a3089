namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// CurrentTime is the default value 0 when nothing is set.
    /// </summary>
    public enum EToDateOption
    {
        CurrentTime,
        CurrentTimeRounded,
        Future,

        // Names the service (012/035) reads
        RoundToDate
    }
}
