/*
 * Sets up an ODBC connection to an Excel workbook through the driver that covers .xls, .xlsx,
 * .xlsm and .xlsb files, with only a DBQ file path to fill in.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class Excel2007ODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Driver={Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)};DBQ=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Only Host is read, and it becomes the DBQ path. No user or password is added, so
            // hidePassword has no effect here.
            arguments.Add("{Microsoft Excel Driver (*.xls, *.xlsx, *.xlsm, *.xlsb)}");
            arguments.Add(GetParameter(parameters, "Host"));
            return @"Driver={0};DBQ={1}";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
