/*
 * Describes an ODBC connection to .mdb database files. It offers a fixed template for display, a
 * builder that fills the driver, file path, user and password slots, and an editor control limited
 * to .mdb files.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class AccessODBCDBProviderInfo :ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={Microsoft Access Driver (*.mdb)};Dbq=;Uid=;Pwd=;"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // The driver name goes in first so it lands at {0}, and the Host value becomes the Dbq
            // file path at {1}. The placeholder numbers count from the first item added here, so
            // they match only if arguments arrives empty.
            arguments.Add("{Microsoft Access Driver (*.mdb)}");
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Driver={0};Dbq={1}; Uid={2};Pwd={3};";
        }

        
        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new AccessConnectionControl("Access files (.mdb) |*.mdb");
        }
    }
}
