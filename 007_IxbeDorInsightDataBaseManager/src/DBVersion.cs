/*
 * Finds out which kind of metadata database a connection points to and which schema version it
 * stores, then compares that with the version constants this build expects. Detection reads
 * DatabaseInformation properties through PropertyManager. When that table is absent, it probes for
 * known tables and returns the version string "0". CompareVersions, Check, CheckVersion and
 * TestVersion all take the expected value from GetVersionByType. Failures surface as
 * DbVersionException, NewerDbException, NotSupportedDbVersionException, EmptyDbException or
 * ApplicationException, depending on the path.
 */
using System;
using System.ServiceModel;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.DataBaseManager
{
    public class DBVersion
    {
        /// <summary>
        /// Insight version 
        /// </summary>
        public const string VERSION_NUMBER_ZERO = "0";

        /// <summary>
        /// Repository database version number
        /// </summary>
        public const string RepositoryDBVersion = "6.2.0.972";

        /// <summary>
        /// Repository database export version number
        /// </summary>
        public const string ProjectExportVersion = RepositoryDBVersion;

        /// <summary>
        /// Deploy database version number
        /// </summary>
        public const string DeployDBVersion = "6.2.0.960";

        /// <summary>
        /// Insight database version number
        /// </summary>
        public const string InsightDBVersion = "6.2.0.261";

        /// <summary>
        /// Insight database export version number
        /// </summary>
        public const string InsightExportVersion = "6.2.0.261";

        /// <summary>
        /// MultiTenant database version number
        /// </summary>
        public const string MultiTenantDBVersion = "6.2.0.995";

        /// <summary>
        /// MultiTenant database export version number
        /// </summary>
        public const string MultiTenantExportVersion = "6.0.0.0";


        /// <summary>
        /// Least supported db version
        /// </summary>
        public const string LeastSupportedVersion = "5.0.0";

        private static ILog Logger { get; } = LogManager.GetLogger(typeof(DBVersion));

        /// <summary>
        /// Maps a database type to the version this build requires. EmptyDb has no required version
        /// and yields null, and any unlisted value throws.
        /// </summary>
        public static string GetVersionByType(EDBType dbType)
        {
            switch (dbType)
            {
                case EDBType.RepositoryDb:
                    return RepositoryDBVersion;
                case EDBType.DeployDb:
                    return DeployDBVersion;
                case EDBType.InsightDb:
                    return InsightDBVersion;
                case EDBType.MultiTenantDb:
                    return MultiTenantDBVersion;
                case EDBType.EmptyDb:
                    return null;
                default:
                    throw new ApplicationException("Incorrect Database. Unknown database type.");
            }
        }

        public static bool CompareVersions(ConnectionInformation connectionInformation)
        {
            // A database without INSIGHTTTABLES is rejected as a fault before any version is read.
            if (!ConnectionManager.IsTableExist(connectionInformation, "INSIGHTTTABLES"))
                throw new FaultException<IxbeDorDBExceptionFault>(new IxbeDorDBExceptionFault("Invalid Database, missing InsightTables table"));
            EDBType dbType;
            var dbCurrentVersion = GetCurrentVersion(connectionInformation, out dbType);
            // Version "0" means there is no DatabaseInformation table, so the database counts as
            // not matching instead of being compared.
            if (dbCurrentVersion == VERSION_NUMBER_ZERO)
                return false;
            var version = new Version(dbCurrentVersion);
            // If DBType was missing or unparseable, dbType is still EmptyDb here, GetVersionByType
            // returns null and the Version constructor throws ArgumentNullException.
            var expectedVersion = new Version(GetVersionByType(dbType));
            // Versions 4.0 to 4.2 are refused outright, while 4.3 and later go on to the
            // comparison.
            if (version.Major == 4 && version.Minor < 3)
                throw new NotSupportedDbVersionException($"Incorrect Database version '{version}'. " +
                    "Please update the project {0} by Insight Installation Manager.");
            if (version > expectedVersion)
            {
                // Suggests a client version whose build number is 65000 lower, e.g. 6.2.65972
                // gives 6.2.972. A build below 65000 suggests the database version itself.
                var fixedVersion = version.Build >= 65000
                    ? new Version(version.Major, version.Minor, (version.Build - 65000))
                    : version;
                // exception with version
                throw new NewerDbException($"Incorrect Database version '{version}'. Please use Insight version '{fixedVersion}' or higher.");
            }
            return version == expectedVersion;
        }

        /// <summary>
        /// Throws DbVersionException when the stored version differs from the expected one. The
        /// dbtype argument is used only when the database itself reports EmptyDb.
        /// </summary>
        public static void Check(ConnectionInformation connectionInformation, EDBType dbtype = EDBType.EmptyDb)
        {
            EDBType dbType;
            var dbCurrentVersion = GetCurrentVersion(connectionInformation, out dbType);
            if (dbType == EDBType.EmptyDb && dbtype != EDBType.EmptyDb)
            {
                dbType = dbtype;
            }
            // If both types stay EmptyDb, the expected version is null, so any current version,
            // even "0", fails the check.
            CheckVersion(dbType, dbCurrentVersion);
        }

        public static void CheckVersion(EDBType type, string currentVersion)
        {
            string expectedVersion;
            if (!TestVersion(type, currentVersion, out expectedVersion))
                throw new DbVersionException(type, expectedVersion, currentVersion, IsSupportedVesion(currentVersion));
        }

        /// <summary>
        /// A version is supported only if it parses and is at least 5.0.0. "0" fails
        /// Version.TryParse, which needs at least a major and a minor part, and 4.3.0 fails the
        /// comparison.
        /// </summary>
        private static bool IsSupportedVesion(string currentVersion)
        {
            Version version;
            Version leastSupportedVersion;
            return Version.TryParse(currentVersion, out version) &&
                   Version.TryParse(LeastSupportedVersion, out leastSupportedVersion) &&
                   version >= leastSupportedVersion;
        }

        public static bool TestVersion(EDBType type, string currentVersion)
        {
            string expectedVesion;
            return TestVersion(type, currentVersion, out expectedVesion);
        }

        private static bool TestVersion(EDBType type, string currentVersion, out string expectedVersion)
        {
            expectedVersion = GetVersionByType(type);
            return currentVersion == expectedVersion;
        }

        /// <summary>
        /// Compares against a caller-supplied version and uses GetCurrentVersionByType, which
        /// throws when DBType is missing instead of only logging it.
        /// </summary>
        public static void Check(ConnectionInformation connectionInformation, string expectedVesion)
        {
            EDBType dbType;
            var dbCurrentVersion = GetCurrentVersionByType(connectionInformation, out dbType);
            if (dbCurrentVersion != expectedVesion)
                throw new DbVersionException(dbType, expectedVesion, dbCurrentVersion, IsSupportedVesion(dbCurrentVersion));
        }

        /// <summary>
        /// Reads DBVersion and DBType one property at a time. When DatabaseInformation exists, both
        /// must be present and DBType must name an EDBType member, or an ApplicationException
        /// carrying the connection information is thrown.
        /// </summary>
        public static string GetCurrentVersionByType(ConnectionInformation connectionInformation,
            out EDBType dbType)
        {
            if (ConnectionManager.IsTableExist(connectionInformation, "DatabaseInformation"))
            {
                var version = PropertyManager.GetProperty("DBVersion", connectionInformation);
                if (version == null)
                    throw new ApplicationException(
                        "Metadata db is damaged; Global constants table exists but DBVersion is not present; " +
                        connectionInformation);
                var dbTypeStr = PropertyManager.GetProperty("DBType", connectionInformation);
                // Enum.TryParse is case-sensitive here, so a stored repositorydb would not match
                // RepositoryDb.
                if (dbTypeStr == null || !Enum.TryParse(dbTypeStr, out dbType))
                    throw new ApplicationException(
                        "Metadata db is damaged; Global constants table exists but DBType is not present; " +
                        connectionInformation);
                return version;
            }
            // Without DatabaseInformation the result is EmptyDb with version "0" on both paths.
            // The TBLDOCUMENT probe only decides whether an info line is logged.
            dbType = EDBType.EmptyDb;
            if (ConnectionManager.IsTableExist(connectionInformation, "TBLDOCUMENT"))
            {
                Logger.Info("DatabaseInformation table is absent");
                return VERSION_NUMBER_ZERO;
            }
            return VERSION_NUMBER_ZERO; // wrong db
        }

        /// <summary>Return current DB version.</summary>
        public static string GetCurrentVersion(ConnectionInformation connectionInformation)
        {
            EDBType dbType;
            return GetCurrentVersion(connectionInformation, out dbType);
        }


        /// <summary>Return current DB version and check to valid db version and db type</summary>
        public static string GetCurrentVersion(ConnectionInformation connectionInformation, out EDBType dbType)
        {
            // Preset so that each return, including the logged failures below, leaves dbType
            // assigned.
            dbType = EDBType.EmptyDb;
            if (ConnectionManager.IsTableExist(connectionInformation, "DatabaseInformation"))
            {
                // Loads all properties in one call. Only DBVersion is mandatory; a missing or
                // unknown DBType is logged and leaves dbType as EmptyDb.
                var constants = PropertyManager.GetProperties(connectionInformation);
                if (!constants.ContainsKey("DBVersion"))
                    throw new ApplicationException(
                        "Metadata db is damaged; Global constants table exists but DBVersion is not present; " +
                        connectionInformation);
                var version = constants["DBVersion"];

                try
                {
                    if (constants.ContainsKey("DBType"))
                    {
                        dbType = (EDBType)Enum.Parse(typeof(EDBType), constants["DBType"]);
                        Logger.Info($"Current database type is '{dbType}' and version is '{version}'");
                    }
                    else
                    {
                        Logger.Error($"Invalid type was not found in '{"DatabaseInformation"}' table");
                    }
                }
                catch (ArgumentException)
                {
                    // Enum.Parse throws ArgumentException for a name that is not an EDBType
                    // member, and the version is still returned.
                    Logger.Error($"Invalid database type '{dbType}'; Database version is '{version}'");
                }
                return version;
            }
            // Probe order matters: a database with both tables reports EmptyDb, and only one with
            // INSIGHTUSERS and no INSIGHTTTABLES is typed as InsightDb.
            if (ConnectionManager.IsTableExist(connectionInformation, "INSIGHTTTABLES"))
            {
                Logger.Info("DatabaseInformation table is absent");
                return VERSION_NUMBER_ZERO;
            }
            if (ConnectionManager.IsTableExist(connectionInformation, "INSIGHTUSERS"))
            {
                Logger.Info("DatabaseInformation table is absent");
                dbType = EDBType.InsightDb;
                return VERSION_NUMBER_ZERO;
            }
            // Having none of the probed tables is treated as an empty or corrupted database.
            throw new EmptyDbException();
        }

        /// <summary>Return current DBType</summary>
        public static EDBType GetCurrentDBType(ConnectionInformation connectionInformation)
        {
            EDBType dbType;
            try
            {
                // Any failure, including EmptyDbException, is logged with the secured connection
                // string and mapped to EmptyDb instead of propagating.
                GetCurrentVersion(connectionInformation, out dbType);
            }
            catch (Exception e)
            {
                Logger.Warn("Can`t get dbtype for database: " + connectionInformation.GetSecureString(), e);
                return EDBType.EmptyDb;
            }
            return dbType;
        }
    }
}
