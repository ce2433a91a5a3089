/*
 * Builds OLE DB connection strings for .mdb files through the provider named in the template. That
 * provider is written into the returned text rather than passed as an argument. It offers the same
 * file-picking editor as the ODBC variant.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class AccessOledbDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=; User Id=;Password=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            
           // Host is the file path at {0}. With no provider slot, the numbering starts at the data
           // source, so User is {1} and the password is {2}.
           arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            
			arguments.Add(GetPasswordString(parameters, hidePassword));
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}; User Id={1};Password={2};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new AccessConnectionControl("Access files (.mdb) |*.mdb");
        }
    }
}
