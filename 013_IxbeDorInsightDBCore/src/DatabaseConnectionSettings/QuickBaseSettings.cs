namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к базе данных QuickBase
    /// </summary>
    public class QuickBaseSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public QuickBaseSettings()
        {
            // Reached only through a DSN, so GetProvider accepts just that provider name.
            _supportedproviderNames.Add(DBProviders.DBProviderInfo.DsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "QuickBase"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.QuickBase; }
        }

        #endregion
    }
}
