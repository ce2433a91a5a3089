/*
 * Builds connection strings for the provider named in its template from a TNS name, user and
 * password. It turns on type changing for null inserts and double quotes. Its editor relabels the
 * host as TNS Name and has no database field.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class OracleOleDBDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=OraOLEDB.Oracle;Data Source=; User Id=;Password="; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host, User and the password fill {0} to {2}. Database is never read, which matches
            // the hidden field.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=OraOLEDB.Oracle;Data Source={0}; User Id={1};Password={2}";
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
