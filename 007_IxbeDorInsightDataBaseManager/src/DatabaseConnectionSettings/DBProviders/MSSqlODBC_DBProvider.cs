/*
 * Sets up an ODBC connection through the driver named SQL Server, filling Server, Database, Uid
 * and Pwd from the connection parameters.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class MSSqlODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={SQL Server};Server=; Database=;Uid=;Pwd=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The driver goes last as {4}. Host becomes Server, and the password comes from
            // GetPasswordString with hidePassword passed through.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add("{SQL Server}");
            return @"Driver={4};Server={0};Database={1}; Uid={2};Pwd={3};";
        }
        
    }
}
