/*
 * Supplies the ODBC connection template, string builder and editor control for the driver named in
 * its template. The builder fills five slots in order: driver, host, database, user and password.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class DB2ODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={IBM DB2 ODBC DRIVER};Hostname=;Database=;Uid=;Pwd=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // Order matters here: the five appends map to {0} through {4}. The driver must stay
            // first and the password last, or values land in the wrong keys.
            arguments.Add("{IBM DB2 ODBC DRIVER}");
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Driver={0};Hostname = {1};Database={2};Uid={3};Pwd={4};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new DB2ConnectionControl();
        }
    }
}
