using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Where a database is and how it is reached: the DBMS name (one of DBManager.Settings), the
    /// provider short name and the connection string, plus retry and timeout settings.
    /// In XML the connection string is written encrypted under the attribute "ConnectionString".
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("ConnectionInformation")]
    public class ConnectionInformation : IConnectionProvider
    {
        /// <summary>
        /// Seconds a command may run unless a caller sets another value.
        /// </summary>
        public const int DefaultQueryTimeout = 300;

        private string _databaseTypeName;
        private string _providerName;
        private string _connectionString;
        private string _cryptedConnectionString;
        private string _additionalString;
        private int _queryTimeout = DefaultQueryTimeout;

        [NonSerialized]
        private Dictionary<string, string> _connectionParameters;

        public ConnectionInformation()
        {
        }

        public ConnectionInformation(string databaseTypeName, string providerName, string connectionString)
        {
            _databaseTypeName = databaseTypeName;
            _providerName = providerName;
            _connectionString = connectionString;
        }

        /// <summary>
        /// The DBMS name, e.g. "MySql 5" or "MS SQL Server".
        /// </summary>
        [DataMember]
        [XmlAttribute("DatabaseName")]
        public string DatabaseTypeName
        {
            get => _databaseTypeName;
            set => _databaseTypeName = value;
        }

        /// <summary>
        /// Short name of the provider, e.g. "cn" for Connector/NET.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string ProviderName
        {
            get => _providerName;
            set => _providerName = value;
        }

        /// <summary>
        /// The plain connection string. Setting another value drops the parsed parameters and the
        /// stored encrypted copy.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string ConnectionString
        {
            get => _connectionString;
            set
            {
                if (!string.Equals(_connectionString, value, StringComparison.Ordinal))
                {
                    _connectionString = value;
                    _cryptedConnectionString = null;
                    _connectionParameters = null;
                }
            }
        }

        /// <summary>
        /// The encrypted connection string. Setting it keeps the given text and decrypts it into
        /// ConnectionString; an empty value or text that does not decrypt leaves ConnectionString
        /// as it is.
        /// </summary>
        [XmlAttribute("ConnectionString")]
        public string CryptedConnectionString
        {
            get
            {
                if (!string.IsNullOrEmpty(_cryptedConnectionString))
                {
                    return _cryptedConnectionString;
                }
                return string.IsNullOrEmpty(_connectionString) ? _connectionString : CryptoManager.Crypt(_connectionString);
            }
            set
            {
                _cryptedConnectionString = value;
                if (!string.IsNullOrEmpty(value))
                {
                    var plain = CryptoManager.Decrypt(value);
                    if (!string.Equals(plain, value, StringComparison.Ordinal))
                    {
                        _connectionString = plain;
                        _connectionParameters = null;
                    }
                }
            }
        }

        /// <summary>
        /// Extra "key=value;" options appended when the connection string is built from its
        /// parameters.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string AdditionalString
        {
            get => _additionalString;
            set => _additionalString = value;
        }

        /// <summary>
        /// The connection string split into its common keys (Host, Database, User, Password,
        /// Port, App). The dictionary is kept, so changes made to it are used by
        /// RestoreConnectionString.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> ConnectionParameters
        {
            get
            {
                if (_connectionParameters == null)
                {
                    _connectionParameters = DBManager.ParseConnectionString(this);
                }
                return _connectionParameters;
            }
        }

        [XmlIgnore]
        public EDatabaseType DatabaseType => DBManager.GetDatabaseType(DatabaseTypeName);

        /// <summary>
        /// Name of the database the connection string points at.
        /// </summary>
        [XmlIgnore]
        public string DatabaseName => DBManager.GetSqlSettings(DatabaseTypeName).GetDatabaseName(this);

        /// <summary>
        /// True when no DBMS or no connection string is set.
        /// </summary>
        [XmlIgnore]
        public bool IsUndefined => string.IsNullOrEmpty(DatabaseTypeName) || string.IsNullOrEmpty(ConnectionString);

        /// <summary>
        /// Command timeout in seconds.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int QueryTimeout
        {
            get => _queryTimeout;
            set => _queryTimeout = value;
        }

        /// <summary>
        /// How many times an operation is tried; 0 takes the count from the settings.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int TriesCount { get; set; }

        /// <summary>
        /// Pause between tries, in milliseconds.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int TimeBetweenTries { get; set; }

        /// <summary>
        /// When set, operations run once and are not retried.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool IsRetryDisabled { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool UseSchema { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool UseProxy { get; set; }

        /// <summary>
        /// Connections with the same non-empty key reach the same server.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string ConnectionKey { get; set; }

        /// <summary>
        /// Id of the DatabaseServer document this connection was made from, if any.
        /// </summary>
        [DataMember]
        public Guid? DatabaseServerId { get; set; }

        /// <summary>
        /// Credentials a web-service source is called with.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public WSAutorization AutorizationAdditionObject { get; set; }

        /// <summary>
        /// Data a schema leaves for the web-service source (generated code, type name, ...).
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string[] AdditionObject { get; set; }

        /// <summary>
        /// Tenant the connection belongs to; null for a single-tenant installation.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string TenantId { get; set; }

        /// <summary>
        /// System DSN through which R scripts reach the same database.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string SystemDataSourceName { get; set; }

        /// <summary>
        /// The database runs R scripts itself (in-database R), so no separate R server is used.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool UseIntegratedRSupport { get; set; }

        /// <summary>
        /// The user the connection string logs in as.
        /// </summary>
        [XmlIgnore]
        public string UserId
        {
            get
            {
                string user;
                return ConnectionParameters.TryGetValue("User", out user) ? user : null;
            }
        }

        /// <summary>
        /// The server (for Oracle the TNS name) the connection string names.
        /// </summary>
        [XmlIgnore]
        public string DataSource
        {
            get
            {
                string host;
                return ConnectionParameters.TryGetValue("Host", out host) ? host : null;
            }
        }

        [XmlIgnore]
        public ConnectionInformation ConnectionInfo => this;

        /// <summary>
        /// A copy whose connection string lets MySQL queries set and read user variables
        /// (@name := ...), which Connector/NET refuses by default.
        /// </summary>
        public ConnectionInformation AllowUserVariablesInMySql()
        {
            var clone = Clone();
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty };
            builder["Allow User Variables"] = "True";
            clone.ConnectionString = builder.ConnectionString;
            return clone;
        }

        /// <summary>
        /// Decrypts a connection string that still holds encrypted text and, when the parameters
        /// were read or changed through ConnectionParameters, builds the string from them again.
        /// </summary>
        public void RestoreConnectionString()
        {
            if (_connectionParameters != null)
            {
                ConnectionString = DBManager.ConstructConnectionString(this, _connectionParameters);
                return;
            }

            if (string.IsNullOrEmpty(_connectionString))
            {
                if (!string.IsNullOrEmpty(_cryptedConnectionString))
                {
                    _connectionString = CryptoManager.Decrypt(_cryptedConnectionString);
                }
                return;
            }

            var plain = CryptoManager.Decrypt(_connectionString);
            if (!string.Equals(plain, _connectionString, StringComparison.Ordinal))
            {
                _cryptedConnectionString = _connectionString;
                _connectionString = plain;
            }
        }

        /// <summary>
        /// The connection string with every password value masked.
        /// </summary>
        public virtual string GetSecureString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return string.Empty;
            }

            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                foreach (var key in new List<string>(Keys(builder)))
                {
                    if (IsPasswordKey(key))
                    {
                        builder[key] = new string('*', 8);
                    }
                }
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                // not a key=value string: show nothing of it
                return new string('*', 8);
            }
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The masked connection string alone, or with the DBMS and provider in front.
        /// </summary>
        public virtual string ToString(bool onlyConnectionString)
        {
            return onlyConnectionString
                ? GetSecureString()
                : $"{DatabaseTypeName} ({ProviderName}): {GetSecureString()}";
        }

        public virtual ConnectionInformation Clone()
        {
            var clone = new ConnectionInformation();
            CopyProperties(this, clone);
            return clone;
        }

        /// <summary>
        /// Copies every setting from source to target.
        /// </summary>
        protected static void CopyProperties(ConnectionInformation source, ConnectionInformation target)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            target._databaseTypeName = source._databaseTypeName;
            target._providerName = source._providerName;
            target._connectionString = source._connectionString;
            target._cryptedConnectionString = source._cryptedConnectionString;
            target._additionalString = source._additionalString;
            target._queryTimeout = source._queryTimeout;
            target._connectionParameters = source._connectionParameters == null
                ? null
                : new Dictionary<string, string>(source._connectionParameters, StringComparer.InvariantCultureIgnoreCase);
            target.TriesCount = source.TriesCount;
            target.TimeBetweenTries = source.TimeBetweenTries;
            target.IsRetryDisabled = source.IsRetryDisabled;
            target.UseSchema = source.UseSchema;
            target.UseProxy = source.UseProxy;
            target.ConnectionKey = source.ConnectionKey;
            target.DatabaseServerId = source.DatabaseServerId;
            target.AutorizationAdditionObject = source.AutorizationAdditionObject?.Clone();
            target.AdditionObject = (string[])source.AdditionObject?.Clone();
            target.TenantId = source.TenantId;
            target.SystemDataSourceName = source.SystemDataSourceName;
            target.UseIntegratedRSupport = source.UseIntegratedRSupport;
        }

        /// <summary>
        /// Two connections are equal when DBMS, provider and connection string are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as ConnectionInformation;
            return other != null
                   && string.Equals(DatabaseTypeName, other.DatabaseTypeName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(ProviderName, other.ProviderName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(ConnectionString, other.ConnectionString, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(DatabaseTypeName ?? string.Empty)
                   ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ProviderName ?? string.Empty)
                   ^ (ConnectionString ?? string.Empty).GetHashCode();
        }

        private static IEnumerable<string> Keys(DbConnectionStringBuilder builder)
        {
            foreach (string key in builder.Keys)
            {
                yield return key;
            }
        }

        private static bool IsPasswordKey(string key)
        {
            return key.Equals("password", StringComparison.OrdinalIgnoreCase)
                   || key.Equals("pwd", StringComparison.OrdinalIgnoreCase)
                   || key.Equals("jet oledb:database password", StringComparison.OrdinalIgnoreCase);
        }
    }
}
