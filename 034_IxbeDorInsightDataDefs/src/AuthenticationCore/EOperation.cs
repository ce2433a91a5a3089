namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Operation type.
    /// </summary>
    public enum EOperation
    {
        /// <summary>
        /// Operation Equal.
        /// </summary>
        Equal,

        /// <summary>
        /// Operation Not Equal
        /// </summary>
        NotEqual,

        /// <summary>
        /// Operation In
        /// </summary>
        In,

        /// <summary>
        /// Operation Include
        /// </summary>
        Include,
    }
}
