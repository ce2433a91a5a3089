namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Оболочка для версии продукта
    /// </summary>
    public class CloudConnectionInvalidVersionException : CloudConnectionException
    {
        /// <summary>
        /// Устаревшая версия.
        /// </summary>
        private readonly string _currentVersion;

        /// <summary>
        /// Url для загрузки новой версии.
        /// </summary>
        private readonly string _updateUrl;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="CloudConnectionInvalidVersionException" />.
        /// </summary>
        /// <param name="currentVersion">Текущая устаревшая версия.</param>
        /// <param name="updateUrl">Url новой версии.</param>
        /// <param name="connectionInformation">Информация о соединении.</param>
        public CloudConnectionInvalidVersionException(string currentVersion, string updateUrl, CloudConnectionInformation connectionInformation)
            : base(connectionInformation)
        {
            // Both values are stored as given, with no null or format check, so callers reading
            // CurrentVersion or UpdateUrl must handle null themselves.
            _currentVersion = currentVersion;
            _updateUrl = updateUrl;
        }

        /// <summary>
        /// Устаревшая версия.
        /// </summary>
        public string CurrentVersion { get { return _currentVersion; } }

        /// <summary>
        /// Url для загрузки новой версии.
        /// </summary>
        public string UpdateUrl { get { return _updateUrl; } }
    }
}
