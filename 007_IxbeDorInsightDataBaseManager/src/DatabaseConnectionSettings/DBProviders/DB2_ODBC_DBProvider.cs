/*
 * Sets up an ODBC connection to DB2 through the IBM driver, with a template, a DB2 editor control
 * and a builder for Hostname, Database, Uid and Pwd.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class DB2_ODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Driver={IBM DB2 ODBC DRIVER};Hostname=;Database=;Uid=;Pwd=;";
            }
        }


        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Five values are appended, so {0} is the driver, {1} Host, {2} Database, {3} User and
            // {4} the password text from GetPasswordString.
            arguments.Add("{IBM DB2 ODBC DRIVER}");
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return @"Driver={0};Hostname = {1};Database={2};Uid={3};Pwd={4};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new DB2ConnectionControl();
        }
        
    }
}
