/*
 * Builds the ODBC connection string for the driver named in its template. It fills server,
 * database, user and password, appends the driver name last, and writes a fixed Option=3 into the
 * text.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class MySqlODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Driver={MySQL ODBC 5.1 Driver};Server=;Database=; User=;Password=;Option=3;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // Appended fifth so it is {4}, though it is the first value in the output.
            arguments.Add("{MySQL ODBC 5.1 Driver}");
            return "Driver={4};Server={0};Database={1}; User={2};Password={3};Option=3;";
        }
    }
}
