/*
 * Lists tables and views through ADO.NET GetSchema metadata collections rather than catalog SQL,
 * and reads column definitions from a data reader's schema table. Both public table-name overloads
 * meet in one private method. It gathers the tables and views collections and filters their rows
 * through the overridable AddTables, CanAddTable and CheckTables hooks. When a mask is not found
 * in the metadata, it probes the database directly with a zero-row query. The catalog-query
 * properties and AddEntityColumn throw NotSupportedException, so this class and its subclasses
 * rely on the metadata and reader paths instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;

using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

using log4net;

using EDatabaseType = IxbeDor.Insight.DBCore.EDatabaseType;
using WrapperDbConnection = IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers.WrapperDbConnection;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Default database schema.
    /// </summary>
    public class DefaultDataBaseSchema : BaseSchema
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DefaultDataBaseSchema));

        /// <summary>
        /// Returns no rows but still lets the reader describe every column; {0} receives the
        /// formatted table name, and GetTableColumnsQuery lets subclasses replace this text.
        /// </summary>
        protected const string TableColumnsQuery = "SELECT * FROM {0} WHERE 0 = 1";

        /// <summary>
        /// Gets the query for getting table fields.
        /// </summary>
        protected override string TableFieldsListQuery
        {
            // Reading this throws; column lists are built from reader metadata in GetTableFields
            // instead.
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///     Gets query addition for checking owner for given database.
        /// </summary>
        protected override string OwnerCheckQuery
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///     Gets the query for getting all schemas in database.
        /// </summary>
        protected override string SchemaQuery
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///     Adds the entity column.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="entityTable">The entity table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnType">Type of the column.</param>
        /// <param name="columnLength">Length of the column.</param>
        protected override void AddEntityColumn(IDbTransaction connection, DBTable entityTable, string columnName, string columnType, int columnLength)
        {
            // Columns here are built from provider types in GetTableFields, so this catalog-driven
            // entry point throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Mask-only lookup with a null schema list, which AddTables turns into an empty one. With
        /// no schema entries its filter admits no metadata rows, so a non-empty mask can only
        /// produce a name through the direct probe in TryAddTable.
        /// </summary>
        public override string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return GetDataBaseTableNames(connectionInfo, null, tableMask, transaction);
        }

        /// <summary>
        ///     Gets the names of the tables in the given schemas for
        ///     given connection.
        /// </summary>
        /// <param name="connectionInfo"> Connection information. </param>
        /// <param name="schemas"> Schemas to take tables from. </param>
        /// <param name="getViews"> Whether views are requested. </param>
        /// <param name="transatcion"> The transaction. </param>
        /// <returns>
        ///     Returns tables in given connection.
        /// </returns>
        public override String[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion)
        {
            // Schema-filtered lookup with an empty mask. Every row whose schema is in schemas, or
            // any row when schemas holds DefaultSchemaName, passes the mask test, and the probe
            // never runs because the mask is empty.
            return GetDataBaseTableNames(connectionInfo, schemas, string.Empty, transatcion);
        }

        private string[] GetDataBaseTableNames(ConnectionInformation information, List<string> schemas, string tableMask, IDbTransaction transatcion)
        {
            List<string> tableNames = new List<string>();
            // Generic collection names, kept for any provider other than the two checked below.
            string tablesName = "Tables";
            string viewsName = "Views";

            // Provider names are compared case-sensitively, so only the exact strings oledb and
            // odbc switch to the OleDb or Odbc collection-name constants.
            if (information.ProviderName == "oledb")
            {
                tablesName = OleDbMetaDataCollectionNames.Tables;
                viewsName = OleDbMetaDataCollectionNames.Views;
            }
            else if (information.ProviderName == "odbc")
            {
                tablesName = OdbcMetaDataCollectionNames.Tables;
                viewsName = OdbcMetaDataCollectionNames.Views;
            }

            _logger.Debug("Getting Database Tables using GetSchema...");
            List<DataTable> schemaTables = new List<DataTable>();
            // The connection is always handed back to CloseConnection with the same transaction in
            // the finally block, even when GetSchema throws; row filtering starts only after that.
            IDbConnection connection = GetConnection(information, transatcion);
            try
            {
                DbConnection directConnection = connection as DbConnection;
                WrapperDbConnection wrapper = connection as WrapperDbConnection;
                if (directConnection != null)
                {
                    // Hadoop connections use the overload with an empty restrictions array, while
                    // other providers use the plain call. A failure here is not caught locally and
                    // leaves the method after the connection is closed.
                    schemaTables.Add(information.DatabaseType == EDatabaseType.Hadoop ?
                                     directConnection.GetSchema(tablesName, new string[] { }) : directConnection.GetSchema(tablesName));
                    // Views are optional: if the provider cannot return the views collection, only
                    // a warning is logged and the table names are still returned.
                    try
                    {
                        schemaTables.Add(directConnection.GetSchema(viewsName));
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(string.Format("Can`t get views for database {0} \nException:{1}", connection, ex.Message));
                    }
                }
                else if (wrapper != null)
                {
                    // The wrapper may return null for a collection, so each result is added only
                    // when present.
                    DataTable schema = wrapper.GetSchema(tablesName);
                    if (schema != null)
                    {
                        schemaTables.Add(schema);
                    }

                    try
                    {
                        schema = wrapper.GetSchema(viewsName);
                        if (schema != null)
                        {
                            schemaTables.Add(schema);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(string.Format("Can`t get views for database {0} \nException:{1}", connection, ex.Message));
                    }
                }
            }
            finally
            {
                CloseConnection(connection, transatcion);
            }

            // Rows are filtered into tableNames collection by collection, tables before views, and
            // names already listed are skipped.
            AddTables(schemaTables, schemas, tableNames, tableMask, information);

            // A non-empty mask not already in the list verbatim is checked directly against the
            // database. The comparison uses the full list entry, so an entry dbo.Orders does not
            // count as a match for the mask Orders.
            if (!tableNames.Contains(tableMask) && !String.IsNullOrEmpty(tableMask))
            {
                TryAddTable(information, tableMask, tableNames, transatcion);
            }

            return tableNames.ToArray();
        }

        /// <summary>
        /// Builds each row's name as schema.table, or the plain table name when the schema column
        /// is absent or blank. The row is added only when CanAddTable accepts it, its schema
        /// matches an entry of schemas ignoring case or schemas contains DefaultSchemaName, the
        /// name is not yet listed, and the mask is empty or CheckMask passes.
        /// </summary>
        protected virtual void AddTables(List<DataTable> tables, List<string> schemas, List<string> tableNames, string tableMask, ConnectionInformation connectionInfo)
        {
            if (schemas == null)
            {
                schemas = new List<string>();
            }

            foreach (var tablesSchema in tables)
            {
                foreach (DataRow row in tablesSchema.Rows)
                {
                    // GetSchemaColumnName returns an empty string when the collection has no
                    // schema column, and in that case names stay unqualified.
                    string schemaColumnName = GetSchemaColumnName(tablesSchema);
                    string tableSchema = string.Empty;
                    if (schemaColumnName != string.Empty)
                    {
                        tableSchema = row[schemaColumnName].ToString().Trim(' ');
                    }

                    string tableName = row["TABLE_NAME"].ToString().Trim(' ');
                    if (!string.IsNullOrEmpty(tableSchema))
                    {
                        // Example: a schema value dbo and a TABLE_NAME of " Orders " give
                        // dbo.Orders once spaces are trimmed.
                        tableName = string.Format("{0}.{1}", tableSchema, tableName);
                    }

                    // The mask is tested against the bare table name, not the qualified one, so
                    // the mask Ord* accepts dbo.Orders.
                    if (CanAddTable(row) &&
                        (!String.IsNullOrEmpty(schemas.Find(s => s.Equals(tableSchema, StringComparison.CurrentCultureIgnoreCase)))
                         || schemas.Contains(DefaultSchemaName))
                         && !tableNames.Contains(tableName)
                         && (String.IsNullOrEmpty(tableMask) || CheckMask(row["TABLE_NAME"].ToString().Trim(' '), tableMask)))
                    {
                        tableNames.Add(tableName);
                    }
                }
            }

            // Post-filter hook run once over the finished list. The default does nothing, while
            // ExcelSchema removes a name ending in $ when the same name without $ appeared
            // earlier.
            CheckTables(tableNames);
        }

        /// <summary>
        /// Per-row veto hook; the default accepts every row.
        /// </summary>
        protected virtual bool CanAddTable(DataRow row)
        {
            return true;
        }

        protected virtual void CheckTables(List<string> names)
        {
            // no-op.
        }

        /// <summary>
        /// Probes one table by running the zero-row column query against it. If the statement
        /// executes, the escaped mask is added as a table name; any error, including a missing
        /// table, is logged and leaves the list unchanged.
        /// </summary>
        private void TryAddTable(ConnectionInformation connectionInfo, string tableMask, ICollection<string> tableNames, IDbTransaction transatcion)
        {
            try
            {
                tableMask = EscapeName(tableMask);
                string tabName = QueryTemplateLoader.Instance.QueryTemplate(connectionInfo.DatabaseTypeName).GetFormattedTableName(new ExternalQueryTemplateValue(connectionInfo, tableMask, null, null, false));
                string queryAfterRemove = String.Format(TableColumnsQuery, tabName);
                // The reader is opened only to prove that the statement runs and is disposed at
                // once; no rows are read.
                using (SqlDirectQueryExecutor.ExecuteReader(connectionInfo, queryAfterRemove, transatcion))
                {
                }
                tableNames.Add(tableMask);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not execute query.", ex);
            }
        }

        /// <summary>
        /// Matches a bare table name against a mask, ignoring case. An empty mask never matches,
        /// and a trailing * means a prefix match; any other mask must equal the whole name, with a
        /// * elsewhere taken literally. ORD* matches orders and ORDER_LINES, and a lone * matches
        /// every name because the empty prefix is found at index 0.
        /// </summary>
        protected bool CheckMask(string tableName, string tableMask)
        {
            if (tableMask == string.Empty)
            {
                return false;
            }

            if (tableMask[tableMask.Length - 1] == '*')
            {
                return tableName.IndexOf(
                    tableMask.Substring(0, tableMask.Length - 1),
                    StringComparison.CurrentCultureIgnoreCase) == 0;
            }

            return tableName.ToUpper() == tableMask.ToUpper();
        }

        /// <summary>
        ///     Gets the table with its fields for given connection.
        /// </summary>
        /// <param name="connectionInfo"> Connection information. </param>
        /// <param name="tableName"> Table name  </param>
        /// <param name="transaction"> The transaction. </param>
        /// <param name="owner">Owner query addition.</param>
        public override DBTable GetTableFields(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction, string owner = null)
        {
            // Columns are added to the new table in place by the protected overload. After a
            // failure the table comes back with whatever columns were read before the error.
            DBTable entityTable = new DBTable(tableName);

            GetTableFields(connectionInfo, transaction, entityTable);

            return entityTable;
        }

        /// <summary>
        ///     Fills the entity table with the columns read from the
        ///     table schema for given connection.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="entityTable">The entity table.</param>
        protected virtual void GetTableFields(ConnectionInformation connectionInfo, IDbTransaction connection, DBTable entityTable)
        {
            try
            {
                // The entity name is passed through EscapeName and then formatted by the query
                // template chosen by the connection's DatabaseTypeName.
                string table = QueryTemplateLoader.Instance.QueryTemplate(connectionInfo.DatabaseTypeName).GetFormattedTableName(new ExternalQueryTemplateValue(connectionInfo, EscapeName(entityTable.Name), null, null, true));

                IDataReader reader = null;

                string query = string.Format(GetTableColumnsQuery(), table);

                // If the zero-row query fails, a plain SELECT * on the same table is tried. A
                // failure there falls to the outer catch, which logs the error and leaves
                // entityTable without columns.
                try
                {
                    reader = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, query, connection);
                }
                catch (Exception exception)
                {
                    _logger.Warn("Could not get table fields, try another query.", exception);

                    if (reader != null)
                    {
                        reader.Dispose();
                    }

                    query = string.Format("SELECT * FROM {0}", table);

                    reader = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, query, connection);
                }

                // Each schema-table row describes one result column. The provider's
                // GetColumnTypeName turns the numeric ProviderType into the column's type name.
                DataTable schema = reader.GetSchemaTable();

                if (schema != null)
                {
                    foreach (DataRow column in schema.Rows)
                    {
                        string columnName = column["ColumnName"].ToString().Trim(' ');
                        string columnSize = column["ColumnSize"].ToString().Trim(' ');
                        // A ColumnSize or ProviderType that is not numeric text makes
                        // Convert.ToInt32 throw, ending the loop through the outer catch with only
                        // the earlier columns added.
                        int providerType = Convert.ToInt32(column["ProviderType"].ToString().Trim(' '));

                        DBColumn myColumn = new DBColumn(
                            columnName,
                            connectionInfo,
                            providerType,
                            ConnectionManager.GetProvider(connectionInfo).GetColumnTypeName(providerType),
                            Convert.ToInt32(columnSize));

                        entityTable.Columns.Add(myColumn);
                    }
                }

                reader.Close();
            }
            catch (Exception exception)
            {
                _logger.Error("Could not get table fields", exception);
            }
        }

        /// <summary>
        /// Overridable probe text; a replacement must keep one {0} placeholder for the formatted
        /// table name.
        /// </summary>
        protected virtual string GetTableColumnsQuery()
        {
            return TableColumnsQuery;
        }
    }
}
