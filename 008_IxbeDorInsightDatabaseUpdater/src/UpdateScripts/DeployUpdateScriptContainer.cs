/*
 * Holds the versioned schema-update steps for the deploy database. Each public method tagged with
 * SQLUpdateScript carries a from-version and a to-version and receives the connection details and
 * the open transaction. InitDatabase hands initial setup to the DataFileProcessor updater. Most
 * steps build statements with the Sql* builders and run them through SqlQueryExecutor, often after
 * reading the live schema so that a column or index is added only when absent. Others walk
 * documents from the inherited _context.DocumentStorage, compare each with its tables through
 * CheckDocumentBeforeSave, apply the reported changes with TableUpdaterUtil.UpdateTablesAndSave,
 * and log per-document failures to the inherited _logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataFileProcessor.Common.DataAccess;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.TestProject;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// The update steps are public instance or static methods tagged with SQLUpdateScript. Each
    /// takes a ConnectionInformation and an IDbTransaction. Most of the attribute pairs form a
    /// chain in which one step's to-version is the next step's from-version. A few extra pairs,
    /// such as the EmptyScript methods, start from a different version string and end on a version
    /// already in that chain.
    /// </summary>
    public class DeployUpdateScriptContainer : BaseScriptsContainer
    {
        private readonly Guid _projectId;

        /// <summary>
        /// EDBType.DeployDb tells the base container which database these scripts belong to. The
        /// _context and _logger used throughout the scripts are not declared in this class, so they
        /// come from BaseScriptsContainer, which is built from the context passed here.
        /// </summary>
        public DeployUpdateScriptContainer(Guid projectId, UpdaterContext context) : base(EDBType.DeployDb, context)
        {
            _projectId = projectId;
        }

        /// <summary>
        /// Runs the DataFileProcessor deploy-database update on the same connection and transaction
        /// the scripts use, so its work shares the transaction with them.
        /// </summary>
        protected override void InitDatabase(ConnectionInformation information, IDbTransaction transaction)
        {
            try
            {
                // The full namespace is spelled out because, inside
                // IxbeDor.Insight.DatabaseUpdater.UpdateScripts, a bare DatabaseUpdater would bind
                // to the enclosing IxbeDor.Insight.DatabaseUpdater namespace and not to this type.
                IxbeDor.Insight.DataFileProcessor.Common.DataAccess.DatabaseUpdater.UpdateDeployDb(information, transaction);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception with a fixed message, so the real
                // cause is only reachable through InnerException.
                throw new Exception("Could not update DataFileProcessor Deploy.", ex);
            }
        }

        //***************************************************************************
        //                                Scripts
        //                                 
        //!!! On each method should be set attribute SqlUpdateScript !!!!!!!!


        [SQLUpdateScript("5.0.0", "5.0.101536")]
        public void Script01(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {

        }

        /// <summary>
        /// Adds five nullable columns to ProcessingMetadata in one ALTER statement. The third
        /// AddColumn argument is the nullability flag, as the named canBeNull argument in
        /// AddNamesToFileParserTaskLog shows. Nothing checks for existing columns first.
        /// </summary>
        [SQLUpdateScript("5.0.101536", "5.0.101537")]
        public void Script09(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var sqlTable = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Add);
            sqlTable.AddColumn("RowId", DbType.Guid, true);
            sqlTable.AddColumn("ProcessId", DbType.Int32, true);
            sqlTable.AddColumn("ErrorMessage", DbType.String, true);
            sqlTable.AddColumn("PlaneName", DbType.String, true);
            // AddColumn returns the column it created, so the length can be set on the same line.
            // Here Status is limited to 10 characters.
            sqlTable.AddColumn("Status", DbType.String, true).Length = 10;
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
        }

        /// <summary>
        /// Redefines ProcessingMetadata.Error as a nullable string with Length 0. The same value is
        /// used for Query, ErrorMessage and DoNotExecuteParallelWith elsewhere in this class.
        /// </summary>
        [SQLUpdateScript("5.0.101537", "5.0.102614")]
        public void Script10(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Oracle takes a drop-and-add path. Every other database type changes the column in
            // place with an Alter operation.
            if (aConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                // The column is dropped with no copy of its contents, so every existing Error
                // value is discarded before the new column is added empty.
                var sqlAlter = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Drop);
                sqlAlter.AddColumn("Error");
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);

                // A second, separate statement re-creates Error after the drop has run. The two
                // steps cannot share one SqlAlterTable, because each builder holds a single column
                // operation.
                var sqlTable2 = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Add);
                var c = sqlTable2.AddColumn("Error", DbType.String, true);
                c.Length = 0;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable2, aTransaction);
            }
            else
            {
                // The Alter path keeps the existing rows. Whether old values survive the type
                // change is up to the database's own conversion.
                var sqlTable = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Alter);

                var c = sqlTable.AddColumn("Error", DbType.String, true); ;
                c.Length = 0;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
            }
        }

        /// <summary>
        /// Adds a nullable Query string column to ProcessingMetadata, built like the Error column
        /// above. Nothing checks whether the column already exists.
        /// </summary>
        [SQLUpdateScript("5.0.102614", "5.0.103688")]
        public void Script11(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var sqlTable = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Add);
            
            var c = sqlTable.AddColumn("Query", DbType.String, true); ;
            c.Length = 0;
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
        }

        /// <summary>
        /// Creates the Tasks table with eight columns, using the two-argument AddColumn overload
        /// and therefore its default nullability. CreateReportAndAlertTasksTables later builds
        /// ReportTasks and AlertTasks with exactly this layout.
        /// </summary>
        [SQLUpdateScript("5.0.103688", "5.0.103876")]
        public void Script12(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var sqlTable = new SqlCreateTable("Tasks");
            sqlTable.AddColumn("BatchId", DbType.Guid);
            sqlTable.AddColumn("PlanId", DbType.Guid);
            // Fixed lengths: PlanName 2000, and Status and Frequency 50 each. Every other column
            // takes the length its DbType implies.
            sqlTable.AddColumn("PlanName", DbType.String).Length = 2000;
            sqlTable.AddColumn("StartTime", DbType.DateTime);
            sqlTable.AddColumn("Status", DbType.String).Length = 50;
            sqlTable.AddColumn("Duration", DbType.Int64);
            sqlTable.AddColumn("IsAutomatic", DbType.Boolean);
            sqlTable.AddColumn("Frequency", DbType.String).Length = 50;
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
        }

        /// <summary>
        /// Re-checks every Process document against its tables and applies whatever changes the
        /// check reports, acting as AdministratorUser.
        /// </summary>
        [SQLUpdateScript("5.0.103876", "5.0.108090")]
        public void Script13(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var processList = _context.DocumentStorage.GetAllDocuments<Process>();
            foreach (var process in processList)
            {
                try
                {
                    // The empty CheckDocumentAdditionParameters carries no connection information
                    // here, unlike the later calls that set Information.
                    var checkResponse = _context.DocumentStorage.CheckDocumentBeforeSave(process, new CheckDocumentAdditionParameters { });
                    // This UpdateTablesAndSave overload takes the updates before the document and
                    // is not given aTransaction.
                    TableUpdaterUtil.UpdateTablesAndSave(_context.DocumentStorage, checkResponse.Updates, process, aConnectionInformation, new AdministratorUser());
                }
                catch (Exception ex)
                {
                    // A failing process is logged by name and the loop continues, so one bad
                    // process does not stop the others, and the step still finishes.
                    _logger.Error($"Can`t update tables for process {process.Name}", ex);
                }
            }
        }

        /// <summary>
        /// Adds TaskName and ServerName (ANSI strings of 255, nullable) to FileParserTaskLog. Only
        /// TaskName is probed: if it is present, neither column is added, even when ServerName is
        /// absent.
        /// </summary>
        [SQLUpdateScript("5.0.108090", "5.1.110575")]
        public void AddNamesToFileParserTaskLog(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // The live column list is read inside the transaction, so columns added earlier in the
            // same transaction are seen.
            var schema = ConnectionManager.GetSchema(aConnectionInformation);
            var columns = schema.GetTableFields(aConnectionInformation, "FileParserTaskLog", aTransaction).Columns.OfType<DBColumn>();
            var hasTaskName = columns.FirstOrDefault(field => field.ColumnName == "TaskName");

            if (hasTaskName == null)
            {
                var alterTable = new SqlAlterTable("FileParserTaskLog", SqlColumnOperation.Add);
                alterTable.AddColumn("TaskName", DbType.AnsiString, canBeNull: true).Length = 255;
                alterTable.AddColumn("ServerName", DbType.AnsiString, canBeNull: true).Length = 255;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterTable, aTransaction);
            }
        }

        [SQLUpdateScript("5.1.110575", "5.1.110576")]
        public void AddIndexToProcessingMetadata(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Reads a snapshot of the index names known for the connection, then narrows it to
            // ProcessingMetadata.
            var schema = ConnectionManager.GetAllIndexName(aConnectionInformation, aTransaction);
            var indexes = schema.GetIndexesForTable("ProcessingMetadata");
            // The IRowId index on RowId is created only when the table has no index at all. Any
            // existing index, on any column, skips creation.
            if (indexes.Count == 0)
            {
                var sqlTable = new SqlCreateIndex("IRowId", "ProcessingMetadata", "RowId");
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
            }
        }

        /// <summary>
        /// Oracle only. Finds document-owned tables where a string item is stored in a
        /// length-limited AnsiString column, or a bool item in a Decimal column, and rebuilds them.
        /// Each table is renamed aside, re-created from the document, refilled from the renamed
        /// copy and then dropped.
        /// </summary>
        [SQLUpdateScript("5.1.110576", "5.2.1030")]
        public void ChangeFieldTypeForOracle(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType != EDatabaseType.Oracle)
                return;
            // Runs once per document. dbNames lists that document's tables and holder supplies its
            // item definitions.
            Action<List<string>, IDimensionItemsHolder> action = (dbNames, holder) =>
            {
                // Holders that do not store their data in the database own no tables, so they are
                // skipped.
                if (!holder.StoreDataToDatabase)
                    return;
                var tablesToRebuild = new List<string>();
                foreach (var dbName in dbNames)
                {
                    // Missing tables are skipped. This existence check runs without the
                    // transaction.
                    if (ConnectionManager.IsTableExist(aConnectionInformation, dbName))
                    {
                        var columns = ConnectionManager.GetSchema(aConnectionInformation)
                          .GetTableFields(aConnectionInformation, dbName, aTransaction)
                          .Columns.OfType<DBColumn>();

                        // Names of columns that are AnsiString with a positive length and are also
                        // the DBName of a String item. Example: a column City of type AnsiString
                        // and length 50, mapped by a String item City, lands here.
                        var truncatedStr = columns
                          .Where(c => c.Type == DbType.AnsiString && c.ColumnLength > 0)
                          .Select(c => c.ColumnName)
                          .Intersect(holder.Items
                          .Where(it => it.Type == ETypeKind.String)
                          .Select(c => c.DBName))
                          .ToHashSet();

                        // Names of Decimal columns that are the DBName of a Bool item.
                        var truncatedDecimals = columns
                          .Where(c => c.Type == DbType.Decimal)
                          .Select(c => c.ColumnName)
                          .Intersect(holder.Items
                          .Where(it => it.Type == ETypeKind.Bool)
                          .Select(c => c.DBName))
                          .ToHashSet();

                        // One mismatched column of either kind is enough to rebuild the whole
                        // table.
                        if (truncatedStr.Count > 0 || truncatedDecimals.Count > 0)
                            tablesToRebuild.Add(dbName);
                    }
                }

                // Reassigning the parameter only replaces the local reference, so the caller's
                // list is left as it was.
                dbNames = tablesToRebuild;
                if (dbNames.Count > 0)
                {
                    var renamedTables = new Dictionary<string, string>();
                    foreach (string dbName in dbNames)
                    {
                        // Each table moves to a freshly generated name. The map from original name
                        // to temporary name is what the copy-back loop below uses to find the old
                        // data.
                        string nameWithoutPrefix = StorageSchemaDefinition.GetGuidTableName();
                        renamedTables.Add(dbName, nameWithoutPrefix);
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, new SqlRenameTable(dbName, nameWithoutPrefix), aTransaction);
                    }

                    // After the renames the original names no longer exist, so this check against
                    // the live database reports the tables as needing creation from the current
                    // item definitions.
                    CheckResponse checkResponse = _context.DocumentStorage.CheckDocumentBeforeSave(holder, new CheckDocumentAdditionParameters { Information = aConnectionInformation });

                    // Collects each non-clustered index creation together with the list that holds
                    // it, so it can be removed from exactly that list.
                    List<Tuple<UpdateItem, List<UpdateItem>>> createNonClusteredIndexes = new List<Tuple<UpdateItem, List<UpdateItem>>>();
                    Action<List<UpdateItem>, UpdateItem> prepareUpdateItem = (List<UpdateItem> parentCollection, UpdateItem item) =>
                    {
                        if (item.Operation == EDatabaseUpdateOperation.Create && item.Item == EDatabaseItem.Index && item.IsClustered == false)
                            createNonClusteredIndexes.Add(new Tuple<UpdateItem, List<UpdateItem>>(item, parentCollection));
                    };
                    // Walks every update item, at every depth, through the callback above.
                    PrepareCheckResponse(checkResponse, prepareUpdateItem);

                    // Removal happens after the walk, because removing from a List while
                    // PrepareCheckResponse is enumerating it would throw
                    // InvalidOperationException. The first rebuild therefore creates the tables
                    // without their non-clustered indexes.
                    foreach (var indexPair in createNonClusteredIndexes)
                        indexPair.Item2.Remove(indexPair.Item1);

                    // Creates the tables under their original names. This overload receives
                    // aTransaction.
                    TableUpdaterUtil.UpdateTablesAndSave(_context.DocumentStorage, holder, checkResponse.Updates, aConnectionInformation, aTransaction, new AdministratorUser());

                    var databaseSchema = ConnectionManager.GetSchema(aConnectionInformation);

                    // For each rebuilt table, copies the old rows back from its renamed copy.
                    foreach (string dbName in dbNames)
                    {
                        string newDbName = renamedTables[dbName];

                        IEnumerable<string> recreatedColumns = databaseSchema.GetTableFields(aConnectionInformation, dbName, aTransaction).Columns.OfType<DBColumn>().Select(c => c.ColumnName);
                        IEnumerable<string> newColumns = databaseSchema.GetTableFields(aConnectionInformation, newDbName, aTransaction).Columns.OfType<DBColumn>().Select(c => c.ColumnName);

                        // Only columns present in both tables are copied. Example: old A, B, C and
                        // new A, B, D gives A and B; C is lost and D is left to its default.
                        var strColumnList = recreatedColumns.Intersect(newColumns).ToArray();
                        // With no common column no INSERT is issued, but the renamed copy is still
                        // dropped.
                        if (strColumnList.Length > 0)
                        {
                            // Builds an INSERT INTO the rebuilt table from a SELECT of the same
                            // column list on the renamed table, so the values line up by name.
                            var dbScript = new SqlInsert(dbName, new SqlSelect(newDbName, strColumnList), strColumnList);
                            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, dbScript, aTransaction);
                        }
                      
                        // The renamed copy is dropped once its rows have been copied.
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, new SqlDropTable(newDbName), aTransaction);
                    }
                    // A fresh check against the rebuilt tables picks up what the first pass left
                    // out, such as the withheld non-clustered indexes, so they are built after the
                    // data is in.
                    checkResponse = _context.DocumentStorage.CheckDocumentBeforeSave(holder, new CheckDocumentAdditionParameters { Information = aConnectionInformation });
                    TableUpdaterUtil.UpdateTablesAndSave(_context.DocumentStorage, holder, checkResponse.Updates, aConnectionInformation, aTransaction, new AdministratorUser());
                }
            };
            // Document types whose tables are examined.
            var containerTypes = new string[]
            {
                "Record",
                "MetricPool",
                "MetricForecast",
                "MetricForecastError",
                "MetricProcess",
                "Process",
                "TranslationTable"
            };
            // The typed documents and their raw XML containers are both loaded. The containers are
            // keyed by Id so that the simulation table names can be read from the XML.
            var documents = _context.DocumentStorage.GetAllDocuments(containerTypes);
            var documentContainers = _context.DocumentStorage.GetContainers(containerTypes).ToDictionary(d => d.Id);
            foreach (var containerDocument in documents)
            {
                // The indexer throws KeyNotFoundException if a document has no container with the
                // same Id.
                var xel = XElementWrap.Load(documentContainers[containerDocument.Id]);

                // Documents that do not hold dimension items are skipped entirely.
                IDimensionItemsHolder dimensionItemsHolder = containerDocument as IDimensionItemsHolder;
                if (dimensionItemsHolder != null)
                {
                    var dbNames = new List<string>();
                    // A Process also owns a step table and up to two simulation tables. Their
                    // names are gathered first, and empty ones are removed.
                    var processDoc = containerDocument as Process;
                    if (processDoc != null)
                    {
                        // DBNameSim and StepDBNameSim are read from the container XML, with null
                        // as the fallback. StepDBName comes from the typed document.
                        dbNames.Add(xel.First("DBNameSim").GetValue(null));
                        dbNames.Add(processDoc.StepDBName);
                        dbNames.Add(xel.First("StepDBNameSim").GetValue(null));
                        dbNames.RemoveAll(s => string.IsNullOrEmpty(s));
                    }
                    // Every holder's main table is added last. The cast throws
                    // InvalidCastException if the holder does not implement IDBName.
                    dbNames.Add(((IDBName)dimensionItemsHolder).DBName);
                    action(dbNames, dimensionItemsHolder);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that calls the callback for each item before its ChildItems, passing
        /// the list that directly contains that item.
        /// </summary>
        private void PrepareCheckResponse(List<UpdateItem> parentCollection, Action<List<UpdateItem>, UpdateItem> prepareUpdateItem)
        {
            foreach (var ti in parentCollection)
            {
                prepareUpdateItem(parentCollection, ti);
                PrepareCheckResponse(ti.ChildItems, prepareUpdateItem);
            }
        }

        /// <summary>
        /// Entry point for the walk: each top-level update in the response has its own Updates
        /// list, which is walked recursively.
        /// </summary>
        private void PrepareCheckResponse(CheckResponse checkResponse, Action<List<UpdateItem>, UpdateItem> prepareUpdateItem)
        {
            foreach (var tu in checkResponse.Updates)
            {
                PrepareCheckResponse(tu.Updates, prepareUpdateItem);
            }
        }

        /// <summary>
        /// Adds DoNotExecuteParallel to Tasks as a non-nullable boolean. The fourth AddColumn
        /// argument is passed as false. No existence check is made.
        /// </summary>
        [SQLUpdateScript("5.2.1030", "5.2.1210")]
        public void AddFieldToTaskTable(ConnectionInformation information, IDbTransaction transaction)
        {
            var sqlAlter = new SqlAlterTable("Tasks", SqlColumnOperation.Add);
            sqlAlter.AddColumn("DoNotExecuteParallel", DbType.Boolean, false, false);
            SqlQueryExecutor.ExecuteNonQuery(information, sqlAlter, transaction);
        }

        /// <summary>
        /// Adds a Connection string column to HistoryDate using the two-argument AddColumn
        /// overload.
        /// </summary>
        [SQLUpdateScript("5.2.1210", "5.2.1270")]
        public void AddFieldhistoryDateTable(ConnectionInformation information, IDbTransaction transaction)
        {
            var sqlAlter = new SqlAlterTable("HistoryDate", SqlColumnOperation.Add);
            sqlAlter.AddColumn("Connection", DbType.String);
            SqlQueryExecutor.ExecuteNonQuery(information, sqlAlter, transaction);
        }

        /// <summary>
        /// Oracle only. Switches known flag columns, and the bool fields of document tables saved
        /// to the metrics mart, to DbType.Boolean, then re-syncs each such table with its document.
        /// </summary>
        [SQLUpdateScript("5.2.1270", "5.2.1777")]
        public void ConvertBooleanColumnsForOracle(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType != EDatabaseType.Oracle)
            {
                return;
            }

            // The fixed tables are converted first, inside aTransaction, with ChangeColumnType and
            // ChangeColumnsType from the base container.
            ChangeColumnType(aConnectionInformation, aTransaction, "ProcessingMetadata", "IncludeRightBorder", DbType.Boolean);
            ChangeColumnsType(aConnectionInformation, aTransaction, "Tasks", new Dictionary<string, DbType>()
            {
                {"IsAutomatic", DbType.Boolean },
                {"DoNotExecuteParallel", DbType.Boolean },
            });

            // This list differs from the one in ChangeFieldTypeForOracle: it adds MetricStandard
            // and MetricPreProcessed and has no MetricPool.
            var containerTypes = new string[]
            {
                "Record",
                "MetricForecastError",
                "MetricForecast",
                "MetricProcess",
                "MetricStandard",
                "MetricPreProcessed",
                "Process",
                "TranslationTable"
            };

            if (aConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                var allDocuments = _context.DocumentStorage.GetAllDocuments(containerTypes);
                foreach (var doc in allDocuments)
                {
                    // Only documents with storage settings whose SaveToMetricsMart is anything but
                    // DontSave go on.
                    if (doc is IStorableDocument storableDoc
                        && storableDoc.StorageSettings != null
                        && storableDoc.StorageSettings.SaveToMetricsMart != EEventSavingMode.DontSave)
                    {
                        // The table must exist, checked inside the transaction.
                        if (doc is IDBTable dbTable && ConnectionManager.IsTableExist(aConnectionInformation, dbTable.DBName, aTransaction))
                        {
                            // Maps each bool field's DBName to Boolean. ToDictionary throws
                            // ArgumentException if two bool fields share a DBName, and that is
                            // caught and logged below.
                            var tableBoolColumns = dbTable.Fields.Where(f => f.Type == ETypeKind.Bool).ToDictionary(c => c.DBName, c => DbType.Boolean);
                            try
                            {
                                // The type change is given a null transaction, while the
                                // UpdateTablesAndSave call after it is given aTransaction.
                                ChangeColumnsType(aConnectionInformation, null, dbTable.DBName, tableBoolColumns);
                                TableUpdaterUtil.UpdateTablesAndSave(_context.DocumentStorage, doc,
                                    _context.DocumentStorage.CheckDocumentBeforeSave(doc, new CheckDocumentAdditionParameters { Information = aConnectionInformation }).Updates, aConnectionInformation, aTransaction, new AdministratorUser());
                            }
                            catch(Exception ex)
                            {
                                // A failure on one table is logged with its name and the loop
                                // moves on to the next document.
                                _logger.Error($"Can't change type to bool '{dbTable.DBName}'", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MySql5 only. Widens Tasks.Duration to an unsigned 64-bit type; every other database
        /// returns at once.
        /// </summary>
        [SQLUpdateScript("5.2.1777", "5.2.1867")]
        public void ConvertToBigIntTaskDurationField(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType != EDatabaseType.MySql5)
            {
                return;
            }
            ChangeColumnType(aConnectionInformation, aTransaction, "Tasks", "Duration", DbType.UInt64);
        }

        /// <summary>
        /// For each process, drops the index named I_CSI plus the table name from its step table
        /// and its simulation step table, then rebuilds the process tables from the document check.
        /// </summary>
        [SQLUpdateScript("5.2.1867", "5.2.2763")]
        public void CreateIndexOnSteptables(ConnectionInformation info, IDbTransaction transaction)
        {
            var processList = _context.DocumentStorage.GetAllDocuments<Process>();
            var processContainers = _context.DocumentStorage.GetContainers("Process").ToDictionary(d => d.Id);
            // The index snapshot is read once, before the loop, and is not refreshed after drops.
            var indexes = ConnectionManager.GetAllIndexName(info, transaction);
            Action<string> dropIndex = (s) =>
            {
                // Empty or null table names are ignored, so a process without a simulation step
                // table is handled.
                if (!string.IsNullOrEmpty(s))
                {
                    // Example: a step table STEPS_A gives the index name I_CSISTEPS_A.
                    string indexName = "I_CSI" + s;
                    if (indexes.IsIndexExists(s, indexName))
                    {
                        // The drop is run without the transaction.
                        SqlQueryExecutor.ExecuteNonQuery(info, new SqlDropIndex(indexName, s));
                    }
                }
            };
            foreach (var process in processList)
            {
                try
                {
                    // The container lookup sits inside the try, so a process without a container
                    // is logged rather than aborting the loop.
                    var x = XElementWrap.Load(processContainers[process.Id]);
                    dropIndex(process.StepDBName);
                    dropIndex(x.First("StepDBNameSim").GetValue(null));
                    // The check runs after the drops, so the rebuild sees the tables without those
                    // indexes.
                    var checkResponse = _context.DocumentStorage.CheckDocumentBeforeSave(process, new CheckDocumentAdditionParameters { });
                    TableUpdaterUtil.UpdateTablesAndSave(_context.DocumentStorage, checkResponse.Updates, process, info, new AdministratorUser());
                }
                catch (Exception ex)
                {
                    _logger.Error("Can`t update tables for process " + process.Name, ex);
                }
            }
        }

        /// <summary>
        /// Redefines ProcessingMetadata.ErrorMessage as a nullable Length 0 string, in the same two
        /// ways as Script10 does for Error. On Oracle the column's existing values are discarded.
        /// </summary>
        [SQLUpdateScript("5.2.2763", "5.2.2909")]
        public void AlterProcessingMetadataErrorMessage(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                var sqlAlter = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Drop);
                sqlAlter.AddColumn("ErrorMessage");
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);

                var sqlTable2 = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Add);
                var c = sqlTable2.AddColumn("ErrorMessage", DbType.String, true);
                c.Length = 0;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable2, aTransaction);
            }
            else
            {
                var sqlAlter = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Alter);
                var c = sqlAlter.AddColumn("ErrorMessage", DbType.String, true);
                c.Length = 0;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// Oracle only. Delegates the sequence check to the DataFileProcessor updater within the
        /// transaction.
        /// </summary>
        [SQLUpdateScript("5.2.2909", "5.2.2925")]
        public void CheckOracleSequences(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                IxbeDor.Insight.DataFileProcessor.Common.DataAccess.DatabaseUpdater.CheckOracleSequences(aConnectionInformation, aTransaction);
            }
        }

        /// <summary>
        /// Drops the table of every ProcessMetric document with a non-blank DBName whose table
        /// exists.
        /// </summary>
        [SQLUpdateScript("5.2.2925", "5.2.2926")]
        public void DropProcessMetricTables(ConnectionInformation connection, IDbTransaction aTransaction)
        {
            var processMetrics = _context.DocumentStorage.GetAllDocuments<ProcessMetric>();
            // The query is lazy, so each existence check runs just before that table is dropped.
            var existingMetrics = processMetrics.Where(metric => !string.IsNullOrWhiteSpace(metric.DBName)).Where(metric => ConnectionManager.IsTableExist(connection, metric.DBName));
            foreach (var metric in existingMetrics)
            {
                TableUpdaterUtil.DropTable(connection, metric.DBName, aTransaction);
            }
        }

        /// <summary>
        /// Creates ReportTasks and AlertTasks with the same eight-column layout that Script12 gives
        /// Tasks.
        /// </summary>
        [SQLUpdateScript("5.2.2926", "5.3.420")]
        public void CreateReportAndAlertTasksTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            CreateTaskStatesTable("ReportTasks");
            CreateTaskStatesTable("AlertTasks");

            // A local function may be declared after its calls. It captures the connection and
            // transaction of the enclosing call.
            void CreateTaskStatesTable(string tableName)
            {
                var sqlTable = new SqlCreateTable(tableName);
                sqlTable.AddColumn("BatchId", DbType.Guid);
                sqlTable.AddColumn("PlanId", DbType.Guid);
                sqlTable.AddColumn("PlanName", DbType.String).Length = 2000;
                sqlTable.AddColumn("StartTime", DbType.DateTime);
                sqlTable.AddColumn("Status", DbType.String).Length = 50;
                sqlTable.AddColumn("Duration", DbType.Int64);
                sqlTable.AddColumn("IsAutomatic", DbType.Boolean);
                sqlTable.AddColumn("Frequency", DbType.String).Length = 50;
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
            }
        }

        [SQLUpdateScript("5.3.0.830", "5.3.830")]
        public void EmptyScript1(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
        }

        /// <summary>
        /// Adds a nullable 255-character Code column to the county and zip-code geo tables, filled
        /// from each row's Name.
        /// </summary>
        [SQLUpdateScript("5.3.420", "5.3.830")]
        public void AddCodeColumnInGeoDataTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Skips missing tables and tables that already have the new column, so only the first
            // run changes anything.
            Action<ConnectionInformation, IDbTransaction, string, string, string> addCodeColumn = (connectionInfo, transaction, tableName, newColumnName,  sourceColumnName) =>
            {
                if (ConnectionManager.IsTableExist(connectionInfo, tableName))
                {
                    var columns = ConnectionManager.GetSchema(connectionInfo)
                        .GetTableFields(connectionInfo, tableName, aTransaction).Columns.OfType<DBColumn>();

                    if (!columns.Any(c => c.ColumnName == newColumnName))
                    {
                        var sqlTable = new SqlAlterTable(tableName, SqlColumnOperation.Add);
                        // The SqlColumn is built directly so that Length can be set in its
                        // initializer.
                        sqlTable.Columns.Add(new SqlColumn(sqlTable.Table, newColumnName, DbType.String, true)
                        {
                            Length = 255
                        });
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, transaction);

                        var updateQuery = new SqlUpdate(tableName);
                        // Pairs the new column with the source column as its value. With no Where,
                        // every row gets Code set from its own Name.
                        updateQuery.Columns.Add(new KeyValuePair<SqlColumn, ISqlExpression>(
                            new SqlColumn(updateQuery.Table, newColumnName, DbType.Object, true),
                            new SqlColumn(updateQuery.Table, sourceColumnName, DbType.Object, true)
                        ));
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, updateQuery, transaction);
                    }
                }
            };

            // Both geo tables use Code as the new column and Name as the source.
            addCodeColumn(aConnectionInformation, aTransaction, "GEODATA_COUNTIES", "Code", "Name");
            addCodeColumn(aConnectionInformation, aTransaction, "GEODATA_ZIPCODES", "Code", "Name");
        }

        /// <summary>
        /// Has no body. Its attribute only moves the version string 5.3.0.1034 to 5.3.1034.
        /// </summary>
        [SQLUpdateScript("5.3.0.1034", "5.3.1034")]
        public void EmptyScript2(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
        }

        /// <summary>
        /// Drops a fixed list of geo-table indexes chosen by database dialect. Each drop is
        /// attempted separately and its failure is ignored, so indexes already gone do not stop the
        /// step.
        /// </summary>
        [SQLUpdateScript("5.3.830", "5.3.1034")]
        public void DropGeoDataIndexes(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var mssqlIndexes = new Dictionary<string, string[]>()
            {
                {
                    "GEODATA_CITIES", new string[]
                    {
                        "IX_GEODATA_CITIES_Country",
                        "IX_GEODATA_CITIES_Country_Scale",
                        "IX_GEODATA_CITIES_Scale",
                        "IX_GEODATA_CITIES_StateCode",
                        "IX_GEODATA_CITIES_StateCode_Scale",
                        "SX_GEODATA_CITIES_CENTER"
                    }
                },
                {
                    "GEODATA_COUNTIES", new string[]
                    {
                        "IX_GEODATA_COUNTIES_CountryCode",
                        "IX_GEODATA_COUNTIES_StateId",
                        "SX_GEODATA_COUNTIES_CENTER",
                        "SX_GEODATA_COUNTIES_GEOM",
                        "SX_GEODATA_COUNTIES_GEOM1",
                        "SX_GEODATA_COUNTIES_GEOM2",
                        "SX_GEODATA_COUNTIES_GEOM3"
                    }
                },
                {
                    "GEODATA_COUNTRIES", new string[]
                    {
                        "SX_GEODATA_COUNTRIES_CENTER",
                        "SX_GEODATA_COUNTRIES_GEOM",
                        "SX_GEODATA_COUNTRIES_GEOM1",
                        "SX_GEODATA_COUNTRIES_GEOM2",
                        "SX_GEODATA_COUNTRIES_GEOM3"
                    }
                },
                {
                    "GEODATA_STATES", new string[]
                    {
                        "IX_GEODATA_STATES_CountryCode",
                        "SX_GEODATA_STATES_CENTER",
                        "SX_GEODATA_STATES_GEOM",
                        "SX_GEODATA_STATES_GEOM1",
                        "SX_GEODATA_STATES_GEOM2",
                        "SX_GEODATA_STATES_GEOM3"
                    }
                },
                {
                    "GEODATA_ZIPCODES", new string[]
                    {
                        "IX_GEODATA_ZIPCODES_CountryCode",
                        "IX_GEODATA_ZIPCODES_CountyId",
                        "IX_GEODATA_ZIPCODES_StateId",
                        "SX_GEODATA_ZIPCODES_CENTER",
                        "SX_GEODATA_ZIPCODES_GEOM",
                        "SX_GEODATA_ZIPCODES_GEOM1",
                        "SX_GEODATA_ZIPCODES_GEOM2",
                        "SX_GEODATA_ZIPCODES_GEOM3"
                    }
                },
            };
            // MySQL has only two geo indexes in these lists.
            var mysqlIndexes = new Dictionary<string, string[]>()
            {
                {
                    "GEODATA_COUNTRIES", new string[]
                    {
                        "IX_GEODATA_COUNTRIES_CODE"
                    }
                },
                {
                    "GEODATA_ZIPCODES", new string[]
                    {
                        "IX_GEODATA_ZIPCODES_NAME"
                    }
                },
            };
            var oracleIndexes = new Dictionary<string, string[]>()
            {
                {
                    "GEODATA_CITIES", new string[]
                    {
                        "SX_GEODATA_CITIES_CENTER"
                    }
                },
                {
                    "GEODATA_COUNTIES", new string[]
                    {
                        "SX_GEODATA_COUNTIES_GEOM",
                        "SX_GEODATA_COUNTIES_GEOM1",
                        "SX_GEODATA_COUNTIES_GEOM2",
                        "SX_GEODATA_COUNTIES_GEOM3",
                        "SX_GEODATA_COUNTIES_CENTER"
                    }
                },
                {
                    "GEODATA_COUNTRIES", new string[]
                    {
                        "SX_GEODATA_COUNTRIES_GEOM",
                        "SX_GEODATA_COUNTRIES_GEOM1",
                        "SX_GEODATA_COUNTRIES_GEOM2",
                        "SX_GEODATA_COUNTRIES_GEOM3",
                        "SX_GEODATA_COUNTRIES_CENTER"
                    }
                },
                {
                    "GEODATA_STATES", new string[]
                    {
                        "SX_GEODATA_STATES_GEOM",
                        "SX_GEODATA_STATES_GEOM1",
                        "SX_GEODATA_STATES_GEOM2",
                        "SX_GEODATA_STATES_GEOM3",
                        "SX_GEODATA_STATES_CENTER"
                    }
                },
                {
                    "GEODATA_ZIPCODES", new string[]
                    {
                        "SX_GEODATA_ZIPCODES_GEOM",
                        "SX_GEODATA_ZIPCODES_GEOM1",
                        "SX_GEODATA_ZIPCODES_GEOM2",
                        "SX_GEODATA_ZIPCODES_GEOM3",
                        "SX_GEODATA_ZIPCODES_CENTER"
                    }
                },
            };
            // The key is the upper-cased DatabaseTypeName. An empty type name falls back to the
            // SQL Server list.
            var dropScripts = new Dictionary<string, Dictionary<string, string[]>>()
            {
                { "", mssqlIndexes },
                { "MS SQL SERVER", mssqlIndexes },
                { "MYSQL 5", mysqlIndexes },
                { "ORACLE", oracleIndexes },
            };

            // GetValueOrDefault returns null for an unlisted type, and then the step does nothing.
            var indexes = dropScripts.GetValueOrDefault(aConnectionInformation.DatabaseTypeName.ToUpper());
            if (indexes != null)
            {
                foreach (var tablePair in indexes)
                {
                    // Only existing tables are visited, checked inside the transaction.
                    if (ConnectionManager.IsTableExist(aConnectionInformation, tablePair.Key, aTransaction))
                    {
                        foreach (var indexName in tablePair.Value)
                        {
                            var dropQuery = new SqlDropIndex(indexName, tablePair.Key);
                            try
                            {
                                // An empty catch swallows any error from this one drop, and the
                                // loop continues with the next index.
                                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, dropQuery, aTransaction);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a nullable 50-character InstanceId column to ReportTasks when that table exists.
        /// The column itself is not probed first.
        /// </summary>
        [SQLUpdateScript("5.3.1034", "5.3.1870")]
        public void AddInstanceIdToReportTasks(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (ConnectionManager.IsTableExist(aConnectionInformation, "ReportTasks"))
            {
                var sqlAlter = new SqlAlterTable("ReportTasks", SqlColumnOperation.Add);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "InstanceId", DbType.String, true)
                {
                    Length = 50
                });
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// Adds From, To and HistoricDataload to Tasks. Only From is probed, so all three are added
        /// when From is missing and none are added when it exists.
        /// </summary>
        [SQLUpdateScript("5.3.1870", "5.3.2330")]
        public void AddColumnsToTaskTable(ConnectionInformation info, IDbTransaction aTransaction)
        {
            var schema = ConnectionManager.GetSchema(info);
            // GetTableFields is this class's static wrapper over the schema call.
            var dbTable = GetTableFields(schema, info, "Tasks", aTransaction);
            var cols = dbTable.Columns.OfType<DBColumn>().Select(c => c.ColumnName).ToHashSet();
            bool needCreateColumns = !cols.Contains("From");

            if (needCreateColumns)
            {
                var sqlAlter = new SqlAlterTable("Tasks", SqlColumnOperation.Add);
                sqlAlter.AddColumn("From", DbType.DateTime, true);
                sqlAlter.AddColumn("To", DbType.DateTime, true);
                sqlAlter.AddColumn("HistoricDataload", DbType.Boolean, true);
                // 3 columns
                SqlQueryExecutor.ExecuteNonQuery(info, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// Adds a nullable ReportForEachValue boolean to ReportTasks when the table exists. The
        /// column itself is not probed first.
        /// </summary>
        [SQLUpdateScript("5.3.2330", "5.4.0.49")]
        public void AddReportForEachValueToReportTasks(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (ConnectionManager.IsTableExist(aConnectionInformation, "ReportTasks"))
            {
                var sqlAlter = new SqlAlterTable("ReportTasks", SqlColumnOperation.Add);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "ReportForEachValue", DbType.Boolean, true));
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);
            }
        }

        [SQLUpdateScript("5.3.2250", "5.4.0.49")]
        public void RemoveLaterChangeVersion2250(ConnectionInformation info, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// Collects the TableName attribute of every Process descriptor and passes those names to
        /// the static conversion below.
        /// </summary>
        [SQLUpdateScript("5.4.0.49", "5.4.0.380")]
        public void UpdateProcessInstancesTableAddCollapsedPath(ConnectionInformation info, IDbTransaction transaction)
        {
            // SelectMany yields one name per TableName attribute, lazily, as the static method
            // loops.
            var tables = _context.DocumentStorage.LoadDescriptors("Process")
                .SelectMany(d => d.Attributes.Where(a => a.Name == nameof(Process.TableName)).Select(a => a.Value));
            UpdateProcessInstancesTableAddCollapsedPath(info, transaction, tables);
        }

        /// <summary>
        /// A thin static pass-through to IDataBaseSchema.GetTableFields, shared by the static and
        /// instance steps.
        /// </summary>
        public static DBTable GetTableFields(IDataBaseSchema schema, ConnectionInformation information, string tableName, IDbTransaction transaction)
        {
            return schema.GetTableFields(information, tableName, transaction);
        }

        /// <summary>
        /// For each table that has __ProcessInstanceId and __FullPath, recomputes the full and
        /// collapsed paths of every row with ProcessExtensions.ConvertProcessPath. It adds
        /// __CollapsedPath (4000 characters) when missing and writes back only the rows whose
        /// values change.
        /// </summary>
        public static void UpdateProcessInstancesTableAddCollapsedPath(ConnectionInformation info, IDbTransaction transaction, IEnumerable<string> tables)
        {
            var schema = ConnectionManager.GetSchema(info);
            foreach (var table in tables)
            {
                var dbTable = GetTableFields(schema, info, table, transaction);
                var cols = dbTable.Columns.OfType<DBColumn>().Select(c => c.ColumnName).ToHashSet();
                // Tables lacking either key column are skipped.
                if (cols.Contains("__ProcessInstanceId") && cols.Contains("__FullPath"))
                {
                    SqlSelect sqlSelect;
                    bool needUpdateCollapsedPath = false;
                    // __CollapsedPath is read only when it already exists. Otherwise the select
                    // has two columns and index 2 would be out of range.
                    if (cols.Contains("__CollapsedPath"))
                    {
                        sqlSelect = new SqlSelect(table, "__ProcessInstanceId", "__FullPath", "__CollapsedPath");
                        needUpdateCollapsedPath = true;
                    }
                    else
                    {
                        sqlSelect = new SqlSelect(table, "__ProcessInstanceId", "__FullPath");
                    }
                    // All rows are buffered before the reader closes, so the ALTER and the updates
                    // below run with no open reader on the table.
                    var processes = new List<Tuple<object, string, string>>();
                    // The read is given no transaction.
                    using (var reader = SqlQueryExecutor.ExecuteReader(info, sqlSelect, null, null))
                    {
                        while (reader.Read())
                        {
                            object id = reader.GetValue(0);
                            // The as cast turns DBNull into null, so a missing path is compared as
                            // null.
                            string fullPath = (reader.GetValue(1) as string);
                            string collapsedPath = null;
                            if (needUpdateCollapsedPath) // skip if the column is not exist
                            {
                                collapsedPath = (reader.GetValue(2) as string);
                            }
                            processes.Add(new Tuple<object, string, string>(id, fullPath, collapsedPath));
                        }
                    }

                    // Uses the column snapshot taken before the read, so the column is added at
                    // most once per run.
                    if (!cols.Contains("__CollapsedPath"))
                    {
                        var sqlAlter = new SqlAlterTable(table, SqlColumnOperation.Add);
                        sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "__CollapsedPath", DbType.String, true)
                        {
                            Length = 4000
                        });
                        SqlQueryExecutor.ExecuteNonQuery(info, sqlAlter, transaction);
                    }

                    var bunch = new SqlQueryBatch();
                    foreach (var pt in processes)
                    {
                        var id = pt.Item1;
                        // Splits the stored full path into its new full and collapsed forms.
                        ProcessExtensions.ConvertProcessPath(pt.Item2, out string newFullPath, out string newCollapsedPath);
                        // Example: after the column was just added, every stored collapsed value
                        // is null, so any row that gets a non-null collapsed path is updated.
                        if (newFullPath != pt.Item2 || newCollapsedPath != pt.Item3)
                        {
                            var sqlUpdate = new SqlUpdate(table);
                            sqlUpdate.AddColumn("__FullPath", new SqlConstant(newFullPath));
                            sqlUpdate.AddColumn("__CollapsedPath", new SqlConstant(newCollapsedPath));
                            // Matches the row by the __ProcessInstanceId value exactly as the
                            // reader returned it.
                            sqlUpdate.Where = new SqlMathExpression(new SqlColumn(sqlUpdate.Table, "__ProcessInstanceId", DbType.Object, true), SqlOperator.Equal, new SqlConstant(id));
                            bunch.Add(sqlUpdate);
                        }
                        // Only changed rows count toward the batch. Example: 950 changed rows are
                        // sent as 400, 400 and a final 150.
                        if (bunch.Count >= 400)
                        {
                            SqlQueryExecutor.ExecuteNonQuery(info, bunch, transaction);
                            bunch = new SqlQueryBatch();
                        }
                    }
                    // Flushes the remainder smaller than 400.
                    if (bunch.Count > 0)
                    {
                        SqlQueryExecutor.ExecuteNonQuery(info, bunch, transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats AddColumnsToTaskTable. Where the first run already added From, this step adds
        /// nothing.
        /// </summary>
        [SQLUpdateScript("5.4.0.380", "5.4.0.451")]
        public void AddColumnsToTaskTable2(ConnectionInformation info, IDbTransaction aTransaction)
        {
            var schema = ConnectionManager.GetSchema(info);
            var dbTable = GetTableFields(schema, info, "Tasks", aTransaction);
            var cols = dbTable.Columns.OfType<DBColumn>().Select(c => c.ColumnName).ToHashSet();
            bool needCreateColumns = !cols.Contains("From");

            if (needCreateColumns)
            {
                var sqlAlter = new SqlAlterTable("Tasks", SqlColumnOperation.Add);
                sqlAlter.AddColumn("From", DbType.DateTime, true);
                sqlAlter.AddColumn("To", DbType.DateTime, true);
                sqlAlter.AddColumn("HistoricDataload", DbType.Boolean, true);
                // 3 columns
                SqlQueryExecutor.ExecuteNonQuery(info, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// Drops the simulation tables named by the DBNameSim and StepDBNameSim attributes of each
        /// given container.
        /// </summary>
        public static void RemoveSimulationTables(ConnectionInformation dataInfo, IDbTransaction dataTransaction, IEnumerable<DocumentContainer> documents)
        {
            var simulationTableNames = new List<string>();
            foreach (var process in XElementWrap.Load(documents))
            {
                // A missing attribute yields an empty string, which is filtered out below instead
                // of being dropped.
                simulationTableNames.Add(process.GetAttrValue("DBNameSim", ""));
                simulationTableNames.Add(process.GetAttrValue("StepDBNameSim", ""));
            }
            foreach (var table in simulationTableNames)
            {
                if (!string.IsNullOrEmpty(table))
                {
                    TableUpdaterUtil.DropTable(dataInfo, table, dataTransaction);
                }
            }
        }

        /// <summary>
        /// Runs the static removal over every Process container.
        /// </summary>
        [SQLUpdateScript("5.4.0.451", "5.4.0.878")]
        public void RemoveSimulationTables(ConnectionInformation info, IDbTransaction aTransaction)
        {
            var documents = _context.DocumentStorage.GetContainers("Process");
            RemoveSimulationTables(info, aTransaction, documents);
        }

        /// <summary>
        /// Runs the same path conversion again. Rows whose recomputed values equal the stored ones
        /// produce no update.
        /// </summary>
        [SQLUpdateScript("5.4.0.878", "5.5.0.238")]
        public void UpdateProcessInstancesTableAddCollapsedPath2(ConnectionInformation info, IDbTransaction transaction)
        {
            var tables = _context.DocumentStorage.LoadDescriptors("Process")
                .SelectMany(d => d.Attributes.Where(a => a.Name == nameof(Process.TableName)).Select(a => a.Value));
            UpdateProcessInstancesTableAddCollapsedPath(info, transaction, tables);
        }

        /// <summary>
        /// Drops IDX_FileParserTaskLogsLogId if it exists and always re-creates it on LogId with
        /// IsClustered set to false.
        /// </summary>
        [SQLUpdateScript("5.5.0.238", "5.5.0.363")]
        public void RecreateTaskLogsIndexLogIdAsNonClustered(ConnectionInformation info, IDbTransaction transaction)
        {
            if (ConnectionManager.IsIndexExists(info, "FileParserTaskLog", "IDX_FileParserTaskLogsLogId", transaction))
            {
                var sqlDrop = new SqlDropIndex("IDX_FileParserTaskLogsLogId", "FileParserTaskLog");
                SqlQueryExecutor.ExecuteNonQuery(info, sqlDrop, transaction);
            }
            SqlQueryExecutor.ExecuteNonQuery(info, new SqlCreateIndex("IDX_FileParserTaskLogsLogId", "FileParserTaskLog", "LogId")
            {
                IsClustered = false
            }, transaction);
        }

        /// <summary>
        /// Adds single-column indexes on BatchId, PlanId, ObjectId and ReportId across six task and
        /// metadata tables. Each index is skipped if one with that name already exists.
        /// </summary>
        [SQLUpdateScript("5.5.0.363", "5.5.0.552")]
        public void AddIdexesForDataDBTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var indexes = new Dictionary<string, string[]>() {
                { "AlertTasks", new string[]{
                "BatchId",
                "PlanId",
              } },
                { "HistoryDate", new string[]{
                "ObjectId",
              } },
                { "ProcessingMetadata", new string[]{
                "BatchId",
              } },
                { "ReportTasks", new string[]{
                "BatchId",
                "PlanId",
              } },
                { "ReporUserSubscriptions", new string[]{
                "ReportId",
              } },
                { "Tasks", new string[]{
                "BatchId",
                "PlanId",
              } },
              };
            // Creates the index only if no index of that name is on the table. The returned flag
            // is ignored by the loop.
            Func<SqlCreateIndex, bool> toCreateInde = (ciQuery) =>
            {
                if (!ConnectionManager.IsIndexExists(aConnectionInformation, ciQuery.Table.Name, ciQuery.IndexName, aTransaction))
                {
                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, ciQuery, aTransaction);
                    return true;
                }
                return false;
            };
            foreach (var table in indexes)
            {
                foreach (var column in table.Value)
                {
                    // The base name is IX_, the table, an underscore, then the column.
                    var indexName = $"IX_{table.Key}_{column}";
                    // Names longer than 30 characters are shortened by trimming the end of the
                    // table part. Example: IX_ReporUserSubscriptions_ReportId has 34 characters,
                    // so 4 are cut and the result is IX_ReporUserSubscript_ReportId, exactly 30.
                    if (indexName.Length > 30)
                    {
                        var dif = indexName.Length - 30;
                        // Math.Max keeps Substring's length from going negative. If the column
                        // alone is too long, the table part becomes empty and the name still
                        // exceeds 30.
                        var newTableName = table.Key.Substring(0, Math.Max(0, table.Key.Length - dif));
                        indexName = $"IX_{newTableName}_{column}";
                    }
                    toCreateInde(new SqlCreateIndex(indexName, table.Key, column));
                }
            }
        }

        [SQLUpdateScript("5.5.0.552", "5.5.0.788")]
        public void AddBatchIdIndexes(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            //Fixed in script AddIdexesForDataDBTables
        }

        /// <summary>
        /// On SQL Server and Oracle, widens ProcessingMetadata.Name to the connection's maximum
        /// string length, nullable. Other databases are left unchanged.
        /// </summary>
        [SQLUpdateScript("5.5.0.788", "5.5.0.826")]
        public void ChangeColumnLenghtForProcessingMetadata_Name(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server || aConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                var maxLength = ConnectionManager.GetMaxStringLength(aConnectionInformation);
                var sqlAlter = new SqlAlterTable("ProcessingMetadata", SqlColumnOperation.Alter);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "Name", DbType.String, true)
                {
                    Length = maxLength
                });
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// SQL Server only. Sets the three ServerLog text columns to string columns with Length -1.
        /// </summary>
        [SQLUpdateScript("5.5.0.826", "5.5.0.827")]
        public void ChangeColumnForServerLog_Information(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            if (aConnectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server)
            {
                // Each column gets its own ALTER, since SQL Server's ALTER COLUMN changes one
                // column per statement.
                var sqlAlter = new SqlAlterTable("ServerLog", SqlColumnOperation.Alter);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "Information", DbType.String, true) { Length = -1 });
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);

                sqlAlter = new SqlAlterTable("ServerLog", SqlColumnOperation.Alter);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "ShortDescription", DbType.String, true) { Length = -1 });
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);

                sqlAlter = new SqlAlterTable("ServerLog", SqlColumnOperation.Alter);
                sqlAlter.Columns.Add(new SqlColumn(sqlAlter.Table, "Description", DbType.String, true) { Length = -1 });
                SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlter, aTransaction);
            }
        }

        /// <summary>
        /// Removes the five geo tables from the table-name registry and adds the three task tables
        /// to it.
        /// </summary>
        [SQLUpdateScript("5.5.0.827", "5.5.0.900")]
        public void FixInsightTableContent(ConnectionInformation information, IDbTransaction transaction)
        {
            RemoveGeoTablesFromInsightTableContent(information, transaction);
            ConnectionManager.InsertTableName(new[] { "AlertTasks", "ReportTasks", "Tasks" }, information, transaction);
        }

        /// <summary>
        /// Shared with FixInsightTableContent2. The names are passed as an array to
        /// ConnectionManager.DeleteTableName.
        /// </summary>
        private static void RemoveGeoTablesFromInsightTableContent(ConnectionInformation information, IDbTransaction transaction)
        {
            ConnectionManager.DeleteTableName(new[] { "GEODATA_CITIES", "GEODATA_COUNTIES", "GEODATA_COUNTRIES", "GEODATA_STATES", "GEODATA_ZIPCODES" }, information, transaction);
        }

        /// <summary>
        /// Repeats only the geo-table removal.
        /// </summary>
        [SQLUpdateScript("5.5.0.900", "5.5.0.1080")]
        public void FixInsightTableContent2(ConnectionInformation information, IDbTransaction transaction)
        {
            RemoveGeoTablesFromInsightTableContent(information, transaction);
        }

        /// <summary>
        /// Creates RModels with seven columns and registers its name with
        /// ConnectionManager.InsertTableName. The second SqlCreateTable argument is false.
        /// </summary>
        [SQLUpdateScript("5.5.0.1080", "6.0.0.766")]
        public void CreateTableForRModel(ConnectionInformation information, IDbTransaction transaction)
        {
            var sqlTable = new SqlCreateTable("RModels", false);
            sqlTable.AddColumn("Id", DbType.Guid);
            sqlTable.AddColumn("Name", DbType.String);
            sqlTable.AddColumn("Data", DbType.Binary);
            sqlTable.AddColumn("FromDate", DbType.DateTime);
            sqlTable.AddColumn("ToDate", DbType.DateTime);
            sqlTable.AddColumn("GenerationTime", DbType.DateTime);
            sqlTable.AddColumn("GenerationUser", DbType.String);
            SqlQueryExecutor.ExecuteNonQuery(information, sqlTable, transaction);
            ConnectionManager.InsertTableName(new[] { "RModels" }, information, transaction);
        }

        /// <summary>
        /// Six version steps map onto this one empty method. Repeating the attribute compiles only
        /// because SQLUpdateScript allows multiple uses.
        /// </summary>
        [SQLUpdateScript("6.0.0.766", "6.0.0.960")]
        [SQLUpdateScript("6.0.0.960", "6.0.0.965")]
        [SQLUpdateScript("6.0.0.965", "6.0.0.1000")]
        [SQLUpdateScript("6.0.0.1000", "6.0.0.1070")]
        [SQLUpdateScript("6.0.0.1070", "6.0.0.1120")]
        [SQLUpdateScript("6.0.0.1120", "6.0.0.1200")]
        public void CreateTablesForTestProjectFirstVersion(ConnectionInformation information, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// Adds four recovery columns to Tasks when IsTaskCanRecovered is missing. Only that one
        /// column is probed.
        /// </summary>
        [SQLUpdateScript("6.0.0.1200", "6.0.0.1330")]
        public void AddColumnsToTaskTableForRecovery(ConnectionInformation information, IDbTransaction transaction)
        {
            var cols = ConnectionManager.GetSchema(information).GetTableFields(information, "Tasks", transaction).Columns.OfType<DBColumn>().Select(c => c.ColumnName).ToHashSet();
            if (!cols.Contains("IsTaskCanRecovered"))
            {
                var sqlAlter = new SqlAlterTable("Tasks", SqlColumnOperation.Add);
                // The two flags are non-nullable booleans, SchedulerId is 250 characters and
                // CurrentTime uses the overload's default nullability.
                sqlAlter.AddColumn("IsTaskCanRecovered", DbType.Boolean, false, false);
                sqlAlter.AddColumn("IsTaskRecoverable", DbType.Boolean, false, false);
                sqlAlter.AddColumn("SchedulerId", DbType.String).Length = 250;
                sqlAlter.AddColumn("CurrentTime", DbType.DateTime);
                SqlQueryExecutor.ExecuteNonQuery(information, sqlAlter, transaction);
            }
        }

        /// <summary>
        /// Four version steps map onto this empty method.
        /// </summary>
        [SQLUpdateScript("6.0.0.1330", "6.0.0.1400")]
        [SQLUpdateScript("6.0.0.1400", "6.0.0.1410")]
        [SQLUpdateScript("6.0.0.1410", "6.0.0.1420")]
        [SQLUpdateScript("6.0.0.1420", "6.0.0.1840")]
        public void CreateTablesForTestProjectSecondVersion(ConnectionInformation information, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// Creates the TestCases, TestRunSessions and TestRuns tables from their typed definitions,
        /// adds their indexes and registers the three names. No drop statement is issued.
        /// </summary>
        [SQLUpdateScript("6.0.0.1840", "6.0.0.2100")]
        public void ReCreateAndRenameTestTables(ConnectionInformation information, IDbTransaction transaction)
        {
            #region Local functions
            // Passes an index name through DbStringName.MakeName for the database type. The
            // null-conditional lets a null information give a null type.
            string DbName(string name)
            {
                return IxbeDor.Insight.DBCore.DbStringName.MakeName(name, databaseType: information?.DatabaseType);
            }
            // Runs each query in order within the transaction. OrEmpty treats a null sequence as
            // empty.
            void ExecuteAll(IEnumerable<ISqlQuery> queries)
            {
                foreach (var q in queries.OrEmpty())
                {
                    SqlQueryExecutor.ExecuteNonQuery(information, q, transaction);
                }
            }
            #endregion Local functions

            #region TestCases
            var fileTable = new TestCasesTable();
            // The typed table object supplies the table and the column expressions in the order
            // listed. The second argument is false.
            var sqlTable = new SqlCreateTable(fileTable.Table, false, TypedExpression.Expressions(
                fileTable.TestCaseId
                , fileTable.Name
                , fileTable.Source
                , fileTable.Kind
                , fileTable.ApplicationType
                , fileTable.RequestSource
                , fileTable.ViewId
                , fileTable.ViewName
                , fileTable.ComponentId
                , fileTable.ComponentName
                , fileTable.ComponentTitle
                , fileTable.ComponentType
                , fileTable.Comment
            ));
            SqlQueryExecutor.ExecuteNonQuery(information, sqlTable, transaction);

            // Index test cases
            ExecuteAll(new[]
            {
                new SqlCreateIndex(DbName(
                    "PK_TestCases"), fileTable.Table)
                {
                    // Inside an object initializer, Columns = { ... } adds to the existing
                    // collection instead of assigning a new one.
                    Columns =
                    {
                        fileTable.TestCaseId.Expression,
                    },
                    IsClustered = true,
                    IsUnique = true,
                },
            });
            #endregion TestCases

            #region TestRunSessions
            var testRunSessionsTable = new TestRunSessionsTable();
            var fileTableSession = new SqlCreateTable(testRunSessionsTable.Table, false, TypedExpression.Expressions(
                testRunSessionsTable.TestRunSessionId
                , testRunSessionsTable.Name
                , testRunSessionsTable.Created
                , testRunSessionsTable.InsightVersion
                , testRunSessionsTable.AnalyticsVersion
                , testRunSessionsTable.Duration
                , testRunSessionsTable.Log
                , testRunSessionsTable.IsParallel
                , testRunSessionsTable.IsReadersCacheEnabled
                , testRunSessionsTable.TotalCases
                , testRunSessionsTable.PassedCases
                , testRunSessionsTable.FailedCases
                , testRunSessionsTable.SkippedCases
                , testRunSessionsTable.IdenticalCases
                , testRunSessionsTable.DifferentCases
                , testRunSessionsTable.MissingCases
            ));
            SqlQueryExecutor.ExecuteNonQuery(information, fileTableSession, transaction);

            // Index test run sessions
            ExecuteAll(new[]
            {
                new SqlCreateIndex(DbName("PK_TestRunSessions"), testRunSessionsTable.Table)
                {
                    // Unique clustered index on the session id, plus a second index on Name then
                    // Created.
                    Columns =
                    {
                        testRunSessionsTable.TestRunSessionId.Expression,
                    },
                    IsClustered = true,
                    IsUnique = true,
                },
                new SqlCreateIndex(
                    DbName("IX_TestRunSessions_Name_Created"), testRunSessionsTable.Table)
                {
                    Columns =
                    {
                        testRunSessionsTable.Name.Expression,
                        testRunSessionsTable.Created.Expression,
                    },
                },
            });
            #endregion TestRunSessions

            #region TestRuns
            var testRunsTable = new TestRunsTable();
            var sqlTableRun = new SqlCreateTable(testRunsTable.Table, false, TypedExpression.Expressions(
                testRunsTable.TestRunId
                , testRunsTable.TestRunSessionId
                , testRunsTable.TestCaseId
                , testRunsTable.RequestText
                , testRunsTable.ResponseText
                , testRunsTable.Log
                , testRunsTable.QueryDuration
                , testRunsTable.DataProcessingDuration
                , testRunsTable.TotalDuration
                , testRunsTable.Response
                , testRunsTable.Comparison
            ));
            SqlQueryExecutor.ExecuteNonQuery(information, sqlTableRun, transaction);

            // Index test runs
            ExecuteAll(new[]
            {
                new SqlCreateIndex(DbName("PK_TestRuns"), testRunsTable.Table)
                {
                    // Unique clustered index on the run id, plus separate indexes on the session
                    // id and the case id and a composite on both.
                    Columns =
                    {
                        testRunsTable.TestRunId.Expression,
                    },
                    IsClustered = true,
                    IsUnique = true,
                },
                new SqlCreateIndex(DbName("IX_TestRuns_TestRunSessionId"), testRunsTable.Table)
                {
                    Columns =
                    {
                        testRunsTable.TestRunSessionId.Expression,
                    },
                },
                new SqlCreateIndex(DbName("IX_TestRuns_TestCaseId"), testRunsTable.Table)
                {
                    Columns =
                    {
                        testRunsTable.TestCaseId.Expression,
                    },
                },
                new SqlCreateIndex(
                    DbName("IX_TestRuns_TestRunSessionId_TestCaseId"), testRunsTable.Table)
                {
                    Columns =
                    {
                        testRunsTable.TestRunSessionId.Expression,
                        testRunsTable.TestCaseId.Expression,
                    },
                },
            });
            #endregion TestRuns

            // Registers all three new tables by their typed names.
            ConnectionManager.InsertTableName(new[] {
                fileTable.Table.Name,
                testRunSessionsTable.Table.Name,
                testRunsTable.Table.Name,
            }, information, transaction);
        }

        [SQLUpdateScript("6.0.0.2100", "6.1.0.150")]
        public void CreateCalculatedCalendarTables(ConnectionInformation information, IDbTransaction transaction)
        {
            // The script fixed in version 6.1.0.150
        }

        /// <summary>
        /// Drops both calculated-calendar tables and re-creates them with a composite primary-key
        /// index and two multi-column indexes, then registers their names.
        /// </summary>
        [SQLUpdateScript("6.1.0.150", "6.1.0.190")]
        public void ReCreateCalculatedCalendarTables(ConnectionInformation information, IDbTransaction transaction)
        {
            #region Local functions
            // This DbName reads information.DatabaseType directly. It is only called after the
            // null guard below, and a local function runs only when called.
            string DbName(string name)
            {
                return IxbeDor.Insight.DBCore.DbStringName.MakeName(name, databaseType: information.DatabaseType);
            }
            #endregion Local functions

            // The guard comes before any query or DbName call.
            if (information is null)
            {
                throw new ArgumentNullException(nameof(information));
            }

            #region CalculatedCalendar
            // Both tables are dropped first, so any rows in them are discarded.
            var calendarTables = new[] { "CalculatedCalendar", "CalculatedCalendarRow" };
            // Drop tables
            foreach (var t in calendarTables)
            {
                var drop = new SqlDropTable(t);
                SqlQueryExecutor.ExecuteNonQuery(information, drop, transaction);
            }

            var calendarTable = new CalcualtedCalendarTable();
            // The second SqlCreateTable argument is true here, unlike for the test tables.
            var calendarTableSql = new SqlCreateTable(calendarTable.Table, true, TypedExpression.Expressions(
                calendarTable.Id,
                calendarTable.LastModifiedTime,
                calendarTable.FirstStartTime,
                calendarTable.LastStartTime,
                calendarTable.LastEndTime,
                calendarTable.TotalDays,
                calendarTable.TotalMinutes
            ));
            SqlQueryExecutor.ExecuteNonQuery(information, calendarTableSql, transaction);

            var calendarRowTable = new CalculatedCalendarRowTable();
            var calendarRowTableSql = new SqlCreateTable(calendarRowTable.Table, true, TypedExpression.Expressions(
                calendarRowTable.CalendarId,
                calendarRowTable.Day,
                calendarRowTable.IsBusiness,
                calendarRowTable.StartTime,
                calendarRowTable.EndTime,
                calendarRowTable.NextStartTime,
                calendarRowTable.WorkingDaysBefore,
                calendarRowTable.WorkingDaysAfter,
                calendarRowTable.WorkingMinutesBefore,
                calendarRowTable.WorkingMinutesAfter
            ));
            SqlQueryExecutor.ExecuteNonQuery(information, calendarRowTableSql, transaction);
            // Create indexes
            string calendarRowTableName = calendarRowTable.Table.Name;
            // Unique clustered index on CalendarId and Day, so each calendar has at most one row
            // per day.
            var pkIndex = new SqlCreateIndex(DbName($"PK_{calendarRowTableName}"), calendarRowTable.Table)
            {
                IsClustered = true,
                IsUnique = true,
                Columns =
                {
                    calendarRowTable.CalendarId.Expression,
                    calendarRowTable.Day.Expression,
                }
            };
            // Column order: CalendarId, WorkingDaysBefore, IsBusiness, Day, StartTime, EndTime.
            var addDaysIndex = new SqlCreateIndex(DbName($"IX_ADD_DAYS_{calendarRowTableName}"), calendarRowTable.Table)
            {
                Columns =
                {
                    calendarRowTable.CalendarId.Expression,
                    calendarRowTable.WorkingDaysBefore.Expression,
                    calendarRowTable.IsBusiness.Expression,
                    calendarRowTable.Day.Expression,
                    calendarRowTable.StartTime.Expression,
                    calendarRowTable.EndTime.Expression,
                }
            };
            // Column order: CalendarId, WorkingMinutesBefore, WorkingMinutesAfter, StartTime.
            var addMinutesIndex = new SqlCreateIndex(DbName($"IX_ADD_MINUTES_{calendarRowTableName}"), calendarRowTable.Table)
            {
                Columns =
                {
                    calendarRowTable.CalendarId.Expression,
                    calendarRowTable.WorkingMinutesBefore.Expression,
                    calendarRowTable.WorkingMinutesAfter.Expression,
                    calendarRowTable.StartTime.Expression,
                }
            };
            // The indexes are created only after both tables exist, in the order declared.
            SqlQueryExecutor.ExecuteNonQuery(information, pkIndex, transaction);
            SqlQueryExecutor.ExecuteNonQuery(information, addDaysIndex, transaction);
            SqlQueryExecutor.ExecuteNonQuery(information, addMinutesIndex, transaction);

            // Registers the two tables by their typed names.
            ConnectionManager.InsertTableName(new[] {
                calendarTable.Table.Name,
                calendarRowTable.Table.Name,
            }, information, transaction);
            #endregion CalculatedCalendar
        }

        /// <summary>
        /// Adds the ErrorOccurred column, as defined by TestRunSessionsTable, to the test-run
        /// sessions table.
        /// </summary>
        [SQLUpdateScript("6.1.0.190", "6.1.0.200")]
        public void AddErrorOccurredTestRunComparison(ConnectionInformation information, IDbTransaction transaction)
        {
            if (information is null)
            {
                throw new ArgumentNullException(nameof(information));
            }
            var testRunSessionsTable = new TestRunSessionsTable();
            // This SqlAlterTable overload takes the column expression from the typed definition,
            // so its type and settings come from there.
            var sqlAlter = new SqlAlterTable(testRunSessionsTable.Table, SqlColumnOperation.Add, testRunSessionsTable.ErrorOccurred.Expression);
            SqlQueryExecutor.ExecuteNonQuery(information, sqlAlter, transaction);
        }

        /// <summary>
        /// Empty body. Its step is completed by the method that follows.
        /// </summary>
        [SQLUpdateScript("6.1.0.200", "6.1.0.279")]
        public void DropUnmappedWeightColumnsFromStandardStoredMetrics(ConnectionInformation connection, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// For each metric pool stored in the database with no Weight-purpose dimension mapped to
        /// __Weight, drops the __Weight column from the pool table and from each Mpat table that
        /// still has it.
        /// </summary>
        [SQLUpdateScript("6.1.0.279", "6.1.0.280")]
        public void DropUnmappedWeightColumnsFromStandardStoredMetricsDerivedFieldFix(ConnectionInformation connection, IDbTransaction transaction)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            // The query is lazy. Table and column checks, run without a transaction, happen as the
            // loop pulls each pool.
            var pools = _context.DocumentStorage.GetAllDocuments<MetricPool>()
                .Where(mp => mp.StoreDataToDatabase)
                .Where(mp => !mp.Template.Dimensions.Any(item => item.Purpose == DimensionPurpose.Weight && item.DBName == "__Weight"))
                .Where(mp => ConnectionManager.IsTableExist(connection, mp.DBName))
                .Where(mp => ConnectionManager.ColumnExists(connection, mp.DBName, "__Weight", null))
                ;
            foreach (var mp in pools)
            {
                // The Weight is not mapped, so we need to drop the column
                var sqlAlter = new SqlAlterTable(mp.DBName, SqlColumnOperation.Drop, "__Weight");
                SqlQueryExecutor.ExecuteNonQuery(connection, sqlAlter, transaction);
                // Each Mpat table is checked on its own, so a missing table or column skips only
                // that table.
                foreach (var item in mp.Template.Mpats
                    .Where(mpat => ConnectionManager.IsTableExist(connection, mpat.DBName))
                    .Where(mpat => ConnectionManager.ColumnExists(connection, mpat.DBName, "__Weight", null)))
                {
                    var mpatAlter = new SqlAlterTable(item.DBName, SqlColumnOperation.Drop, "__Weight");
                    SqlQueryExecutor.ExecuteNonQuery(connection, mpatAlter, transaction);
                }
            }
        }

        /// <summary>
        /// Adds DoNotExecuteParallelWith to Tasks as a nullable string with Length 0, unless the
        /// column is already there.
        /// </summary>
        [SQLUpdateScript("6.1.0.280", "6.1.0.333")]
        public void AlterTasksTableDoNotExecuteParallelWith(ConnectionInformation information, IDbTransaction transaction)
        {
            var cols = ConnectionManager.GetSchema(information).GetTableFields(information, "Tasks", transaction).Columns.OfType<DBColumn>().Select(c => c.ColumnName).ToHashSet();
            if (!cols.Contains("DoNotExecuteParallelWith"))
            {
                var sqlAlter = new SqlAlterTable("Tasks", SqlColumnOperation.Add);
                sqlAlter.AddColumn("DoNotExecuteParallelWith", DbType.String, true).Length = 0;
                SqlQueryExecutor.ExecuteNonQuery(information, sqlAlter, transaction);
            }
        }

        /// <summary>
        /// Creates InsightDataLoadTables with a 200-character TableName, a BatchId and a
        /// CreationTime. The table is not probed first.
        /// </summary>
        [SQLUpdateScript("6.1.0.333", "6.1.0.888")]
        public void CreateTempDataLoadTables(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            var sqlTable = new SqlCreateTable("InsightDataLoadTables", true);
            sqlTable.AddColumn("TableName", DbType.String, 200, true, null);
            sqlTable.AddColumn("BatchId", DbType.Guid);
            sqlTable.AddColumn("CreationTime", DbType.DateTime);
            SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlTable, aTransaction);
        }

        /// <summary>
        /// For every record and metric table with an __IsValidValue column, deletes the rows where
        /// it is false, drops any index containing __BatchId, and makes 1 the column's default for
        /// the dialect.
        /// </summary>
        [SQLUpdateScript("6.1.0.888", "6.1.0.1014")]
        public void RemoveIsValidValue(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            // Keeps the document storage under a short local name for the queries below.
            var odb = _context.DocumentStorage;
            // localize all tables with __IsValidValue
            IEnumerable<string> recordTables = odb
                .GetAllDocuments<RecordDocument>()
                .Where(record => record.StoreDataToDatabase)
                .Select(record => record.DBName);
            // Prepend puts the pool's own table before its Mpat tables. Example: pool MP with
            // Mpats MP_A and MP_B yields MP, MP_A, MP_B.
            IEnumerable<string> metricTables = odb
                .GetAllDocuments<MetricPool>()
                .Where(metric => metric.StoreDataToDatabase)
                .Select(metric => (metricTable: metric.DBName, mpatTables: metric.Template.Mpats.Select(mpat => mpat.DBName)))
                .Select(a => (a.metricTable, mpatTables: a.mpatTables.Prepend(a.metricTable)))
                .SelectMany(a => a.mpatTables);
            // Both sequences stay lazy until ToList below enumerates them.
            var allTables = recordTables.Concat(metricTables);
            // One index snapshot serves every table.
            var allIndexes = ConnectionManager.GetAllIndexName(aConnectionInformation, aTransaction);
            // replace the default value of __IsValidValue with 1
            ISqlQuery CreateAlterColumnQuery(string tableName)
            {
                // Renders the table and column names as SQL for this dialect. The column's default
                // constant is true.
                var t = new SqlTable(tableName);
                var alterColumn = new SqlColumn(t, "__IsValidValue", DbType.Boolean, true, new SqlConstant(true));
                string table = t.GetSql(aConnectionInformation);
                string column = alterColumn.GetSql(aConnectionInformation);
                // Doubling single quotes lets the names sit inside T-SQL string literals. Example:
                // O'Neil becomes O''Neil.
                string tableNameLiteral = tableName.Replace("'", "''");
                string tableLiteral = table.Replace("'", "''");
                switch (aConnectionInformation.DatabaseType)
                {
                    case EDatabaseType.MS_SQL_Server:
                        // Finds the column's default constraint in sys.objects and sys.columns and
                        // drops it through EXEC, because its name is only known at run time. It
                        // then adds DEFAULT 1. SQL Server allows only one default constraint per
                        // column.
                        return new SqlDirectQuery($@"
                                DECLARE @name NVARCHAR(100)
                                SELECT @name = o.name
                                FROM sys.objects o 
                                JOIN sys.columns col ON o.object_id = col.default_object_id 
                                WHERE type = 'D' AND parent_object_id = object_id(N'{tableNameLiteral}') and col.name = N'__IsValidValue'

                                IF (@name is not null) 
                                BEGIN
                                   EXEC ('ALTER TABLE {tableLiteral} DROP CONSTRAINT [' + @name +']')
                                END

                                ALTER TABLE {table} ADD DEFAULT 1 FOR {column}", aConnectionInformation);

                    case EDatabaseType.Oracle:
                        // Oracle sets the default with MODIFY on the column.
                        return new SqlDirectQuery($"ALTER TABLE {table} MODIFY({column} DEFAULT 1)", aConnectionInformation);

                    case EDatabaseType.MySql5:
                        // MySQL sets the default with ALTER COLUMN ... SET DEFAULT.
                        return new SqlDirectQuery($"ALTER TABLE {table} ALTER COLUMN {column} SET DEFAULT 1", aConnectionInformation);

                    default:
                        // Any other database type throws. The alter query is built during ToList,
                        // so this happens before any row is deleted, provided at least one table
                        // qualifies.
                        throw new NotSupportedException($"Not supported database type {aConnectionInformation.DatabaseType}");
                }
            }
            // For each existing table that has __IsValidValue, builds the index lookup, an
            // optional drop, an Oracle-only row probe, the delete and the alter. ToList runs every
            // check and builder once, up front.
            var deleteQueries = allTables
                .Where(tableName => ConnectionManager.IsTableExist(aConnectionInformation, tableName) &&
                    ConnectionManager.ColumnExists(aConnectionInformation, tableName, "__IsValidValue", null))
                .Select(tableName => (tableName, batchIdIndex: allIndexes?.IsIndexContainsColumn(tableName, "__BatchId")))
                .Select(a => (a.tableName, a.batchIdIndex, dropIndexQuery: a.batchIdIndex != null ? new SqlDropIndex(a.batchIdIndex.Name, a.tableName) : null))
                .Select(a => (a.tableName, a.batchIdIndex, a.dropIndexQuery,
                    rowExistsQuery: aConnectionInformation.DatabaseType == EDatabaseType.Oracle && a.batchIdIndex != null ? CreateInvalidRowsExistQuery(a.tableName) : null))
                .Select(a => (a.tableName, a.batchIdIndex, a.dropIndexQuery, a.rowExistsQuery, deleteQuery: CreateDeleteInvalidRowsQuery(a.tableName)))
                .Select(a => (a.tableName, a.rowExistsQuery, a.deleteQuery, batchIdIndexName: a.batchIdIndex?.Name, SqlDropIndex: a.dropIndexQuery, alterColumn: CreateAlterColumnQuery(a.tableName)))
                .ToList();
            // First pass: all deletes run before any index or default is touched.
            foreach (var q in deleteQueries)
            {
                // Delete values with __IsValidValue == false
                if (q.rowExistsQuery == null || Convert.ToInt64(SqlQueryExecutor.ExecuteScalar(aConnectionInformation, q.rowExistsQuery)) > 0)
                {
                    // The delete runs when there is no probe or the probe counts more than zero.
                    // Convert.ToInt64 accepts whatever numeric type the provider returns for the
                    // count. The delete is not given aTransaction.
                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, q.deleteQuery);
                }
            }
            // Second pass: drops the __BatchId index where one was found, then alters the default.
            foreach (var q in deleteQueries)
            {
                if (q.SqlDropIndex != null)
                {
                    try
                    {
                        SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, q.SqlDropIndex, aTransaction);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Could not drop index '{q.batchIdIndexName}' on table '{q.tableName}'", ex);
                        // The error is logged with the index and table names, then rethrown, which
                        // ends the step.
                        throw;
                    }
                }
                try
                {
                    // Set the default value of __IsValidValue
                    SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, q.alterColumn, aTransaction);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Could not alter column '__IsValidValue' in table '{q.tableName}'", ex);
                    // Same pattern for the alter: log the table, then rethrow.
                    throw;
                }
            }
        }

        /// <summary>
        /// Declared static with an empty body, so this step changes nothing.
        /// </summary>
        [SQLUpdateScript("6.1.0.1014", "6.2.0.540")]
        public static void DropInformationColumn(ConnectionInformation information, IDbTransaction transaction)
        {
            // ServerLog.Information stays: 029's ServerLogger writes and reads it (the engine's
            // task statistics), as the scheduler's ServerLog has it.
        }

        /// <summary>
        /// Ensures ProcessingMetadata and ServerLog each have an index covering their Date column.
        /// </summary>
        [SQLUpdateScript("6.2.0.540", "6.2.0.960")]
        public static void AddProcessingMetadataAndServerLogIndexes(ConnectionInformation information, IDbTransaction transaction)
        {
            // One snapshot is read up front. The two calls touch different tables, so it is not
            // refreshed between them.
            var existingIndexes = ConnectionManager.GetAllIndexName(information, transaction);
            void CreateIndex(string tableName, string column)
            {
                var createdIndexes = existingIndexes.GetIndexesForTable(tableName);
                // Any existing index containing the column, whatever its name, counts as present.
                if (existingIndexes.IsIndexContainsColumn(tableName, column) == null)
                {
                    // GetIndexName starts from IX_ plus table and column, for example
                    // IX_ProcessingMetadata_Date. It is given the dialect's maximum name length.
                    var indexName = existingIndexes.GetIndexName($"IX_{tableName}_{column}", tableName, DbStringName.GetMaxLength(information.DatabaseType));
                    var sqlCreation = new SqlCreateIndex(indexName, tableName, column);
                    SqlQueryExecutor.ExecuteNonQuery(information, sqlCreation, transaction);
                }
            }
            CreateIndex("ProcessingMetadata", "Date");
            CreateIndex("ServerLog", "Date");
        }

        /// <summary>
        /// Builds DELETE FROM the table WHERE __IsValidValue equals Boolean false. It is internal,
        /// so other types in the assembly can use it.
        /// </summary>
        internal static SqlDelete CreateDeleteInvalidRowsQuery(string tableName)
        {
            var table = new SqlTable(tableName);
            var condition = new SqlMathExpression(new SqlColumn(table, "__IsValidValue", DbType.Object, true), SqlOperator.Equal, new SqlConstant(DbType.Boolean, false));
            return new SqlDelete(table, condition);
        }

        /// <summary>
        /// Builds a count of rows whose __IsValidValue equals 0 and whose __BatchId is not null.
        /// RemoveIsValidValue runs it only on Oracle tables that have a __BatchId index, to skip an
        /// empty delete.
        /// </summary>
        internal static SqlSelect CreateInvalidRowsExistQuery(string tableName)
        {
            var table = new SqlTable(tableName);
            var countExpression = SqlExtensions.CountAll();
            // A CASE yields __BatchId when __IsValidValue equals 0 and null otherwise, so only
            // invalid rows with a batch id pass the filter.
            var caseExpression = new SqlMathExpression
                (
                    new SqlCase(SqlShadowCopy.ShadowCopy(SqlExtensions.Null),
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            new SqlMathExpression(
                                new SqlColumn(table, "__IsValidValue", DbType.Object, true),
                                SqlOperator.Equal,
                                new SqlConstant(0)),
                            new SqlColumn(table, "__BatchId", DbType.Object, true))
                    )
                );
            // The operand and IS NOT NULL are given as a sequence, the operator following its
            // operand.
            var where = new ISqlOperand[] { caseExpression, SqlOperator.IsNotNull };
            // Only the count expression and the where clause are set. The other parts of the
            // select are left null.
            return new SqlSelect(table, new[] { countExpression }, null, null, where, null, null);
        }
    }
}
