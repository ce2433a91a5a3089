/*
 * Describes DB2 access through OLE DB: a fixed template, a connection string assembled from the
 * host, database and account parameters, and the DB2-specific editor control for entering them.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// IBM DB2 through the IBMDADB2 OLE DB provider.
    /// </summary>
    internal class DB2_OLEDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=IBMDADB2;Hostname=;Database=;Uid=;Pwd=;"; }
        }

        /// <summary>
        /// {0} provider, {1} host, {2} database, {3} user, {4} password.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The provider name is passed as the first argument like the user values, so the list
            // always holds five entries matching {0} to {4}.
            arguments.Add("IBMDADB2");
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider={0};Hostname={1};Database={2};Uid={3};Pwd={4};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new DB2ConnectionControl();
        }
    }
}
