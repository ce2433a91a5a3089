/*
 * Describes SQL Server connections made through the SQLOLEDB provider. ParseConnectionstring turns
 * an Integrated Security entry into a UseWindowsAuthentification flag, and
 * ConstructConnectionString reads that flag back to choose between an SSPI string and a
 * user-and-password string.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    internal class MSSqlOleDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Provider=SQLOLEDB;Data Source=; Initial Catalog=;" +
                "User ID=;PWD=;";
            }
        }

        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            Dictionary<string, string> info = base.ParseConnectionstring(parameters);
            // An Integrated Security value of false or no leaves the flag unset; any other value
            // sets it.
            string integratedSecurity;
            // For example, "SSPI" or "true" sets the flag, " No " is trimmed and leaves it unset,
            // and a missing key also leaves it unset.
            if (parameters.TryGetValue("integrated security", out integratedSecurity)
                && !string.Equals((integratedSecurity ?? "").Trim(), "false", StringComparison.OrdinalIgnoreCase)
                && !string.Equals((integratedSecurity ?? "").Trim(), "no", StringComparison.OrdinalIgnoreCase))
            {
                // Dictionary.Add throws if the base result already holds this key. The value is
                // written as bool.ToString text so that ConstructConnectionString can read it back
                // with bool.Parse.
                info.Add("UseWindowsAuthentification", true.ToString());
            }
            else
            {
                info.Add("UseWindowsAuthentification", false.ToString());
            }
            return info;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));

            // bool.Parse throws on text other than True or False. When the flag is set, only the
            // Host and Database arguments are appended and no credentials go into the string.
            if (parameters.ContainsKey("UseWindowsAuthentification") && bool.Parse(GetParameter(parameters, "UseWindowsAuthentification")))
                return "Provider=SQLOLEDB;Data Source={0}; Initial Catalog={1};Integrated Security=SSPI";

            // The order of appending sets the numbering: User fills {2} and the password string
            // fills {3}.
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
