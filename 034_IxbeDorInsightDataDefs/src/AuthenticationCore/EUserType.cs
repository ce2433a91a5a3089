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
        /// Administrator: hashed as Internal (CryptoManager.GetHash type 1; the updater stores it beside a type-1 hash)
        /// </summary>
        Admin = 1
    }
}
