/*
 * Builds the ODBC connection string for the driver named in its template from server, database,
 * user and password. The driver name is appended fifth so it fills {4}.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class UniverseODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return @"Driver={UniVerse ODBC Driver};Server=;Database=;Uid=;Pwd=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // The order sets the indexes: Host {0}, Database {1}, User {2} and the password {3}.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add("{UniVerse ODBC Driver}");
            return "Driver={4};Server={0};Database={1}; Uid={2};Pwd={3};";
        }
    }
}
