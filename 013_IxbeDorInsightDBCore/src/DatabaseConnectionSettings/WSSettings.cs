/*
 * Web-service connection settings: they accept a WS provider and an SVC provider, and replace the
 * base advanced-connection dialog with a web-service one.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к веб-сервису
    /// </summary>
    public class WSSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public WSSettings()
        {
            // Both entries are created for each settings instance; GetProvider checks WS before
            // SVC.
            _supportedproviderNames.Add(new WSProviderInfo());
            _supportedproviderNames.Add(new SVCProviderInfo());
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "Web Service"; }
        }

        /// <summary>
        /// Тип базы данных
        /// </summary>
        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.WS; }
        }

        public override IAdvancedConnectionInformationDialog GetAdvancedDialog()
        {
            // Replaces the base AdvancedConnectionInformationDialog, so the web-service data
            // source gets its own window of advanced parameters.
            return new IxbeDor.Insight.DataDefs.WSDataSourceProvider.WSAdvancedConnectionDialog();
        }

        #endregion
    }
}
