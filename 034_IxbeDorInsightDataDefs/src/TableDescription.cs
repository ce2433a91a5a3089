/*
 * Identifies a table by name, with local and global temporary flags, and turns itself into a
 * SqlTable to resolve the database-specific name for a connection.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class TableDescription
    {
        private string _tableName;
        private bool _isLocalTemporary;
        private bool _isGlobalTemporary;

        public TableDescription()
        {
        }

        public TableDescription(string tableName)
        {
            _tableName = tableName;
        }

        [DataMember]
        public string TableName
        {
            get => _tableName;
            set => _tableName = value;
        }

        [DataMember]
        public bool IsLocalTemporary
        {
            get => _isLocalTemporary;
            set => _isLocalTemporary = value;
        }

        [DataMember]
        public bool IsGlobalTemporary
        {
            get => _isGlobalTemporary;
            set => _isGlobalTemporary = value;
        }

        protected bool Equals(TableDescription other)
        {
            // Equality and hashing use only the name, compared ordinally and case-sensitively. The
            // temporary flags are ignored, so two descriptions that differ only in those flags are
            // equal. Two null names are equal and hash to 0.
            return string.Equals(_tableName, other._tableName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires an exact type match, so a derived instance never equals a base instance
            // with the same name.
            if (obj.GetType() != GetType())
                return false;
            return Equals((TableDescription)obj);
        }

        public override int GetHashCode()
        {
            return _tableName?.GetHashCode() ?? 0;
        }

        public string GetDBTableName(ConnectionInformation connection)
        {
            // Builds a new SqlTable and asks it for its name under a query environment built from
            // the given connection.
            return GetSqlTable().GetTableName(new SqlQueryEnvironment(connection, false));
        }

        public SqlTable GetSqlTable()
        {
            return new SqlTable(_tableName, (string)null)
            {
                IsGlobalTemporaryTable = IsGlobalTemporary,
                IsLocalTemporaryTable = IsLocalTemporary
            };
        }
    }
}
