using System;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Exception for checking DB version.
    /// </summary>
    [Serializable]
    public class DbVersionException : ApplicationException
    {
        private readonly EDBType _dBType = EDBType.EmptyDb;
        private readonly string _expectedVesion;
        private readonly string _currentVersion;
        private readonly bool _isSupportedVersion;
        private readonly bool _isUnavailableDb;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbVersionException"/> class.
        /// </summary>
        /// <param name="dBType">Database type</param>
        /// <param name="expectedVesion">Expected DB version.</param>
        /// <param name="currentVersion">Current DB version.</param>
        /// <param name="isSupportedVersion">Whether the current version is still supported.</param>
        public DbVersionException(EDBType dBType, string expectedVesion, string currentVersion, bool isSupportedVersion)
            : base(GetErrorMessage(expectedVesion, currentVersion, isSupportedVersion))
        {
            _dBType = dBType;
            _expectedVesion = expectedVesion;
            _currentVersion = currentVersion;
            _isSupportedVersion = isSupportedVersion;
        }

        /// <summary>
        /// Used when the database cannot be reached: only the type is kept, and the version fields
        /// stay null.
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
        /// Gets the error message.
        /// </summary>
        private static string GetErrorMessage(string expectedVesion, string currentVersion, bool isSupportedVersion)
        {
            // A supported version gets an upgrade hint naming the required version; an unsupported
            // one gets only a contact-admin message.
            return isSupportedVersion ?
                $"Version \"{currentVersion}\" is the incorrect database version. Version \"{expectedVesion}\" is required.\nPlease upgrade to version \"{expectedVesion}\" or contact your administrator."
                    : $"Version \"{currentVersion}\" is not supported, please contact your administrator.";
        }

        /// <summary>
        /// DB Type
        /// </summary>
        public EDBType DbType { get { return _dBType; } }

        /// <summary>
        /// Expected version
        /// </summary>
        public string ExpectedVesion { get { return _expectedVesion; } }

        /// <summary>
        /// Current version
        /// </summary>
        public string CurrentVersion { get { return _currentVersion; } }

        public bool IsSupportedVersion { get { return _isSupportedVersion; } }

        public bool IsUnavailableDb { get { return _isUnavailableDb; } }
    }
}
