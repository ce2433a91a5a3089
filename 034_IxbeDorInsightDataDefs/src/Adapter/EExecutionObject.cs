namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Kind of object a data-load execution acts on.
    /// </summary>
    public enum EExecutionObject
    {
        /// <summary>
        /// Event
        /// </summary>
        Event,

        /// <summary>
        /// Dimension
        /// </summary>
        Dimension,

        /// <summary>
        /// ExecutionPlan
        /// </summary>
        ExecutionPlan,
    }
}
