/*
 * Sets up an ODBC connection to Oracle through the Microsoft ODBC for Oracle driver. The server is
 * addressed by a TNS name, and the string has no database entry. Switching databases therefore
 * rewrites the User entry instead of Database. This provider also reports that type changes are
 * needed when inserting null values.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class OracleODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={Microsoft ODBC for Oracle};Server=; Uid=;Pwd=;";
            }
        }
        protected override bool IsTypeChangingNeededForInsertingNullValues
        {
            get
            {
                return true;
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host fills Server as {0}, User is {1}, the password is {2}, and the driver, appended
            // last, is {3}.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add("{Microsoft ODBC for Oracle}");
            return @"Driver={3};Server={0}; Uid={1};Pwd={2};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            var editor = new BaseConnectionControl();
            editor.SetHostLabel("TNS Name");
            editor.SetDatabaseNameVisible(false);
            return editor;
        }

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // Works on a clone, and a null or empty newDbName returns the original string
            // unchanged. Otherwise the string is parsed into parameters, User is set to newDbName,
            // and the string is rebuilt and assigned to the clone rather than to information.
            var info = information.Clone();
            if (!string.IsNullOrEmpty(newDbName))
            {
                var parsedConnection = ConnectionManager.ParseConnectionString(information);
                parsedConnection["User"] = newDbName;
                info.ConnectionString = DBManager.ConstructConnectionString(info, parsedConnection);
                return info.ConnectionString;
            }
            return information.ConnectionString;
        }
        
    }
}
