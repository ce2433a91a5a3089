/*
 * Builds connection strings for the provider named in its template and parses them back. It
 * derives a UseWindowsAuthentification flag from integrated security only. Building then picks an
 * SSPI form with two arguments or a user-and-password form with four. The editor is the same
 * control used by the native SQL provider.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class MsSqlOleDBDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=SQLOLEDB;Data Source=; Initial Catalog=;User ID=;PWD=;"; }
        }

        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            var res= base.ParseConnectionstring(parameters);
            // The integrated security value decides whether Windows authentication is used.
            string value;
            // TryGetValue leaves value null when the key is missing, and the null check turns that
            // into empty text, giving False. A trusted_connection key is not consulted here.
            parameters.TryGetValue("integrated security", out value);
            value = (value ?? string.Empty).Trim().ToLowerInvariant();
            res.Add("UseWindowsAuthentification", (value == "true" || value == "yes" || value == "sspi").ToString());

            return res;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            // The flag must hold text that bool.Parse accepts. A flag produced by parsing always
            // stores True or False.
            if (parameters.ContainsKey("UseWindowsAuthentification") &&
                bool.Parse(GetParameter(parameters, "UseWindowsAuthentification")))
            {
                return "Provider=SQLOLEDB;Data Source={0}; Initial Catalog={1};Integrated Security=SSPI";
            }
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=SQLOLEDB;Data Source={0}; Initial Catalog={1};User ID={2};PWD={3};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new SQLConnectionControl();
        }

	}
}
