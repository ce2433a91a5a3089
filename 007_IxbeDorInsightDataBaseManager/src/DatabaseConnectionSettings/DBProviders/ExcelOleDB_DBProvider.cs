/*
 * Builds OLE DB connection strings for Excel workbooks through the Jet 4.0 provider, with headers
 * on and mixed-type columns read as text, and supplies the Excel editor control. The Host
 * parameter is the only value placed into the string, as its Data Source.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    internal class ExcelOleDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                ".xls;Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // No user or password is added; the returned {0} placeholder takes this single Host
            // argument.
            arguments.Add(GetParameter(parameters, "Host"));            
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}; " +
                "Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
