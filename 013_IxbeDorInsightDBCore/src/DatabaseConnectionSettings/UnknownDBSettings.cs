/*
 * Settings for a database of unrecognized kind: they reuse MsSQLSettings behaviour but accept only
 * the generic ODBC, OLE DB and DSN providers.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MsSQL;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Summary description for UnknownDBSettings.
    /// </summary>
    internal class UnknownDBSettings : MsSQLSettings
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public UnknownDBSettings()
        {
            // Base constructors run first, so any providers they registered are removed before the
            // generic ones are added.
            _supportedproviderNames.Clear();
            _supportedproviderNames.Add(DBProviderInfo.ODBCProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.OleDBProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            // The name comes from DBManager.OtherDatabase rather than a literal.
            get { return DBManager.OtherDatabase; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Unknown_Database; }
        }

        #endregion
    }
}
