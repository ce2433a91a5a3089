/*
 * Reads metadata from external data sources: it tests connections, reports database size and
 * schema names, counts and lists tables, and turns table metadata into DataSourceTable and
 * DataSourceField records. Each public query first asks ConnectionManager for a schema object for
 * the connection, then branches. Schemas implementing INotSQLSchema hand back all their tables at
 * once through GetMetaData, while the others are queried by name mask or by schema list.
 * Conversion splits by database type into web-service methods, OLAP/SapBW tables whose nested
 * column lists are walked recursively, and relational tables mapped column by column. The three
 * table-listing methods log failures and return an empty or partial result, whereas GetTableFields
 * and GetTable let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.Sap;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Records;
using log4net;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /*
     * The class provides access to external data sources
     */
    public class DirectDataAccessService : IDataAccessService, IConnectionTestProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DirectDataAccessService));

        //check connection if it is possible to make connection then close it.
        public string TestConnection(ConnectionInformation connectionInfo, bool debug = true)
        {
            // Returns null when the connection opens and the error text otherwise, so callers test
            // the result for null instead of catching.
            try
            {
                using (var connection = ConnectionManager.GetDBConnection(connectionInfo))
                {
                    ConnectionManager.OpenConnection(connection, connectionInfo);
                    // The using block still disposes the connection if OpenConnection throws, so a
                    // failed test leaves no open connection.
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                string error = e.Message;
     
                var iError = e as IErrorMessageForClientProvider;

                // The client-facing text replaces the raw message only when debug is false and the
                // exception implements the provider interface; with the default debug = true the
                // raw exception message is returned.
                if (!debug && iError != null)
                {
                    error = iError.GetErrorMessageForClient();
                }

                return error;
            }
            return null;
        }

        public long GetDatabaseSize(ConnectionInformation information)
        {
            return ConnectionManager.GetDatabaseSize(information);
        }

        public string[] GetSchemas(ConnectionInformation information)
        {
            return ConnectionManager.GetSchema(information).GetDataBaseSchemas(information);
        }

        //get table count of external database
        public int GetTablesCount(ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true)
        {
            // Stays 0 when the lookup throws, so a failure reads the same as an empty database and
            // shows only in the log.
            int cnt = 0;
            try
            {
                IDataBaseSchema dbSchema = ConnectionManager.GetSchema(connectionInfo);

                // This branch ignores tableMask, schemas and useView, and counts only tables that
                // ConvertToRecord could convert, so the count matches what GetTableRecords returns
                // for such sources.
                if (dbSchema is INotSQLSchema)
                {
                    var dbSchemaNotSql = dbSchema as INotSQLSchema;
                    cnt = ConvertToRecord(dbSchemaNotSql.GetMetaData(connectionInfo), connectionInfo.DatabaseType).Count;
                }
                else if (!string.IsNullOrEmpty(tableMask))
                {
                    // When a mask is given, schemas and useView are not passed on, and the array
                    // length is taken as returned, without the Distinct that GetTableNames
                    // applies.
                    cnt = dbSchema.GetDataBaseTableNames(tableMask, connectionInfo).Length;
                }
                else
                {
                    cnt = dbSchema.GetDataBaseTableNames(connectionInfo, schemas.ToList(), useView).Length;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't get tables count from external DB", e);
            }

            return cnt;
        }

        //get records of external database for storing
        public List<DataSourceTable> GetTableRecords(ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true)
        {
            // Returned as is if an exception interrupts the loop, so the caller may get the tables
            // added so far, unsorted.
            List<DataSourceTable> recordTables = new List<DataSourceTable>();

            // Tracks names already added so that a table name repeated across schemas is kept only
            // once, from its first occurrence.
            HashSet<string> tableNames = new HashSet<string>();

            try
            {
                IDataBaseSchema dbSchema = ConnectionManager.GetSchema(connectionInfo);

                if (dbSchema is INotSQLSchema)
                {
                    var dbSchemaNotSql = dbSchema as INotSQLSchema;
                    // The non-SQL path takes every converted table with no mask filtering and no
                    // name deduplication.
                    recordTables = ConvertToRecord(dbSchemaNotSql.GetMetaData(connectionInfo), connectionInfo.DatabaseType);
                }
                else
                {
                    List<DBTable> tableInfo;

                    if (!string.IsNullOrEmpty(tableMask))
                    {
                        // The mask is a case-sensitive substring test applied after all tables of
                        // the schemas are fetched, so "ord" keeps "orders" but drops "Orders".
                        tableInfo = dbSchema.GetTables(connectionInfo, schemas, useView: useView).Where(table => table.Name.Contains(tableMask)).ToList();
                    }
                    else
                    {
                        tableInfo = dbSchema.GetTables(connectionInfo, schemas, useView: useView);
                    }

                    foreach (var dbTable in tableInfo)
                    {
                        var recordTable = ConvertToRecord(connectionInfo.DatabaseType, dbTable);
                        // A null result means conversion failed and was already logged as a
                        // warning, so the table is silently omitted.
                        if (recordTable != null && !tableNames.Contains(recordTable.Name))
                        {
                            recordTables.Add(recordTable);
                            tableNames.Add(recordTable.Name);
                        }
                    }
                }
                // Both paths end sorted by RecordComparer, so the order does not depend on the
                // order in which the schema returned the tables.
                recordTables.Sort(new RecordComparer());
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't get tables from external DB", e);
            }

            return recordTables;
        }

        public GetTableNameResponce GetTableNames(ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true)
        {
            // Starts as an empty array, so a failure before any lookup yields a response with no
            // names.
            string[] tableNames = new string[0];

            try
            {
                IDataBaseSchema dbSchema = ConnectionManager.GetSchema(connectionInfo);

                if (dbSchema is INotSQLSchema)
                {
                    // Names are deduplicated and ordered with the default string comparer before
                    // being wrapped.
                    tableNames = (dbSchema as INotSQLSchema).GetMetaData(connectionInfo).Select(t=>t.Name).Distinct().OrderBy(n=>n).ToArray();
                    // Only this branch passes the connection's extra objects; with AdditionObject
                    // null both become null, otherwise it must hold at least two elements.
                    return new GetTableNameResponce(tableNames, connectionInfo.AdditionObject?[0], connectionInfo.AdditionObject?[1], connectionInfo.AutorizationAdditionObject);
                }

                if (!string.IsNullOrEmpty(tableMask))
                {
                    tableNames = dbSchema.GetDataBaseTableNames(tableMask, connectionInfo);
                }
                else
                {
                    tableNames = dbSchema.GetDataBaseTableNames(connectionInfo, schemas.ToList(), useView);
                }

                // The SQL path gets the same Distinct and ordering, so ["b","a","b"] becomes
                // ["a","b"].
                return new GetTableNameResponce(tableNames.Distinct().OrderBy(n => n).ToArray());
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't get tables from external DB", e);
            }

            // Reached only after an exception; it wraps tableNames as it stood then and carries no
            // extra objects.
            return new GetTableNameResponce(tableNames);
        }

        private List<DataSourceTable> ConvertToRecord(List<DBTable> getMetaData, EDatabaseType databaseType)
        {
            // Failed conversions come back as null and are filtered out, so the result can be
            // shorter than the metadata list.
            return getMetaData.Select(table => ConvertToRecord(databaseType, table)).Where(table => table != null).ToList();
        }

        /// <summary>
        /// Any exception here, including a cast failure when the table is not the subtype its
        /// database type implies, is logged and turned into a null result.
        /// </summary>
        private DataSourceTable ConvertToRecord(EDatabaseType databaseType, DBTable table)
        {
            try
            {
                if (databaseType == EDatabaseType.WS)
                {
                    // Web-service tables must be WSDBTable instances, otherwise the cast throws
                    // and the table is dropped.
                    return new DataSourceWSMethod((WSDBTable)table);
                }

                else if (databaseType == EDatabaseType.SapBW || databaseType == EDatabaseType.OLAP)
                {
                    // TechnicalName holds the table ID, while Name holds the display name.
                    OlapDataSourceTable generatedRecordTable = new OlapDataSourceTable
                    {
                        TechnicalName = table.ID,
                        Name = table.Name,
                    };
                    OlapDBTable olapTableInfo = (OlapDBTable)table;
                    // Date values are copied pair by pair; if DateValues is null this throws and
                    // the whole table is dropped, whereas SapVariables may be null.
                    generatedRecordTable.DateValues = new DataSourceStringCollection(olapTableInfo.DateValues.Select(pair => new Common.Pair<string, string>(pair.Key, pair.Value)));
                    generatedRecordTable.SapVariables = olapTableInfo.SapVariables?.ToList();
                    // Fills the record with the OLAP column tree, so its nesting mirrors that of
                    // the source columns.
                    ProcessOlapTable(generatedRecordTable, table.Columns);
                    return generatedRecordTable;
                }
                else
                {
                    var generatedRecordTable = new DataSourceTable
                    {
                        Name = table.Name
                    };

                    foreach (var field in table.Columns)
                    {
                        // Every column must be a DBColumn; a single other item makes the cast
                        // throw and drops the whole table.
                        var dbColumn = (DBColumn)field;

                        // The resolved type may be null, and the field is then created without a
                        // type instead of being skipped.
                        ETypeKind? dataType = EntityTable.GetEType(dbColumn);
                        var generatedRecordField = new DataSourceField(dbColumn.ColumnName, dataType) { Length = dbColumn.ColumnLength };

                        generatedRecordTable.AddField(generatedRecordField);
                    }

                    return generatedRecordTable;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Can`t convert to record. " + table.Name, e);
            }

            return null;
        }

        /// <summary>
        /// Recursive: record is either the table or a field list created one level up, and each
        /// nested list receives its own children before the loop continues.
        /// </summary>
        private void ProcessOlapTable(IFieldList record, List<DBItem> table)
        {
            foreach (var column in table)
            {
                var olapItem = column as DBOlapItem;
                // The OLAP list is checked first so that it keeps its DimensionType; the continue
                // ensures that a list is not also added as a leaf field.
                if (column is OlapDBItemList)
                {
                    var olapItemList = new DataSourceOlapFieldList();

                    olapItemList.Id = column.ID;
                    olapItemList.Name = column.Name;
                    olapItemList.DimensionType = ((OlapDBItemList)column).DimensionType;

                    record.AddField(olapItemList);
                    ProcessOlapTable(olapItemList, ((OlapDBItemList)column).Columns);
                    continue;
                }

                // Generic item lists become field lists with no dimension type.
                if (column is DBItemsList)
                {
                    var dbItemList = new DataSourceOlapFieldList();

                    dbItemList.Id = column.ID;
                    dbItemList.Name = column.Name;
                    record.AddField(dbItemList);
                    ProcessOlapTable(dbItemList, ((DBItemsList)column).Columns);
                    continue;
                }


                // Columns that are neither a list nor a DBOlapItem are skipped without notice.
                if (olapItem != null)
                {
                    // Enum.Parse needs olapItem.Type to be an exact ETypeKind name; anything else
                    // throws, which drops the table inside ConvertToRecord or propagates out of
                    // GetTableFields.
                    var generatedRecordField = new DataSourceOlapField
                    {
                        Id = column.ID,
                        Name = column.Name,
                        Type = (ETypeKind)Enum.Parse(typeof(ETypeKind), olapItem.Type),
                        Hierarchy = olapItem.Hierarchy,
                        FullName = olapItem.FullName,
                        SerialNumber = olapItem.SerialNumber,
                        LevelType = olapItem.LevelType,
                        IsKey = olapItem.IsKey,
                        LevelProperties = olapItem.LevelProperties
                    };


                    record.AddField(generatedRecordField);
                }
            }
        }

        /// <summary>
        /// Returns the stored string as is, without building or opening a connection.
        /// </summary>
        public string GetConnectionString(ConnectionInformation connection)
        {
            return connection.ConnectionString;
        }

        /// <summary>
        /// Get Table fields
        /// </summary>
        /// <param name="connection">Connection Information</param>
        /// <param name="name">table name or object name</param>
        /// <param name="owner">schema name or object type</param>
        public List<DataSourceField> GetTableFields(ConnectionInformation connection, string name, string owner = null)
        {
            // There is no try/catch in this method, so schema and metadata errors reach the
            // caller.
            IDataBaseSchema dbSchema = ConnectionManager.GetSchema(connection);
           

            DBTable tableInfo;

            if (dbSchema is INotSQLSchema)
            {
                // Picks the first table whose name matches exactly and case-sensitively; owner
                // plays no part on this path.
                tableInfo = (dbSchema as INotSQLSchema).GetMetaData(connection).FirstOrDefault(t => t.Name == name);
            }
            else
            {
                tableInfo = dbSchema.GetTableFields(connection, name, owner: owner);
            }

            List<DataSourceField> dataSourceFields = new List<DataSourceField>();


            // The OLAP choice here depends on the schema class, whereas ConvertToRecord chooses by
            // the connection's DatabaseType.
            if (dbSchema is OlapSchemaBase)
            {
                OlapDataSourceTable recordTable = new OlapDataSourceTable
                {
                    Name = tableInfo.Name,
                };

                ProcessOlapTable(recordTable, tableInfo.Columns);

                // Only top-level fields are returned; nested lists still hold their children
                // inside them.
                dataSourceFields.AddRange(recordTable.Fields);

                return dataSourceFields;
            }

            // A column is tested as a DBColumn and as a web-service item independently, and a
            // column of neither kind adds nothing.
            foreach (var field in tableInfo.Columns)
            {
                var dbColumn = field as DBColumn;
                var wsField = field as IWSItem;
                if (dbColumn != null)
                {
                    ETypeKind? dataType = EntityTable.GetEType(dbColumn);
                    var generatedRecordField = new DataSourceField(dbColumn.ColumnName, dataType) { Length = dbColumn.ColumnLength };

                    dataSourceFields.Add(generatedRecordField);
                }
                if (wsField != null)
                {
                    // A WSDBItem becomes a simple field; any other web-service item is cast to
                    // WSDBItemsList and becomes a complex field.
                    if (wsField is WSDBItem)
                    {
                        var generatedRecordField = new DataSourceWSField((WSDBItem)wsField);

                        dataSourceFields.Add(generatedRecordField);
                    }
                    else
                    {
                        var generatedRecordField = new DataSourceWSComplexField((WSDBItemsList)wsField);

                        dataSourceFields.Add(generatedRecordField);
                    }
                }
            }
            return dataSourceFields;
        }

        /// <summary>
        /// Get Data Table
        /// </summary>
        /// <param name="connection">Connection Information</param>
        /// <param name="name">table name or object name</param>
        /// <param name="owner">schema name or object type</param>
        /// <returns>The Data Source Table with fields</returns>
        public DataSourceTable GetTable(ConnectionInformation connection, string name, string owner = null)
        {
            // Looks the table up the same way as GetTableFields, and lookup errors likewise
            // propagate.
            IDataBaseSchema dbSchema = ConnectionManager.GetSchema(connection);
            
            DBTable tableInfo;

            if (dbSchema is INotSQLSchema)
            {
                tableInfo = (dbSchema as INotSQLSchema).GetMetaData(connection).FirstOrDefault(t => t.Name == name);
            }
            else
            {
                tableInfo = dbSchema.GetTableFields(connection, name, owner: owner);
            }

            // Yields null both when no table matched and when conversion failed, since
            // ConvertToRecord logs and returns null on error.
            return tableInfo == null ? null : ConvertToRecord(connection.DatabaseType, tableInfo);
        }
    }
}
