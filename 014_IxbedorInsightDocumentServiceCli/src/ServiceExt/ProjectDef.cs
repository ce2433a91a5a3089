/*
 * Defines the data-contract types that describe where a project's data lives. ProjectDef pairs two
 * ConnInfo values, one for metadata and one for data. ConnInfo holds a database type name, a
 * provider name and a connection string.
 */
namespace Ixbedor.Insight.DocumentServiceClient.ServiceExt
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class ProjectDef
    {
        /// <summary>
        /// Both connections start null and are set only through the properties below.
        /// </summary>
        private ConnInfo _metaConnection;
        private ConnInfo _dataConnection;

        [DataMember]
        public ConnInfo MetaConnection
        {
            get
            {
                return _metaConnection;
            }
            set
            {
                _metaConnection = value;
            }
        }

        [DataMember]
        public ConnInfo DataConnection
        {
            get
            {
                return _dataConnection;
            }
            set
            {
                _dataConnection = value;
            }
        }
    }

    /// <summary>
    /// All three properties are DataMembers, so every string is carried when serialized; none is
    /// validated and any may stay null.
    /// </summary>
    [Serializable, DataContract]
    public class ConnInfo
    {
        private string _connectionString;
        private string _databaseTypeName;
        private string _providerName;

        public ConnInfo()
        {
        }

        /// <summary>
        /// Arguments come in type, provider, connection-string order, which differs from the field
        /// declaration order, so positional calls must follow this signature.
        /// </summary>
        public ConnInfo(string databaseType, string providerName, string connectionString)
        {
            _databaseTypeName = databaseType;
            _providerName = providerName;
            _connectionString = connectionString;
        }

        [DataMember]
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        [DataMember]
        public string DatabaseTypeName
        {
            get
            {
                return _databaseTypeName;
            }
            set
            {
                _databaseTypeName = value;
            }
        }

        [DataMember]
        public string ProviderName
        {
            get
            {
                return _providerName;
            }
            set
            {
                _providerName = value;
            }
        }
    }
}
