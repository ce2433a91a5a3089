/*
 * Reads, checks and writes the version and type of a database, which are kept as Name/Value rows
 * in a DatabaseInformation table, and defines the exceptions and data-contract fault used to
 * report a mismatch. GetCurrentVersion reads the stored rows. When that table is absent it falls
 * back to "0" for older layouts recognised by other marker tables, or throws EmptyDBException.
 * Check, CheckVersion and CompareVersions compare the stored string against the constant that
 * GetVersionByType picks for the database type. CreateGlobalDBVariablesTable and InsertDBTypeValue
 * write the same rows inside the caller's transaction, and DbVersionExceptionFault copies a
 * DbVersionException into a serializable form.
 */
#region

using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

#endregion

namespace IxbeDor.Insight.DatabaseManager
{
    /// <summary>
    /// This is a class for working with database version,
    /// stored in the DatabaseInformation table.
    /// </summary>
    public class DBVersion
    {
        /// <summary>
        /// Sentinel returned when no DatabaseInformation table exists. Callers test it by string
        /// equality, and CompareVersions returns false on it before any parsing.
        /// </summary>
        public const string VERSION_NUMBER_ZERO = "0";
        public const string RepositoryDBVersion = "6.0.0.2454";
        /// <summary>
        /// Export constants that alias a DB constant follow it at compile time, so changing
        /// RepositoryDBVersion or InsightDBVersion also changes the matching export version.
        /// </summary>
        public const string ProjectExportVersion = RepositoryDBVersion;
        public const string DeployDBVersion = "6.0.0.2100";
        public const string InsightDBVersion = "6.0.0.2370";
        public const string InsightExportVersion = InsightDBVersion;
        public const string MultiTenantDBVersion = "6.0.0.1900";
        /// <summary>
        /// Unlike the other export versions, this one is set on its own and does not follow
        /// MultiTenantDBVersion.
        /// </summary>
        public const string MultiTenantExportVersion = "6.0.0.0";
        public const string LeastSupportedVersion = "5.0.0";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DBVersion));

        /// <summary>
        /// Gets the version expected for the given type of database.
        /// All other checks are made in <code>DBVersion.Check()</code>.
        /// </summary>
        /// <param name="dbType">The type of database.</param>
        /// <returns>Return expected version</returns>
        /// <exception cref="ApplicationException">Throws if database is incorrect</exception>
        public static string GetVersionByType(EDBType dbType)
        {
            // Unknown and any unlisted value reach the default branch. So a check made with an
            // unresolved type throws ApplicationException here instead of a DbVersionException.
            switch (dbType)
            {
                case EDBType.Repository:
                    return RepositoryDBVersion;
                case EDBType.Deploy:
                    return DeployDBVersion;
                case EDBType.Insight:
                    return InsightDBVersion;
                case EDBType.MultiTenant:
                    return MultiTenantDBVersion;
                default:
                    throw new ApplicationException($"Incorrect Database. Unknown database type.");
            }
        }

        /// <summary>
        /// Compares version of the DB.
        /// </summary>
        /// <param name="connectionInformation">Information about connection.</param>
        /// <returns>Returns boolean value true if version matches, false - otherwise.</returns>
        public static bool CompareVersions(ConnectionInformation connectionInformation)
        {
            // The INSIGHTTTABLES table is required even when DatabaseInformation exists. Its
            // absence is reported as a service fault instead of a plain exception.
            if (!ConnectionManager.IsTableExist(connectionInformation, "INSIGHTTTABLES"))
            {
                throw new FaultException<IxbeDorDBExceptionFault>(
                    new IxbeDorDBExceptionFault("Invalid Database, missing InsightTables table"));
            }

            // If DBType is missing or unparsable, dbType stays Unknown and GetVersionByType below
            // throws. A version string that Version cannot parse throws in the constructor.
            string currentVersion = GetCurrentVersion(connectionInformation, out var dbType);
            if (currentVersion == VERSION_NUMBER_ZERO)
                return false;
            var tCurrentVersion = new Version(currentVersion);
            var tExpectedVersion = new Version(GetVersionByType(dbType));

            if (tCurrentVersion.Major == 4 && tCurrentVersion.Minor < 3)
            {
                throw new NotSupportedDBVersionException($"Incorrect Database version '{tCurrentVersion}'. " +
                                                         "Please update the project {0} by Insight Installation Manager.");
            }

            // Version compares component by component. A Repository database storing "6.0.0.2455"
            // is newer than "6.0.0.2454" and lands here.
            if (tCurrentVersion > tExpectedVersion)
            {
                // The suggested minimum client version keeps Major and Minor and takes 65000 off
                // Build. For example, a stored "6.0.65100.0" suggests "6.0.100". A stored Build
                // below 65000 suggests the stored version itself.
                throw new NewerDBException(string.Format("Incorrect Database version '{0}'. Please use Insight version '{1}' or higher ",
                    tCurrentVersion, tCurrentVersion.Build >= 65000
                        ? new Version(tCurrentVersion.Major, tCurrentVersion.Minor, tCurrentVersion.Build - 65000)
                        : tCurrentVersion));
            }

            // Older but accepted versions, such as "6.0.0.2400" on a Repository database, return
            // false. The comparison is between parsed Version values rather than raw strings.
            return tCurrentVersion == tExpectedVersion;
        }

        /// <summary>
        /// Checks current database version.
        /// </summary>
        /// <exception cref="ApplicationException">Throws if database is incorrect</exception>
        public static void Check(ConnectionInformation connectionInformation, EDBType dbtype = EDBType.Unknown)
        {
            // The type stored in the database wins. The dbtype argument is used only when the
            // database gives no readable type.
            string currentVersion = GetCurrentVersion(connectionInformation, out var cdbtype);
            if (cdbtype == EDBType.Unknown && dbtype != EDBType.Unknown)
            {
                cdbtype = dbtype;
            }

            CheckVersion(cdbtype, currentVersion);
        }

        public static void CheckVersion(EDBType type, string currentVersion)
        {
            if (!TestVersion(type, currentVersion, out var expectedVersion))
            {
                // The supported flag decides whether the exception message asks for an upgrade or
                // says the version is not supported.
                throw new DbVersionException(type, expectedVersion, currentVersion, IsSupportedVesion(currentVersion));
            }
        }

        private static bool IsSupportedVesion(string currentVersion)
        {
            // Unparsable input yields false. Version needs at least two components, so the
            // sentinel "0" and null both count as unsupported.
            return Version.TryParse(currentVersion, out var parsedVersion) &&
                   Version.TryParse(LeastSupportedVersion, out var leastVersion) &&
                   parsedVersion >= leastVersion;
        }

        /// <summary>
        /// Convenience overload for callers that only need the yes/no result and not the expected
        /// version.
        /// </summary>
        public static bool TestVersion(EDBType type, string currentVersion)
        {
            string expVer;
            return TestVersion(type, currentVersion, out expVer);
        }

        /// <summary>
        /// The expected version is returned even when the test fails, so the caller can put it in
        /// the exception.
        /// </summary>
        private static bool TestVersion(EDBType type, string currentVersion, out string expectedVersion)
        {
            expectedVersion = GetVersionByType(type);
            // Plain string equality with no numeric normalisation: "6.0.0.2454" matches, but
            // "6.0.0.2454.0" would not.
            return (currentVersion == expectedVersion);
        }

        /// <summary>
        /// Unlike the type-based Check, the caller supplies the expected version. The stored
        /// version is read through GetCurrentVersionByType, which throws when DBType is missing.
        /// </summary>
        public static void Check(ConnectionInformation connectionInformation, string expectedVesion)
        {
            string currentVersion = GetCurrentVersionByType(connectionInformation, out var dbType);
            if (currentVersion != expectedVesion)
            {
                throw new DbVersionException(dbType, expectedVesion, currentVersion, IsSupportedVesion(currentVersion));
            }
        }

        /// <summary>
        /// A stricter variant of GetCurrentVersion that reads each property separately. A missing
        /// or invalid DBType throws here, and without DatabaseInformation it returns "0" with
        /// Unknown whatever other tables exist.
        /// </summary>
        public static string GetCurrentVersionByType(ConnectionInformation connectionInformation, out EDBType dbType)
        {
            if (ConnectionManager.IsTableExist(connectionInformation, "DatabaseInformation"))
            {
                string version = PropertyManager.GetProperty("DBVersion", connectionInformation);
                if (version == null)
                {
                    throw new ApplicationException("Metadata db is damaged; Global constants table exists but DBVersion is not present; " +
                                                   connectionInformation);
                }

                string type = PropertyManager.GetProperty("DBType", connectionInformation);
                // Enum.TryParse assigns dbType on every path, so the out parameter is set even
                // though the failure branch throws.
                if (type == null || !Enum.TryParse(type, out dbType))
                {
                    throw new ApplicationException("Metadata db is damaged; Global constants table exists but DBType is not present; " +
                                                   connectionInformation);
                }

                return version;
            }

            dbType = EDBType.Unknown;
            // TBLDOCUMENT only decides whether the absence is logged; both paths return the
            // sentinel.
            if (ConnectionManager.IsTableExist(connectionInformation, "TBLDOCUMENT"))
            {
                _logger.Info("DatabaseInformation table is absent");
                return VERSION_NUMBER_ZERO;
            }

            return VERSION_NUMBER_ZERO;
        }

        public static string GetCurrentVersion(ConnectionInformation connectionInformation)
        {
            EDBType dbtype;
            return GetCurrentVersion(connectionInformation, out dbtype);
        }

        /// <summary>
        /// Probes in a fixed order: DatabaseInformation, then INSIGHTTTABLES, then INSIGHTUSERS,
        /// and otherwise EmptyDBException. A missing or bad DBType is only logged here, leaving
        /// dbType Unknown.
        /// </summary>
        public static string GetCurrentVersion(ConnectionInformation connectionInformation, out EDBType dbType)
        {
            // Assigned first so the out parameter holds Unknown on every return path that does not
            // set it later.
            dbType = EDBType.Unknown;
            if (ConnectionManager.IsTableExist(connectionInformation, "DatabaseInformation"))
            {
                System.Collections.Generic.Dictionary<string, string> properties = PropertyManager.GetProperties(connectionInformation);
                if (!properties.ContainsKey("DBVersion"))
                {
                    throw new ApplicationException("Metadata db is damaged; Global constants table exists but DBVersion is not present; " +
                                                   connectionInformation);
                }

                string dbTypeFromProp = null;
                string bdVersion = properties["DBVersion"];
                try
                {
                    if (properties.ContainsKey("DBType"))
                    {
                        dbTypeFromProp = properties["DBType"];
                        // An unknown name, or a null stored value (ArgumentNullException derives
                        // from ArgumentException), throws before the assignment, so dbType stays
                        // Unknown.
                        dbType = (EDBType)Enum.Parse(typeof(EDBType), dbTypeFromProp);
                        _logger.Info($"Current database type is '{dbType}' and version is '{bdVersion}'");
                    }
                    else
                    {
                        _logger.Error($"Invalid type was not found in '{"DatabaseInformation"}' table");
                    }
                }
                catch (ArgumentException)
                {
                    _logger.Error($"Invalid database type '{dbTypeFromProp}'; Database version is '{bdVersion}'");
                }

                return bdVersion;
            }

            // This older layout gives "0" with type Unknown. The INSIGHTUSERS layout below gives
            // "0" with type Insight.
            if (ConnectionManager.IsTableExist(connectionInformation, "INSIGHTTTABLES"))
            {
                _logger.Info("DatabaseInformation table is absent");
                return VERSION_NUMBER_ZERO;
            }

            if (ConnectionManager.IsTableExist(connectionInformation, "INSIGHTUSERS"))
            {
                _logger.Info("DatabaseInformation table is absent");
                dbType = EDBType.Insight;
                return VERSION_NUMBER_ZERO;
            }

            throw new EmptyDBException();
        }

        /// <summary>
        /// Swallows every failure, including EmptyDBException and damaged-metadata errors, and
        /// reports Unknown. The log uses the secure form of the connection string.
        /// </summary>
        public static EDBType GetCurrentDBType(ConnectionInformation connectionInformation)
        {
            EDBType dataBaseType;
            try
            {
                GetCurrentVersion(connectionInformation, out dataBaseType);
            }
            catch (Exception e)
            {
                _logger.Warn($"Can`t get dbtype for database: {connectionInformation.GetSecureString()}", e);
                return EDBType.Unknown;
            }

            return dataBaseType;
        }

        /// <summary>
        /// Both statements share the transaction, so the table and its DBVersion row commit or roll
        /// back together. DBType is written separately through InsertDBTypeValue.
        /// </summary>
        public static void CreateGlobalDBVariablesTable(ConnectionInformation connectionInformation, System.Data.IDbTransaction transaction, string version)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInformation, GetCreateTableQuery(), transaction);

            SQLQueryExecutor.ExecuteNonQuery(connectionInformation, GetInsertVersionQuery(version), transaction);
        }

        public static void InsertDBTypeValue(ConnectionInformation connectionInformation, System.Data.IDbTransaction transaction, EDBType dbType)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInformation, GetInsertDBTypeQuery(dbType), transaction);
        }

        private static ISqlQuery GetInsertVersionQuery(string version)
        {
            // Values must be added in column order, Name then Value.
            var sql = new SqlInsert("DatabaseInformation", new[] { "Name", "Value" });
            sql.AddValue("DBVersion");
            sql.AddValue(version);
            return sql;
        }

        /// <summary>
        /// Public so that callers can build the same table definition outside
        /// CreateGlobalDBVariablesTable.
        /// </summary>
        public static ISqlQuery GetCreateTableQuery()
        {
            var sql = new SqlCreateTable("DatabaseInformation", false)
            {
                CreateIfNotExists = true
            };
            sql.AddColumn("Name", System.Data.DbType.String, false);
            sql.AddColumn("Value", System.Data.DbType.Xml, false);

            return sql;
        }

        private static ISqlQuery GetInsertDBTypeQuery(EDBType dbType)
        {
            var sql = new SqlInsert("DatabaseInformation", new[] { "Name", "Value" });
            sql.AddValue("DBType");
            // Stored by enum name, which is the form Enum.Parse and Enum.TryParse read back.
            sql.AddValue(dbType.ToString());
            return sql;
        }

    }

    #region Exceptions

    /// <summary>
    /// Thrown by GetCurrentVersion when none of the three marker tables is present.
    /// </summary>
    public class EmptyDBException : ApplicationException
    {
        public EmptyDBException() : base("Invalid database (It's empty or corrupted).")
        {
        }
    }

    /// <summary>
    /// Thrown by CompareVersions when the stored version is higher than the one this code expects.
    /// </summary>
    public class NewerDBException : ApplicationException
    {
        public NewerDBException(string message) : base(message)
        {
        }
    }

    public class NotSupportedDBVersionException : ApplicationException
    {
        public NotSupportedDBVersionException(string message)
            : base(message)
        {
        }

    }

    /// <summary>
    /// The version-mismatch constructor fills the versions and the supported flag. The other
    /// constructor wraps an access failure, sets IsUnavailableDb, and leaves both versions null and
    /// the supported flag false.
    /// </summary>
    [Serializable]
    public class DbVersionException : ApplicationException
    {
        private readonly EDBType _dBType = EDBType.Unknown;
        private readonly string _expectedVesion;
        private readonly string _currentVersion;

        private readonly bool _isSupportedVersion;
        private readonly bool _isUnavailableDb;

        public DbVersionException(EDBType dBType, string expectedVesion, string currentVersion, bool isSupportedVersion)
            : base(GetErrorMessage(expectedVesion, currentVersion, isSupportedVersion))
        {
            _dBType = dBType;
            _expectedVesion = expectedVesion;
            _currentVersion = currentVersion;
            _isSupportedVersion = isSupportedVersion;
        }

        /// <summary>
        /// Reuses the inner exception's message unchanged and keeps that exception as
        /// InnerException.
        /// </summary>
        public DbVersionException(EDBType dBType, Exception ex)
            : base(GetInaccessibleDbErrorMessage(ex), ex)
        {
            _dBType = dBType;
            _isUnavailableDb = true;
        }

        private static string GetInaccessibleDbErrorMessage(Exception ex)
        {
            return ex.Message;
        }

        /// <summary>
        /// A supported version gets an upgrade message naming the required version; otherwise only
        /// the current version is named.
        /// </summary>
        private static string GetErrorMessage(string expectedVesion, string currentVersion, bool isSupportedVersion)
        {
            if (isSupportedVersion)
            {
                return $"Version \"{currentVersion}\" is the incorrect database version. Version \"{expectedVesion}\" is required.\nPlease upgrade to version \"{expectedVesion}\" or contact your administrator.";
            }

            return $"Version \"{currentVersion}\" is not supported, please contact your administrator.";
        }


        public EDBType DbType => _dBType;

        public string ExpectedVesion => _expectedVesion;

        public string CurrentVersion => _currentVersion;

        public bool IsSupportedVersion => _isSupportedVersion;

        public bool IsUnavailableDb => _isUnavailableDb;
    }

    /// <summary>
    /// Flattens DbVersionException into data members. Every property has a setter so the
    /// data-contract serializer can fill it in on the receiving side.
    /// </summary>
    [DataContract]
    public class DbVersionExceptionFault
    {
        private string _expectedVesion;
        private string _currentVersion;
        private string _message;
        private bool _isSupportedVersion;
        private bool _isUnavailableDb;
        private EDataBaseType _dBType;

        public DbVersionExceptionFault(DbVersionException ex)
        {
            _dBType = GetDataBaseType(ex.DbType);
            _message = ex.Message;
            _expectedVesion = ex.ExpectedVesion;
            _currentVersion = ex.CurrentVersion;
            _isSupportedVersion = ex.IsSupportedVersion;
            _isUnavailableDb = ex.IsUnavailableDb;
        }

        /// <summary>
        /// Only Repository has a counterpart. Every other type, Insight included, becomes Unknown
        /// in the fault.
        /// </summary>
        private static EDataBaseType GetDataBaseType(EDBType dbType)
        {
            switch (dbType)
            {
                case EDBType.Repository:
                    return EDataBaseType.Repository;
                default:
                    return EDataBaseType.Unknown;
            }
        }

        [DataMember]
        public EDataBaseType DbType
        {
            get { return _dBType; }
            set { _dBType = value; }
        }

        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        [DataMember]
        public string ExpectedVesion
        {
            get { return _expectedVesion; }
            set { _expectedVesion = value; }
        }

        [DataMember]
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set { _currentVersion = value; }
        }

        [DataMember]
        public bool IsSupportedVersion
        {
            get { return _isSupportedVersion; }
            set { _isSupportedVersion = value; }
        }

        [DataMember]
        public bool IsUnavailableDb
        {
            get { return _isUnavailableDb; }
            set { _isUnavailableDb = value; }
        }
    }
    #endregion
}
