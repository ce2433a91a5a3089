/*
 * Builds an ODBC connection string for .xls workbooks, using the Host value as the file path. The
 * editor is the spreadsheet file control.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class ExcelODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Driver={Microsoft Excel Driver (*.xls)};DriverId=790;Dbq=.xls;DefaultDir=;"; }
        }


        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // Host is appended before the driver name, so the path is {0} and the driver is {1}.
            // That is the reverse of the order in which they appear in the returned text.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add("{Microsoft Excel Driver (*.xls)}");
            return "Driver={1};DriverId=790;Dbq={0}; DefaultDir=;";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
