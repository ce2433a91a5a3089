/*
 * Sets up an ODBC connection through the MySQL 5.1 ODBC driver, filling Server, Database, User and
 * Password. Option=3 is kept as written in both the template and the built string.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class MySqlODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={MySQL ODBC 5.1 Driver};Server=;Database=; User=;Password=;Option=3;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host, Database, User and the password take {0} to {3}, and the driver, appended
            // last, takes {4}.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add("{MySQL ODBC 5.1 Driver}");
            return @"Driver={4};Server={0};Database={1}; User={2};Password={3};Option=3;";
        }
        
    }
}
