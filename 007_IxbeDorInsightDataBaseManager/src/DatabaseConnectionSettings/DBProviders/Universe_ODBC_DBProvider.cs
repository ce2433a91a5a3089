/*
 * Sets up an ODBC connection to a UniVerse server, filling Server, Database, Uid and Pwd from the
 * connection parameters.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class Universe_ODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={UniVerse ODBC Driver};Server=;Database=;Uid=;Pwd=;";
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
            arguments.Add("{UniVerse ODBC Driver}");
            return @"Driver={4};Server={0};Database={1}; Uid={2};Pwd={3};";
        }
        
    }
}
