using System;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Информация о соединении
    /// </summary>
    [Serializable]
    public class CloudConnectionInformation : ConnectionInformation
    {
        /// <summary>
        /// Ключ в конфигурационном файле для URL сервиса аутентификации.
        /// </summary>
        public const string AuthenticateonServiceUrlConfigKey = "AuthenticationServiceUrl";
        /// <summary>
        /// Идентификатор проекта.
        /// </summary>
        private Guid _projectId;

        /// <summary>
        /// Идентификатор приложения.
        /// </summary>
        private readonly string _application;

        /// <summary>
        /// Имя проекта.
        /// </summary>
        [XmlIgnore]
        private string _projectName;

        /// <summary>
        /// Serialization ignores the alias, so after a round trip it falls back to "Data DB" unless
        /// a constructor sets it.
        /// </summary>
        [XmlIgnore]
        private string _alias = "Data DB";

        private string _userName;

        private string _password;

        public CloudConnectionInformation()
        { }

        /// <summary>
        /// This constructor forwards the connection details to the base class and leaves the alias
        /// at its default "Data DB" and the project name unset.
        /// </summary>
        public CloudConnectionInformation(string userName, string password, Guid projectID, string application, string databaseTypeName, string providerName, string connectionString)
            : base(databaseTypeName, providerName, connectionString)
        {
            _userName = userName;
            _password = password;
            _projectId = projectID;
            _application = application;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="CloudConnectionInformation"/>.
        /// </summary>
        /// <param name="userName">Пользователь.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <param name="application">Приложение.</param>
        /// <param name="urlChangeService">Объект сервиса проверяющего актуальность URL адресов.</param>
        public CloudConnectionInformation(string userName, string password, string alias, string application, IAuthenticationServiceUrlChangeService urlChangeService)
            :
            this(userName, password, Guid.Empty, alias, application, urlChangeService)
        {
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="CloudConnectionInformation"/>.
        /// </summary>
        /// <param name="userName">Пользователь.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="projectID">Идентификатор проекта.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <param name="application">Приложение.</param>
        /// <param name="urlChangeService">Объект сервиса проверяющего актуальность URL адресов.</param>
        public CloudConnectionInformation(string userName, string password, Guid projectID, string alias, string application, IAuthenticationServiceUrlChangeService urlChangeService)
        {
            // The urlChangeService argument is not stored here, so the base connection fields stay unset.
            _projectId = projectID;
            _userName = userName;
            _password = password;            
            _alias = alias;
            _application = application;
        }

        /// <summary>
        /// Идентификатор приложения.
        /// </summary>
        public string Application { get { return _application; } }

        /// <summary>
        /// Пользователь.
        /// </summary>
        public string UserName { get { return _userName; } }

        /// <summary>
        /// Пароль.
        /// </summary>
        public string Password { get { return _password; } }

        /// <summary>
        /// Ид проекта
        /// </summary>
        public Guid ProjectID { get { return _projectId; } }

        /// <summary>
        /// Имя проекта
        /// </summary>
        public string ProjectName { get { return _projectName; } }

        /// <summary>
        /// Получить строку безопасности для подключения
        /// </summary>
        /// <returns>Строка безопасности</returns>
        public override string GetSecureString()
        {
            // The secure string reuses ToString, which prints only the project name and alias, so
            // the user name and password never appear in it.
            return ToString();
        }

        /// <summary>
        /// Строковое представление информации о подключении
        /// </summary>
        /// <returns>Строковое представление информации о подключении</returns>
        public override string ToString()
        {
            return string.Format("Cloud connection. Project name={0} Base type={1}", _projectName, _alias);
        }

        /// <summary>
        /// Строковое представление информации о подключении
        /// </summary>
        /// <param name="onlyConnectionString">Флаг указывающий, что в результат получаемой строки
        /// войдет только строка подключения</param>
        /// <returns>Строковое представление информации о подключении</returns>
        public override string ToString(bool onlyConnectionString)
        {
            // The flag is ignored and the same summary is returned either way, so the connection
            // string is never exposed through this overload.
            return ToString();
        }

        /// <summary>
        /// Создание клона объекта
        /// </summary>
        /// <returns>Клонированный объект</returns>
        public override ConnectionInformation Clone()
        {
            // The clone passes the readonly _application through a constructor and copies the
            // remaining fields.
            return new CloudConnectionInformation(_userName, _password, ProjectID, _alias, _application, null)
            {
                _projectName = _projectName,
                ConnectionString = ConnectionString,
                DatabaseTypeName = DatabaseTypeName,
                ProviderName = ProviderName
            };
        }

        /// <summary>
        /// Информация об обновлении продукта.
        /// </summary>
        public class UpdateInfo
        {
            /// <summary>
            /// The constructor is internal, so only code in this assembly can create update
            /// information.
            /// </summary>
            internal UpdateInfo(string version, string url)
            {
                Version = version;
                Url = url;
            }

            /// <summary>
            /// Новая версия.
            /// </summary>
            public string Version { get; private set; }

            /// <summary>
            /// Url для скачивания обновления.
            /// </summary>
            public string Url { get; private set; }
        }
    }
}
