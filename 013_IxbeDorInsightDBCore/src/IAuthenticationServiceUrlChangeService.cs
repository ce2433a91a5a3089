namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Represents a service interface that allows to change Insight authentication service url
    /// </summary>
    public interface IAuthenticationServiceUrlChangeService
    {
        /// <summary>
        /// Changes the authentication service URL.
        /// </summary>
        /// <param name="nativeServerUrl">New server URL.</param>
        void ChangeUrl(string nativeServerUrl);
    }
}
