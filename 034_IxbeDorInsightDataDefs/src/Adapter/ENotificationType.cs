namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Type of data load notification
    /// </summary>
    public enum ENotificationType
    {
        /// <summary>
        /// No notification
        /// </summary>
        None,
        
        /// <summary>
        /// Success notification
        /// </summary>
        Success,

        /// <summary>
        /// Failure notification
        /// </summary>
        Failure,
    }
}
