using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Checks a connection through a test provider before it is used.
    /// </summary>
    public static class TestConnectionDialog
    {
        /// <summary>
        /// The provider answers with an error text, or with null or empty text on success.
        /// </summary>
        public static bool ConnectionIsValid(ConnectionInformation connectionInfo, IConnectionTestProvider provider)
        {
            return string.IsNullOrEmpty(provider.TestConnection(connectionInfo));
        }
    }
}
