namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Authentication type
    /// </summary>
    public enum EAuthenticationType
    {
        /// <summary>
        /// No authentication.
        /// </summary>
        None,

        /// <summary>
        /// Insight authentication
        /// </summary>
        Insight,

        /// <summary>
        /// Windows Authentication
        /// </summary>
        Windows,

        /// <summary>
        /// Windows Authentication with fixed user
        /// </summary>
        WindowsFixed,

        /// <summary>
        /// External Authentication
        /// </summary>
        External,

        /// <summary>
        /// External Authentication with fixed user
        /// </summary>
        ExternalFixed,

        /// <summary>
        /// Login Panel Authentication
        /// </summary>
        LoginPanel,

        /// <summary>
        /// Login Panel Authentication with fixed user
        /// </summary>
        LoginPanelFixed,

        /// <summary>
        /// Service key authentication
        /// </summary>
        ServiceKey = 100,

        /// <summary>
        /// Nobody may open the object (a new view, until the administrator chooses how users
        /// authenticate for it).
        /// </summary>
        Deny,

        /// <summary>
        /// The login parameters the calling project passes decide the user and roles.
        /// </summary>
        ProjectParameters,

        /// <summary>
        /// Single sign-on.
        /// </summary>
        SingleSignOn,

        /// <summary>
        /// Single sign-on together with the project's login parameters.
        /// </summary>
        SSOwithProjectParameters,

        // Names the service (012/035) reads
        AD,
        All,
        InsightUsers,
        LDAP,
        Single
    }
}
