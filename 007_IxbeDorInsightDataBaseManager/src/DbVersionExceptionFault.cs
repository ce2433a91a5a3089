/*
 * Carries the details of a DbVersionException in a data contract. It copies each value into a
 * serializable property, maps the database type to EDataBaseType and can attach a version check
 * result.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataBaseManager
{
    [DataContract]
    public class DbVersionExceptionFault
    {
        private string _expectedVesion;
        private string _currentVersion;
        private string _message;
        private bool _isSupportedVersion;
        private bool _isUnavailableDb;
        private EDataBaseType _dBType;

        public DbVersionExceptionFault(DbVersionException ex, InsightVersionCheckResult insightVersionCheckResult = null)
        {
            _dBType = GetDataBaseType(ex.DbType);
            _message = ex.Message;
            _expectedVesion = ex.ExpectedVesion;
            _currentVersion = ex.CurrentVersion;
            _isSupportedVersion = ex.IsSupportedVersion;
            _isUnavailableDb = ex.IsUnavailableDb;
            // The check result is attached only when IsUpdatePossible(false) returns false; a null
            // result or a true answer leaves the property null.
            if (insightVersionCheckResult?.IsUpdatePossible(false) == false)
                InsightVersionCheckResult = insightVersionCheckResult;
        }

        /// <summary>
        /// Only RepositoryDb has a counterpart; every other type, including DeployDb and InsightDb,
        /// becomes Unknown.
        /// </summary>
        private static EDataBaseType GetDataBaseType(DBCore.EDBType dbType)
        {
            switch (dbType)
            {
                case DBCore.EDBType.RepositoryDb:
                    return EDataBaseType.Repository;
                default:
                    return EDataBaseType.Unknown;
            }
        }

        /// <summary>
        /// Each DataMember property has a public setter, so a deserialized fault is filled through
        /// these properties, because data contract deserialization does not run the constructor.
        /// </summary>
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

        [DataMember]
        public InsightVersionCheckResult InsightVersionCheckResult { get; set; }
    }
}
