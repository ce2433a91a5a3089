/*
 * Builds connection strings for the IBM.UniOLEDB provider. It maps Host to Data Source and
 * Database to Location, followed by the user and the password string.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class Universe_OLEDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Provider=IBM.UniOLEDB;DATA SOURCE=;LOCATION=;" +
                "USER ID=;PASSWORD=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // Arguments map by append order: {0} Host, {1} Database as Location, {2} User, and {3}
            // the password string.
            return "Provider=IBM.UniOLEDB;Data Source={0}; Location={1};User Id={2};Password={3}";
        }
    }
}
