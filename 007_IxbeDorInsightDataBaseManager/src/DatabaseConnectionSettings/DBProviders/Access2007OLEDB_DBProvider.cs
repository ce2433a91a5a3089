using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// Access 2007 (.accdb) files through the ACE OLE DB provider.
    /// </summary>
    internal class Access2007OLEDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=;Persist Security Info=False;"; }
        }

        /// <summary>
        /// Host is the file path {0}; user and password are not written.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Persist Security Info=False;";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new AccessConnectionControl("Access files (.accdb) |*.accdb");
        }
    }
}
