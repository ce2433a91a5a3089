/*
 * Builds Access 2007 connection strings for the ACE OLE DB provider. It puts host, user and
 * password into a fixed format and offers a file-picking editor that lists .accdb files before
 * .mdb files.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// Access 2007 and later through the ACE OLE DB provider; the host holds the .accdb path.
    /// </summary>
    class Access2007OledbDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=; User Id=;Password=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Add order must match the placeholders: {0} Data Source, {1} User Id, {2} Password.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}; User Id={1};Password={2};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new AccessConnectionControl("Access 2007 files (.accdb) |*.accdb|Access files (.mdb) |*.mdb");
        }
    }
}
