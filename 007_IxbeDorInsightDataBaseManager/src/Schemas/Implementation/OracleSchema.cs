/*
 * Gives the Schema base class the Oracle SQL texts it asks for through its overrides and turns
 * each column row into a DBColumn with a mapped DbType. The list and schema queries read the
 * ALL_TABLES, ALL_VIEWS and ALL_TAB_COLUMNS dictionary views. The texts containing {0} are format
 * strings, so whatever fills them is inserted into the SQL as literal text.
 */
using System.Data;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Schema of an Oracle database, read from the ALL_* dictionary views; the owner defaults to
    /// the connecting user.
    /// </summary>
    public class OracleSchema : Schema
    {
        private const string _tableListQuery = @"SELECT OWNER, TABLE_NAME FROM ALL_TABLES ORDER BY TABLE_NAME";

        private const string _viewListQuery = @"SELECT OWNER, VIEW_NAME FROM ALL_VIEWS ORDER BY VIEW_NAME";

        /// <summary>
        /// {0} becomes a LIKE pattern, so % and _ in it act as wildcards. Unlike the full list
        /// queries, the mask queries have no ORDER BY.
        /// </summary>
        private const string _tableListMaskQuery = @"SELECT OWNER, TABLE_NAME FROM ALL_TABLES WHERE TABLE_NAME LIKE '{0}'";

        private const string _viewListMaskQuery = @"SELECT OWNER, VIEW_NAME FROM ALL_VIEWS WHERE VIEW_NAME LIKE '{0}'";

        /// <summary>
        /// Appended after a WHERE clause, which is why it starts with AND; {0} is the owner name.
        /// </summary>
        private const string _ownerCheckTableQueryAddition = @" AND OWNER = '{0}'";

        /// <summary>
        /// Name, type and length of each column; {0} is the table name.
        /// </summary>
        private const string _tableFieldListQuery = @"SELECT COLUMN_NAME, DATA_TYPE, DATA_LENGTH FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = '{0}'";

        private const string _ownerCheckQuery = @" AND OWNER = '{0}'";

        /// <summary>
        /// Owners are taken from tables only, so an owner that has views but no tables is not
        /// listed.
        /// </summary>
        private const string _schemaListQuery = @"SELECT DISTINCT OWNER FROM ALL_TABLES ORDER BY OWNER";

        protected override string TableListQuery => _tableListQuery;

        protected override string ViewListQuery => _viewListQuery;

        protected override string TableListMaskQuery => _tableListMaskQuery;

        protected override string ViewListMaskQuery => _viewListMaskQuery;

        protected override string OwnerCheckTableQueryAddition => _ownerCheckTableQueryAddition;

        protected override string TableFieldsListQuery => _tableFieldListQuery;

        protected override string OwnerCheckQuery => _ownerCheckQuery;

        protected override string SchemaQuery => _schemaListQuery;

        protected override string GetOwnerFromConnection(ConnectionInformation information)
        {
            // The owner is worked out from the connection by ConnectionManager and not from Oracle
            // itself.
            return ConnectionManager.GetOwnerFromConnection(information);
        }

        protected override void AddEntityColumn(IDbTransaction transaction, DBTable entityTable, string columnName, string columnType, int columnLength)
        {
            // Both the raw Oracle type name and its mapped DbType are kept. The length is
            // DATA_LENGTH, which Oracle reports in bytes.
            entityTable.Columns.Add(new DBColumn(columnName, GetDbType(columnType), columnType, columnLength));
        }

        /// <summary>
        /// Maps an Oracle type name to a DbType; unlisted names are read as strings.
        /// </summary>
        private static DbType GetDbType(string typeName)
        {
            // Matching is exact and case-sensitive. For example, "VARCHAR2" maps to AnsiString,
            // while "NVARCHAR2" is not listed and falls to the default, String.
            switch (typeName)
            {
                // NUMBER maps to Decimal even when the column holds only whole numbers, because
                // its precision is not looked at.
                case "NUMBER":
                case "FLOAT":
                    return DbType.Decimal;
                case "BINARY_FLOAT":
                    return DbType.Single;
                case "BINARY_DOUBLE":
                    return DbType.Double;
                case "DATE":
                    return DbType.DateTime;
                case "BLOB":
                case "RAW":
                case "LONG RAW":
                    return DbType.Binary;
                case "CHAR":
                    return DbType.AnsiStringFixedLength;
                case "NCHAR":
                    return DbType.StringFixedLength;
                case "VARCHAR2":
                case "CLOB":
                case "LONG":
                    return DbType.AnsiString;
                default:
                    // Timestamp names carry a suffix, as in "TIMESTAMP(6) WITH TIME ZONE", so they
                    // are matched by prefix and not by a case label.
                    return typeName != null && typeName.StartsWith("TIMESTAMP") ? DbType.DateTime : DbType.String;
            }
        }
    }
}
