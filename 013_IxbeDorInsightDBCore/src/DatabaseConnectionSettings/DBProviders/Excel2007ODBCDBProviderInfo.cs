/*
 * Builds an ODBC connection string for spreadsheet workbooks from a driver name and the Host value
 * used as the file path. No user or password is added, and the editor is the spreadsheet file
 * control.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class Excel2007ODBCDBProviderInfo : ODBCDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return @"Driver={Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)};DBQ=;"; }
        }
        

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // The driver name is {0} and the path is {1}. hidePassword has no effect here because
            // no password slot exists.
            arguments.Add("{Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)}");
            arguments.Add(GetParameter(parameters, "Host"));
            return "Driver={0};DBQ={1}";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
