/*
 * Builds OLE DB connection strings for the provider named in its template. It passes the provider
 * name itself as argument {0}, followed by host, database, user and password, and reuses the same
 * editor control as the ODBC variant.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class DB2OledbDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=IBMDADB2;Hostname=;Database=;Uid=;Pwd=;";}
        }
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The provider name is an argument rather than literal text, so every later slot
            // shifts up by one and the password sits at {4}.
            arguments.Add("IBMDADB2");
            arguments.Add( GetParameter(parameters, "Host"));
            arguments.Add( GetParameter(parameters, "Database"));
            arguments.Add( GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider={0};Hostname={1};Database={2};Uid={3};Pwd={4};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new DB2ConnectionControl();
        }
    }
}
