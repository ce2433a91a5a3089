/*
 * Reads MySQL metadata from INFORMATION_SCHEMA. Table lookups by mask become a LIKE query with an
 * optional schema filter, schema names come from SCHEMATA, and column definitions are read row by
 * row. Each column's MySQL type name is mapped to a DbType, or for geometry to a Udt column. Names
 * are first escaped by doubling backticks, and values placed inside quoted SQL literals are then
 * escaped by EscapeLiteral.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

using log4net;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// MySql specific schema.
    /// </summary>
    public class MySql5Schema : DefaultDataBaseSchema
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MySql5Schema));

        /// <summary>
        /// Appended after the mask query's WHERE clause, so it narrows the match to one schema.
        /// </summary>
        private const string OwnerCheckQueryAddition = " AND TABLE_SCHEMA = '{0}'";

        private const string SchemasListQuery = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA";

        private const string TableListMaskQuery = "SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE '{0}'";
        
        /// <summary>
        /// Placeholders take the schema, then the table; GetTableFields reads the four selected
        /// columns by position.
        /// </summary>
        private const string TableFieldListQuery = " SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_SCALE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = '{0}' AND TABLE_NAME = '{1}'";

        /// <summary>
        /// Gets the query for getting all schemas in database.
        /// </summary>
        protected override string SchemaQuery
        {
            get
            {
                return SchemasListQuery;
            }
        }

        /// <summary>
        /// Gets the names of database tables.
        /// </summary>
        /// <param name="tableMask">The table mask.</param>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        public override string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, System.Data.IDbTransaction transaction)
        {
            //To use wildcard
            tableMask = tableMask.Replace('*', '%');

            // ParseTableName's result becomes the mask and its out value the schema name. Both are
            // backtick-escaped here and quote- and backslash-escaped when formatted below.
            // Example: the mask ord* has become ord%, giving TABLE_NAME LIKE 'ord%'.
            string schemaName;
            tableMask = EscapeName(DBManager.ParseTableName(connectionInfo, tableMask, out schemaName));
            schemaName = EscapeName(schemaName);

            //Gets the tables for given table mask.
            string query = string.Format(TableListMaskQuery, EscapeLiteral(tableMask));

            // With no schema part, tables matching the mask in any schema are returned.
            if (schemaName != string.Empty)
            {
                query += string.Format(OwnerCheckQueryAddition, EscapeLiteral(schemaName));
            }

            // Hands the finished SQL text, with no schema list, to the inherited query-based
            // overload.
            return this.GetDataBaseTableNames(connectionInfo, query, null, transaction);
        }

        /// <summary>
        /// Gets the database schemas.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        public override string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return GetSchemas(connectionInfo, transaction);
        }

        /// <summary>
        /// Prefers TABLE_CAT when the metadata collection has it, so names listed through GetSchema
        /// are qualified with the catalog value; otherwise the base choice applies.
        /// </summary>
        protected override string GetSchemaColumnName(System.Data.DataTable tablesSchema)
        {
            string cat = "TABLE_CAT";
            if (tablesSchema.Columns.Contains(cat))
            {
                return cat;
            }

            return base.GetSchemaColumnName(tablesSchema);
        }

        /// <summary>
        /// Columns come from an INFORMATION_SCHEMA query rather than reader metadata. The schema is
        /// the entity name's parsed Schema, or DBManager.GetBaseName for the connection when that
        /// is empty. Any error is logged and leaves entityTable with the columns added so far.
        /// </summary>
        protected override void GetTableFields(ConnectionInformation connectionInfo, IDbTransaction connection, DBTable entityTable)
        {
            try
            {
                var externalValue = new ExternalQueryTemplateValue(connectionInfo, entityTable.Name, null, null, false);
                string tableName = externalValue.Table;
                string schema = externalValue.Schema;

                if (string.IsNullOrEmpty(schema))
                {
                    schema = DBManager.GetBaseName(connectionInfo);
                }

                string query = string.Format(TableFieldListQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
                
                using (var reader = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, query, connection))
                {
                    while (reader.Read())
                    {
                        string columnName = reader.GetString(0).Trim(' ');
                        string typeName = reader.GetString(1).Trim(' ');
                        object lengthObject = reader.GetValue(2);
                        // CHARACTER_MAXIMUM_LENGTH is NULL for non-character types, giving 0. A
                        // value above int.MaxValue, such as 4294967295, becomes -1.
                        long int64Length = lengthObject != DBNull.Value ? long.Parse(lengthObject.ToString()) : 0;
                        int length = int64Length > int.MaxValue ? -1 : (int)int64Length;
                        object scaleObject = reader.GetValue(3);
                        int scale = scaleObject != DBNull.Value ? Convert.ToInt32(scaleObject)  : 0;

                        string typeRepresentation;
                        SqlDbType? sqlDbType;
                        // Only GEOMETRY sets sqlDbType or typeRepresentation. Every other type
                        // takes the DbType name as its representation, so INT gives Int32.
                        DbType type = this.GetDbType(typeName, length, scale, out typeRepresentation, out sqlDbType);

                        if (typeRepresentation == null)
                        {
                            typeRepresentation = type.ToString();
                        }

                        // Long strings become Xml: VARCHAR(40000) has length 40000, which is at
                        // least 32767. A length mapped to -1 above stays String.
                        if (type == DbType.String && length >= short.MaxValue)
                        {
                            type = DbType.Xml;
                        }

                        // A set sqlDbType selects the SqlDbType constructor, so a geometry column
                        // is created as Udt with the representation geometry.
                        DBColumn column = sqlDbType != null ? new DBColumn(columnName, sqlDbType.Value, typeRepresentation, length)
                                                            : new DBColumn(columnName, type, typeRepresentation, length);

                        entityTable.Columns.Add(column);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Could not get table fields", exception);
            }
        }

        /// <summary>
        /// Maps a MySQL DATA_TYPE name, compared upper-cased, to a DbType; both out values start as
        /// null. Names not listed, such as FLOAT or DATE, are logged as errors and mapped to
        /// AnsiString.
        /// </summary>
        private DbType GetDbType(string typeName, int columnLength, int scale, out string typeRepresentation, out SqlDbType? sqlDbType)
        {
            typeRepresentation = null;
            sqlDbType = null;

            switch (typeName.ToUpper())
            {
                case "BIGINT":
                    return DbType.Int64;
                case "BIT":
                    return DbType.Boolean;
                case "BLOB":
                    return DbType.Binary;
                case "CHAR":
                    return DbType.String;
                case "DATETIME":
                    return DbType.DateTime;
                case "DECIMAL":
                    return DbType.Decimal;
                case "DOUBLE":
                    return DbType.Double;
                case "ENUM":
                    return DbType.Int32;
                case "GEOMETRY":
                    typeRepresentation = "geometry";
                    sqlDbType = SqlDbType.Udt;
                    return DbType.Object;
                case "INT":
                    return DbType.Int32;
                case "LONGBLOB":
                    return DbType.Binary;
                case "LONGTEXT":
                    return DbType.String;
                case "MEDIUMTEXT":
                    return DbType.Xml;
                case "SMALLINT":
                    return DbType.Int16;
                case "TEXT":
                    return DbType.Xml;
                case "TIME":
                    return DbType.String;
                case "TIMESTAMP":
                    return DbType.DateTime;
                case "TINYINT":
                    return DbType.Boolean;
                case "VARCHAR":
                    return DbType.String;
                default:
                    _logger.Error(string.Format("Can`t recognize data type {0}", typeName));
                    return DbType.AnsiString; //Using this by default
            }
        }

        /// <summary>
        /// Doubles each backtick, so a`b becomes a``b for use inside backtick quoting.
        /// </summary>
        protected override string EscapeName(string name)
        {
            return name.Replace("`", "``");
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a '...' literal, so O'Neil becomes
        /// O''Neil; null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Takes the type as a DbType member name, ignoring case. DOUBLE maps straight to Double,
        /// and anything else goes through Enum.Parse, so int32 gives Int32. A name that is not a
        /// DbType member throws ArgumentException to the caller.
        /// </summary>
        protected override void AddEntityColumn(IDbTransaction transaction, DBTable entityTable, string columnName, string columnType, int columnLength)
        {
            DBColumn column;
            if (columnType.ToUpper() == "DOUBLE")
            {
                column = new DBColumn(columnName, DbType.Double, columnType, columnLength);
            }
            else
            {
                column = new DBColumn(columnName, (DbType)Enum.Parse(typeof(DbType), columnType, true), columnType, columnLength);
            }

            entityTable.Columns.Add(column);
        }

        /// <summary>
        /// Returns the names of geometry columns in tableName, with connectionInfo.DatabaseName as
        /// the schema, using bound parameters rather than formatted literals. With no transaction,
        /// a null connection is passed. Any error is logged and yields an empty set, as does a
        /// table with no geometry columns.
        /// </summary>
        public HashSet<string> GetGeometryColumnNames(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction = null)
        {
            try
            {
                string query = "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @schemaName AND TABLE_NAME=@tableName AND DATA_TYPE='geometry'";
                List<SqlParam> parameters = new List<SqlParam>();
                SqlParam schemaParam = new SqlParam("schemaName", connectionInfo.DatabaseName, DbType.String);
                parameters.Add(schemaParam);
                SqlParam tableParam = new SqlParam("tableName", tableName, DbType.String);
                parameters.Add(tableParam);
                using (var reader = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, query, transaction == null ? null : transaction.Connection, transaction, parameters))
                {
                    HashSet<string> retVal = new HashSet<string>();
                    while (reader.Read())
                    {
                        retVal.Add(reader.GetString(0));
                    }
                    return retVal;
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Could not get table fields", exception);
            }
            return new HashSet<string>();
        }
    }
}
