/*
 * Sets up an ODBC connection to an Access .mdb file: a template with empty Dbq, Uid and Pwd slots,
 * a file picker limited to .mdb files, and a builder that fills those slots.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class AccessODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Driver={Microsoft Access Driver (*.mdb)};Dbq=;Uid=;Pwd=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Values are added in placeholder order: the driver, then Host as the Dbq file path,
            // then User, then the password text from GetPasswordString with hidePassword passed
            // through. The indexes line up only if arguments is empty on entry.
            arguments.Add("{Microsoft Access Driver (*.mdb)}");
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return @"Driver={0};Dbq={1}; Uid={2};Pwd={3};";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new AccessConnectionControl("Access files (.mdb) |*.mdb");
        }
        
    }
}
