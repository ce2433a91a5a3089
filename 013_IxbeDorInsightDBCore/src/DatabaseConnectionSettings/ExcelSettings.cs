/*
 * Excel connection settings: they register the two Excel provider entries and the generic DSN
 * provider, and leave every base SQL hook at its default.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    internal class ExcelSettings:BaseSqlSettings
    {
        public ExcelSettings()
        {
            // GetProvider checks the providers in this order.
            _supportedproviderNames.Add(DBProviders.DBProviderInfo.Excel2007OledbProviderInfo);
            _supportedproviderNames.Add(DBProviders.DBProviderInfo.Excel2007ODBCProviderInfo);
            _supportedproviderNames.Add(DBProviders.DBProviderInfo.DsnProviderInfo);

        }
        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Excel; }
        }

        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "Excel"; }
        }

        #endregion

    }
}
