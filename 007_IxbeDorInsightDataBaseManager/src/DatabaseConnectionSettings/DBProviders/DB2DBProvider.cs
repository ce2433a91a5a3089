/*
 * Makes DB2 connections through the ADO.NET factory registered under the IBM invariant name, so
 * the IBM assembly is not referenced directly. It also builds the connection string from the
 * shared parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// IBM DB2 through IBM's own .NET provider, found by its invariant name among the installed
    /// ADO.NET providers.
    /// </summary>
    internal class DB2DBProvider : DBProvider
    {
        private const string ProviderInvariantName = "IBM.Data.DB2";

        public override string ShortName
        {
            get { return "DB2"; }
        }

        public override string VisualRepresentation
        {
            get { return "DB2.NET Provider"; }
        }

        public override string ConnectionStringTemplate
        {
            get { return "Server=; Database=; UID=;PWD=;"; }
        }

        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            // GetFactory throws when no provider with this invariant name is registered, so a
            // missing DB2 client fails at this call.
            DbConnection connection = DbProviderFactories.GetFactory(ProviderInvariantName).CreateConnection();
            InitConnection(connection, info);
            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // This provider does not map type indexes to names, so every caller gets
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// {0} user, {1} password, {2} database, {3} host.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Arguments are added in placeholder order, not in their order in the text; for
            // example, Host db01 and Database SALES give "Server=db01; Database=SALES; …".
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "Host"));
            return "Server={3}; Database={2}; UID={0};PWD={1};";
        }
    }
}
