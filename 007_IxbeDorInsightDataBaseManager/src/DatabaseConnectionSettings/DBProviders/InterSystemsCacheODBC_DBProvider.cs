/*
 * Sets up an ODBC connection to an InterSystems server, building Server, Database, User and
 * Password entries. It does not override the editor control.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class InterSystemsCacheODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={InterSystems ODBC35};Server=;Database=; User=;Password=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host, Database, User and the password take {0} to {3}. The driver name is appended
            // last, so it is {4}.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add("{InterSystems ODBC35}");
            return @"Driver={4};Server={0};Database={1}; User={2};Password={3};";
        }

    }
}
