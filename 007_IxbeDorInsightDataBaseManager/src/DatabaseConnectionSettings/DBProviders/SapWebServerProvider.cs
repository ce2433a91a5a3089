/*
 * Connects to OLAP data through a web service using an msolap-style connection string.
 * GetConnection passes the string and the authorization object from ConnectionInformation into
 * SapBwConnectionWrapper. ConstructConnectionString adds credentials only when a user name is
 * present.
 */
using System.Collections.Generic;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager.Adomd;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class SapWebServerProvider : DBProvider
    {
        public override string ShortName
        {
            get
            {
                return "Ws for OLAP";
            }
        }

        public override string VisualRepresentation
        {
            get
            {
                return "Web Service";
            }
        }

        public override string ConnectionStringTemplate
        {
            get
            {
                return "provider=msolap;" +
                "Data Source=;" +
                "initial catalog=;";
            }
        }

        public override System.Data.IDbConnection GetConnection(ConnectionInformation info)
        {
            // The wrapper receives the raw connection string together with the extra authorization
            // object.
            return new SapBwConnectionWrapper(info.ConnectionString, info.AutorizationAdditionObject); 
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // The type index is ignored, so every column is reported as "string".
            return "string";
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            string username = GetParameter(parameters, "User");
            // IsNullOrEmpty covers both a missing and a blank User. In either case no credentials
            // are appended.
            if (!string.IsNullOrEmpty(username))
            {
                arguments.Add(username);
                // With a user, the four arguments fill {0} to {3}. Without one, only Host and
                // Database fill {0} and {1}.
                arguments.Add(GetPasswordString(parameters, hidePassword));
                return "provider=msolap;" +
                "Data Source={0};" +
                "initial catalog={1}; User ID={2}; Password={3}";
            }
            return "provider=msolap;" +
                "Data Source={0};" +
                "initial catalog={1};";
        }
    }
}
