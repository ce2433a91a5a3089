/*
 * SAP BW settings that accept an OLAP provider entry and a web-service provider entry; everything
 * else is inherited from BaseSqlSettings unchanged.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к базе данных SAP BW
    /// </summary>
    public class SapBwSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SapBwSettings()
        {
            // GetProvider checks the OLAP entry before the web-service entry.
            _supportedproviderNames.Add(DBProviderInfo.SapOlapProviderInfo);
            _supportedproviderNames.Add(new SapWsProviderInfo());
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "SAP BW"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.SapBW; }
        }

        #endregion
    }
}
