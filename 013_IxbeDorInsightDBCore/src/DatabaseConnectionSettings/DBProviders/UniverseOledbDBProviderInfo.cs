/*
 * Builds connection strings for the provider named in its template from four settings, and does
 * not override the editor control.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class UniverseOledbDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return @"Provider=IBM.UniOLEDB;DATA SOURCE=;LOCATION=;USER ID=;PASSWORD=;"; }
        }
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            // Database fills Location at {1}, while Host is the data source at {0}. User and the
            // password follow at {2} and {3}.
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=IBM.UniOLEDB;Data Source={0}; Location={1};User Id={2};Password={3}";
        }
    }
}
