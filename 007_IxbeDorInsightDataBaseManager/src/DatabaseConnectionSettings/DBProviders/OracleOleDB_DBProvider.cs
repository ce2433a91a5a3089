/*
 * Describes Oracle connections made through the OraOLEDB.Oracle provider. The Host value is
 * treated as a TNS name, and the user and password complete the string. Because no database
 * placeholder exists, the editor control hides the database field, and switching to another
 * database is done by replacing the User entry.
 */
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    internal class OracleOleDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Provider=OraOLEDB.Oracle;Data Source=; User Id=;" +
                "Password=";
            }
        }

        protected override bool IsTypeChangingNeededForInsertingNullValues
        {
            get
            {
                // Sets the base class flag to true for this provider.
                return true;
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The three arguments fill {0} Data Source, {1} User Id and {2} Password, in the order
            // they are appended.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=OraOLEDB.Oracle;Data Source={0}; User Id={1};Password={2}";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            BaseConnectionControl databaseConnectionControl = new BaseConnectionControl();
            // The host field is relabelled to match its use as the Data Source.
            databaseConnectionControl.SetHostLabel("TNS Name");
            databaseConnectionControl.SetDatabaseNameVisible(false);
            return databaseConnectionControl;
        }

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            ConnectionInformation newInformation = information.Clone();
            if (!String.IsNullOrEmpty(newDbName))
            {
                Dictionary<string, string> parameters = ConnectionManager.ParseConnectionString(information);
                // The new name replaces the User entry before the string is rebuilt on the clone.
                // For example, "HR" produces a string with User Id=HR. A null or empty name
                // returns the original string.
                parameters["User"] = newDbName;
                newInformation.ConnectionString = DBManager.ConstructConnectionString(newInformation, parameters);
                return newInformation.ConnectionString;
            }
            return information.ConnectionString;
        }
    }
}
