/*
 * Settings for the Excel 2007 type: it reports its own database type and display name, and it
 * replaces the inherited supported-provider list with three entries.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    internal class Excel2007Settings : ExcelSettings
    {
        #region Constructor

        public Excel2007Settings()
        {
            // The base constructor runs first. Clearing drops its entries, so only the 2007 OLE
            // DB, 2007 ODBC and DSN providers remain, in that order.
            _supportedproviderNames.Clear();
            _supportedproviderNames.Add(DBProviderInfo.Excel2007OledbProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.Excel2007ODBCProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the database type.
        /// </summary>
        /// <value>The type of the database.</value>
        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Excel2007; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string Name
        {
            get { return "Excel 2007"; }
        }

        #endregion
    }
}
