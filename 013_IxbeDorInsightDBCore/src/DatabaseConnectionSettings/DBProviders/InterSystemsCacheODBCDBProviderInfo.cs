/*
 * Builds the ODBC connection string for the driver named in its template, filling host, database,
 * user and password, then the driver name. It does not override the editor control.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class InterSystemsCacheODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={InterSystems ODBC35};Server=;Database=; User=;Password=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // The driver name is appended last, so it is {4} even though Driver= opens the text.
            arguments.Add("{InterSystems ODBC35}");
            return "Driver={4};Server={0};Database={1}; User={2};Password={3};";
        }
    }
}
