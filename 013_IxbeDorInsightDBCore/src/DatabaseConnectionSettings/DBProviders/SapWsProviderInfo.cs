/*
 * Builds msolap connection strings for SAP BW reached over a web service. Host and catalog are
 * always included, and credentials are included only when a user name is given.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// SAP BW reached through its XMLA web service; credentials may also come from the
    /// connection's AutorizationAdditionObject.
    /// </summary>
    public class SapWsProviderInfo : DBProviderInfo
    {
        public override string ShortName => "Ws for OLAP";

        public override string VisualRepresentation => "Web Service";

        public override string ConnectionStringTemplate
        {
            // Shows only the keys that are always present; the credential keys appear only in the
            // built string.
            get { return "provider=msolap;Data Source=;initial catalog=;"; }
        }

        /// <summary>
        /// Every column is read as a string.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            return "string";
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            var userName = GetParameter(parameters, "User");
            // With no user name, no password is taken either. For example, Host h and Database d
            // give provider=msolap;Data Source=h;initial catalog=d;, and adding user u appends
            // User ID=u and Password.
            if (!string.IsNullOrEmpty(userName))
            {
                arguments.Add(userName);
                arguments.Add(GetPasswordString(parameters, hidePassword));
                return "provider=msolap;Data Source={0};initial catalog={1}; User ID={2}; Password={3}";
            }
            return "provider=msolap;Data Source={0};initial catalog={1};";
        }
    }
}
