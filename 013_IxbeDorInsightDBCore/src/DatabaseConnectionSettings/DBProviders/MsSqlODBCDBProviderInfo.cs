/*
 * Builds the ODBC connection string for the driver named in its template from host, database, user
 * and password, with the driver name appended fifth. It has no Windows authentication branch.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class MsSqlODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={SQL Server};Server=; Database=;Uid=;Pwd=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // Placed last so it fills {4}, although it is written ahead of the other slots in the
            // text.
            arguments.Add("{SQL Server}");
            return "Driver={4};Server={0};Database={1}; Uid={2};Pwd={3};";
        }
    }
}
