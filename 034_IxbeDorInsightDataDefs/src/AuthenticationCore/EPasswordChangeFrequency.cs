namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Password change
    /// </summary>
    public enum EPasswordChangeFrequency
    {
        /// <summary>
        /// No restriction
        /// </summary>
        Never,

        /// <summary>
        /// Week
        /// </summary>
        Week,
        
        /// <summary>
        /// Month
        /// </summary>
        Month,
        
        /// <summary>
        /// Quater
        /// </summary>
        Quater,
        
        /// <summary>
        /// Year
        /// </summary>
        Year,

        // Names the service (012/035) reads for Never (no restriction)
        NoPolicy = Never,
        None = Never
    }
}
