/*
 * SyBase settings with their own provider entry plus the generic DSN one, using every base SQL
 * hook as it is.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к базе данных SyBase
    /// </summary>
    public class SyBaseSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SyBaseSettings()
        {
            // Registered before the DSN entry, so it wins in GetProvider if both share a short
            // name.
            _supportedproviderNames.Add(new SyBaseDBProviderInfo());
            _supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "SyBase"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.SyBase; }
        }

        #endregion
    }
}
