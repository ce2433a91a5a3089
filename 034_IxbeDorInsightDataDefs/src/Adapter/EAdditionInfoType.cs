namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Type of additional information
    /// </summary>
    public enum EAdditionInfoType
    {
        /// <summary>
        /// Task info
        /// </summary>
        TaskInfo,

        /// <summary>
        /// Task summary
        /// </summary>
        TaskSummary,

        /// <summary>
        /// End of data load
        /// </summary>
        EndDataLoad,

        /// <summary>
        /// None
        /// </summary>
        None,

        // Names the service (012/035) reads
        Progress
    }
}
