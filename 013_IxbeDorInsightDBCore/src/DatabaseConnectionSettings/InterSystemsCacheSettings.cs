/*
 * Settings for InterSystems Cache: they accept its native DB provider, its ODBC provider and the
 * generic DSN provider, and keep every base SQL hook, value conversion and table-name rule
 * unchanged.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Summary description for InterSystemsCacheSettings.
    /// </summary>
    internal class InterSystemsCacheSettings : BaseSqlSettings
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public InterSystemsCacheSettings()
        {
            // The native provider is registered first, so GetProvider checks it first.
            _supportedproviderNames.Add(DBProviderInfo.InterSystemsCacheDBProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.InterSystemsCacheODBCProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "InterSystems Cache"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.InterSystemsCache; }
        }

        #endregion
    }
}
