/*
 * Describes Excel as a database type: it registers the providers that may open a workbook, gives
 * the display name and the type tag, and supplies the Excel schema reader. Other behaviour is
 * inherited from BaseSqlConnectionSettings.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// Excel workbooks through the Excel 2007 OLE DB or ODBC driver or a DSN.
    /// </summary>
    internal class ExcelConnectionSettings : BaseSqlConnectionSettings
    {
        public ExcelConnectionSettings()
        {
            // A workbook can be opened through the Excel 2007 OLE DB driver, its ODBC driver or a
            // generic DSN.
            _supportedproviderNames.Add(DBProvider.Excel2007OleDBProvider);
            _supportedproviderNames.Add(DBProvider.Excel2007ODBCDBProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get { return "Excel"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Excel; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            // A new schema object is created on each call, so no caller shares one with another.
            return new ExcelSchema();
        }
    }
}
