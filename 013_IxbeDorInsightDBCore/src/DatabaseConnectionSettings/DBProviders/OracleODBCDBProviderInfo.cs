/*
 * Builds the ODBC connection string for the driver named in its template from a TNS name, user and
 * password, with the driver name last. It turns on type changing for null inserts and double
 * quotes. Its editor relabels the host as TNS Name and hides the database field.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class OracleODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={Microsoft ODBC for Oracle};Server=; Uid=;Pwd=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // Appended fourth so it is {3}. With no database slot, the indexes stop there.
            arguments.Add("{Microsoft ODBC for Oracle}");
            return "Driver={3};Server={0}; Uid={1};Pwd={2};";
        }

        protected override bool IsTypeChangingNeededForInsertingNullValues
        {
            get { return true; }
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            BaseConnectionControl ctrl = new BaseConnectionControl();
            ctrl.SetHostLabel("TNS Name");
            ctrl.SetDatabaseNameVisible(false);

            return ctrl;
        }

        protected override bool UseDoubleQuotes => true;
    }
}
