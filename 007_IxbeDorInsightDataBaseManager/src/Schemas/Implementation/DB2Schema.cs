using System;
using System.Data;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    ///     Schema for DB2 database.
    /// </summary>
    public class DB2Schema : Schema
    {
        private const string _tableListQuery = @"SELECT CREATOR, NAME FROM SYSIBM.SYSTABLES ORDER BY NAME";

        private const string _viewListQuery = @"SELECT CREATOR, NAME FROM SYSIBM.SYSVIEWS ORDER BY NAME";

        /// <summary>
        /// The {0} placeholder takes the table name as a quoted literal; OwnerCheckQueryAddition
        /// can be appended to narrow it to one creator.
        /// </summary>
        private const string _tableFieldListQuery = @"SELECT NAME, COLTYPE FROM SYSIBM.SYSCOLUMNS WHERE TBNAME = '{0}'";

        /// <summary>
        /// SYSCOLUMNS identifies the owning table's creator by TBCREATOR, so this filter applies to
        /// the field query.
        /// </summary>
        private const string _ownerCheckQueryAddition = @" AND TBCREATOR = '{0}'";

        /// <summary>
        /// SYSTABLES and SYSVIEWS name the owner CREATOR, so table-list queries need this separate
        /// addition.
        /// </summary>
        private const string _ownerCheckTableQueryAddition = @" AND CREATOR = '{0}'";

        private const string _tableListMaskQuery = @"SELECT CREATOR, NAME FROM SYSIBM.SYSTABLES WHERE NAME LIKE '{0}'";

        private const string _viewListMaskQuery = @"SELECT CREATOR, NAME FROM SYSIBM.SYSVIEWS WHERE NAME LIKE '{0}'";

        private const string SchemaListQuery = "SELECT DISTINCT CREATOR FROM SYSIBM.SYSTABLES ORDER BY CREATOR";

        /// <summary>
        ///     Gets table list query.
        /// </summary>
        protected override string TableListQuery
        {
            get { return _tableListQuery; }
        }

        /// <summary>
        ///     Gets table mask list query.
        /// </summary>
        protected override string TableListMaskQuery
        {
            get { return _tableListMaskQuery; }
        }

        /// <summary>
        ///     Gets view list query.
        /// </summary>
        protected override string ViewListQuery
        {
            get { return _viewListQuery; }
        }

        protected override string OwnerCheckTableQueryAddition
        {
            get { return _ownerCheckTableQueryAddition; }
        }

        /// <summary>
        ///     Gets query addition for checking owner for given database.
        /// </summary>
        protected virtual string OwnerCheckQueryAddition
        {
            get
            {
                return _ownerCheckQueryAddition;
            }
        }

        /// <summary>
        ///     Gets view list mask query.
        /// </summary>
        protected override string ViewListMaskQuery
        {
            get { return _viewListMaskQuery; }
        }

        /// <summary>
        ///     Gets table fields list query.
        /// </summary>
        protected override string TableFieldsListQuery
        {
            get { return _tableFieldListQuery; }
        }

        /// <summary>
        ///     Gets query addition for checking owner for given database.
        /// </summary>
        protected override string OwnerCheckQuery
        {
            get
            {
                return OwnerCheckQueryAddition;
            }
        }

        /// <summary>
        /// Gets the query for table schemas.
        /// </summary>
        protected override string SchemaQuery
        {
            get
            {
                return SchemaListQuery;
            }
        }

        /// <summary>
        /// Adds the entity column.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="entityTable">The entity table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnType">Type of the column.</param>
        /// <param name="columnLength">Length of the column.</param>
        protected override void AddEntityColumn(IDbTransaction connection, DBTable entityTable, string columnName, string columnType, int columnLength)
        {
            // The catalog type name is the type representation, and the type is mapped from it.
            DBColumn column = new DBColumn(columnName, GetDbType(columnType), columnType, columnLength);
            entityTable.Columns.Add(column);
        }

        /// <summary>
        /// Maps a catalog type name to a DbType. Matching is exact and case-sensitive, and any
        /// unlisted name falls back to AnsiStringFixedLength.
        /// </summary>
        private static DbType GetDbType(string typeName)
        {
            switch (typeName)
            {
                case "BIGINT":
                    return DbType.Int64;
                // Large-object and graphic types are all exposed as binary.
                case "DBCLOB":
                case "BLOB":
                case "CLOB":
                case "GRAPHIC":
                case "LONG VARGRAPHIC":
                case "VARGRAPHIC":
                    return DbType.Binary;
                case "CHARACTER":
                    return DbType.AnsiStringFixedLength;
                case "DATE":
                    return DbType.Date;
                case "DECIMAL":
                    return DbType.Decimal;
                case "DOUBLE":
                    return DbType.Double;
                case "INTEGER":
                    return DbType.Int32;
                case "LONG VARCHAR":
                    return DbType.String;
                // REAL is mapped to Decimal, not Single.
                case "REAL":
                    return DbType.Decimal;
                case "SMALLINT":
                    return DbType.Int16;
                case "TIME":
                // TIMESTAMP also maps to Time, so the date part is not reflected in the DbType.
                case "TIMESTAMP":
                    return DbType.Time;
                case "VARCHAR":
                case "XML":
                    return DbType.String;
                default:
                    return DbType.AnsiStringFixedLength;
            }
        }
    }
}
