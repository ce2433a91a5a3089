namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Kind of account (InsightUser.UserType, INSIGHTUSERS.USERTYPE)
    /// </summary>
    public enum EUserType
    {
        /// <summary>
        /// Standard user
        /// </summary>
        Standard,

        /// <summary>
        /// Internal user
        /// </summary>
        Internal,

        /// <summary>
        /// Administrator
        /// </summary>
        Admin
    }
}
