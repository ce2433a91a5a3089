/*
 * Builds an OLE DB connection string for .xls workbooks with the Host value as the data source and
 * fixed extended properties. It offers the spreadsheet file editor.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class ExcelOleDBDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=.xls;Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";"; }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Only one argument is added, so the returned text uses just {0}, and user and
            // password are not included.
            arguments.Add(GetParameter(parameters, "Host"));
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}; Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
