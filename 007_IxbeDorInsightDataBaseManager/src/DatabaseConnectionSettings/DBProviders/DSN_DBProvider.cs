/*
 * Implements the ODBC data-source-name provider. Connections are OdbcConnection objects built from
 * the stored connection string, and connection strings are assembled from a Host entry, an
 * optional User and a Password. Parsing reuses the base key mapping and then lets a dsn key supply
 * Host. The editor control relabels the host field as DSN and hides the database name, matching
 * templates that contain no database.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class DSN_DBProvider : DBProvider
    {
        public override string ShortName
        {
            get { return "DSN"; }
        }

        public override string VisualRepresentation
        {
            get { return "DSN Provider"; }
        }

        public override string ConnectionStringTemplate
        {
            get { return "DSN=;PWD=;"; }
        }

        #region Public members
        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            // Returns an unopened connection; opening is left to the caller.
            var connection = new OdbcConnection();
            InitConnection(connection, info);
            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // Any index not listed, including negative ones, falls back to "varchar". Both 5 and
            // 23 give "datetime".
            switch (typeIndex)
            {
                case 22: return "varchar";

                case 11: return "nchar";

                case 13: return "nvarchar";

                case 1: return "bigint";

                case 2: return "binary";

                case 3: return "bit";

                case 4: return "char";

                case 5:
                case 23: return "datetime";

                case 6: return "decimal";

                case 8: return "float";

                case 9: return "image";

                case 14: return "real";

                case 21: return "VarBinary";

                case 20: return "tinyint";

                case 18: return "text";

                case 12: return "ntext";

                case 17: return "smallint";

                case 10: return "int";

                case 7: return "numeric";

                case 15: return "uniqueidentifier";

                default: return "varchar";
            }
        }

        #endregion
        #region Protected members

        /// <summary>
        /// Parses specified connections string.
        /// </summary>
        /// <param name="parameters">A dictionary of connection string parameters.</param>
        /// <returns>Parsed connection string.</returns>
        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            var result = base.ParseConnectionstring(parameters);
            if (parameters.ContainsKey("dsn"))
            {
                // Uses the indexer rather than Add, so a dsn value replaces any Host taken by the
                // base from data source, server or similar keys, instead of throwing.
                result["Host"] = parameters["dsn"];
            }
            if (parameters.ContainsKey("uid"))
            {
                result["Database"] = parameters["uid"];
            }
            return result;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // The list must be empty on entry because the templates number placeholders from {0}.
            // Host is always the first value.
            arguments.Add(GetParameter(parameters, "Host"));

            var result = "DSN={0};PWD={1};";
            // With Host "Sales", User "bob" and Password "pw", arguments become "Sales", "bob",
            // "pw" for "DSN={0};UID={1};PWD={2};". With no User they are "Sales", "pw" for the
            // two-placeholder form.
            if (parameters.ContainsKey("User") && !string.IsNullOrEmpty(GetParameter(parameters, "User")))
            {
                arguments.Add(GetParameter(parameters, "User"));
                result = "DSN={0};UID={1};PWD={2};";
            }

            // Password is added last in both forms, so its placeholder is {1} or {2} depending on
            // whether User was included.
            arguments.Add(GetPasswordString(parameters, hidePassword));

            return result;
        }
        #endregion


        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            var control = new BaseConnectionControl();
            control.SetHostLabel("DSN");
            control.SetDatabaseNameVisible(false);
            return control;
        }
    }
}
