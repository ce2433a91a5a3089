/*
 * Sets up an ODBC connection to an .xls workbook, with a fixed DriverId, an empty DefaultDir and
 * the file path given as Dbq.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class ExcelODBC_DBProvider : ODBC_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                return @"Driver={Microsoft Excel Driver (*.xls)};DriverId=790;Dbq=.xls;DefaultDir=;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host is appended first, so the template uses {0} for the Dbq path and {1} for the
            // driver. Swapping these two Add calls would swap the values in the result.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add("{Microsoft Excel Driver (*.xls)}");
            return @"Driver={1};DriverId=790;Dbq={0}; DefaultDir=;";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
