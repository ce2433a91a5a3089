/*
 * Describes the native SQL client provider with short name sql. Parsing adds a
 * UseWindowsAuthentification flag, True or False, taken from trusted_connection or integrated
 * security. Building reads that flag to choose between an SSPI string with two arguments and a
 * user-and-password string with four. The master connection string reuses parse and build through
 * DBManager with the database cleared. Parameter names get an @ prefix, and column type names are
 * not supported.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class MsSqlDBProviderInfo : DBProviderInfo
    {
        public const string ProviderName = "sql";
        
        #region IDBProviderInfo Members

        public override string ShortName => ProviderName;

		public override string VisualRepresentation => "Sql server Provider";

        /// <summary>
        /// The native provider reports column types itself, so no index-to-name table is kept.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            throw new System.NotSupportedException();
        }

        public override string ConnectionStringTemplate
        {
            get { return "Data Source=;Initial Catalog=; User Id=;Password=;"; }
        }

		/// <summary>
		/// Round-trips the stored connection through DBManager parse and construct with Database
		/// set to empty. The result keeps the server and credentials but leaves Initial Catalog
		/// blank.
		/// </summary>
		public override string GetMasterConnectionString(ConnectionInformation information)
        {
            var parameters = DBManager.ParseConnectionString(information);
            parameters["Database"] = string.Empty;
            return DBManager.ConstructConnectionString(information, parameters);
        }
        
        public override string GetParamString(string parameterName)
        {
            if (parameterName.StartsWith("@"))
                return parameterName;
            return "@" + parameterName;
        }
        
        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new SQLConnectionControl();
        }

        #endregion

        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            
            var res= base.ParseConnectionstring(parameters);
            // trusted_connection is checked before integrated security, so when both are present
            // only the first one decides.
            if (parameters.ContainsKey("trusted_connection"))
            {
                // The trusted_connection value is stored as a bool string so it parses
                // when the string is built again.
                res.Add("UseWindowsAuthentification", ToBoolString(parameters["trusted_connection"]));
            }
            else if (parameters.ContainsKey("integrated security"))
            {
                // The integrated security value decides whether Windows authentication is used.
                res.Add("UseWindowsAuthentification", ToBoolString(parameters["integrated security"]));
            }
            else
            {
                // With neither key present, the flag is still added as False, so the builder finds
                // a value after every parse that returns.
                res.Add("UseWindowsAuthentification", false.ToString());
            }

            return res;
        }

        private static string ToBoolString(string value)
        {
            // Trims and lower-cases before comparing. Yes with spaces around it or SSPI gives
            // True, while null, empty, false or 1 gives False.
            var v = (value ?? string.Empty).Trim().ToLowerInvariant();
            return (v == "true" || v == "yes" || v == "sspi").ToString();
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            // bool.Parse accepts only true or false, in any letter case and with surrounding
            // whitespace; any other stored text throws FormatException. The strings written by
            // parsing always satisfy this.
            if (parameters.ContainsKey("UseWindowsAuthentification") &&
                bool.Parse(GetParameter(parameters, "UseWindowsAuthentification")))
            {
                // Returns before User and the password are appended, so the SSPI format uses only
                // {0} and {1}.
                return "Data Source={0};Initial Catalog={1}; Integrated Security=SSPI";
            }
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Data Source={0};Initial Catalog={1}; User Id={2};Password={3};";
        }
    }
}
