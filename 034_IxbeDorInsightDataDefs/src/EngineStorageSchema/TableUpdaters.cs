/*
 * Turns the dimension definitions of holders into database schema changes and applies them.
 * Kind-specific TableUpdater subclasses put fixed system columns in front of a holder's own
 * dimension columns. TableUpdaterUtil picks the subclass by holder type, has it build UpdateItem
 * lists, maps each item to an SQL query object and runs it. Creates, renames and drops also update
 * a table-name registry. For each updater the steps run in a fixed order: index drops, then table
 * and column changes, then index creates. Data-load tables are built in two calls, columns first
 * and indexes afterwards, from the same recomputed item list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SQLLayer;


namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// Table columns for process-metric holders: the computed result column and the metric's time
    /// dimension lead the column list.
    /// </summary>
    public class ProcessMetricTableUpdater : TableUpdater
    {
        public override void AddSpecialFields( List<DimensionItem> table, IDimensionItemsHolder newSource)
        {
            // Holders of other types get no fixed columns here and go straight to the base method.
            ProcessMetric pm = newSource as ProcessMetric;
            if( pm != null )
            {
                // The inserts go to fixed positions 0 and 1, so both columns come before the
                // holder's own items in this order; for example, items [A, B] become [__Result,
                // <time column>, A, B] before the base call.
                table.Insert( 0, new DimensionItem
                    {
                        Id = "__Result",
                        DBName = "__Result",
                        Type = ETypeKind.Float
                    } );
                // The time dimension id serves as both the column id and its database name, and
                // the column is flagged as an index field.
                table.Insert( 1, new DimensionItem
                    {
                        Id = pm.TimeDimensionId,
                        DBName = pm.TimeDimensionId,
                        Type = ETypeKind.DateTime,
                        IndexField = true
                    } );
            }

            // This runs after the inserts, so the base method sees the list with the two fixed
            // columns already in front.
            base.AddSpecialFields( table, newSource );
        }
    }

    /// <summary>
    /// Fixed columns of a process table: the instance id, the ordinal, the reopen flag and two path
    /// texts, all placed before the holder's items.
    /// </summary>
    public class ProcessTableUpdater : TableUpdater
    {
        /// <summary>
        /// Inserts at positions 0 to 4 and does not call the base method; for holder items [A, B]
        /// the result is [__ProcessInstanceId, __Ordinal, __IsReopened, __FullPath,
        /// __CollapsedPath, A, B]. The newSource argument is not read.
        /// </summary>
        public override void AddSpecialFields( List<DimensionItem> table, IDimensionItemsHolder newSource )
        {
            // The instance id is the only indexed column here, under the index name "PII", which
            // the step table's instance id column also uses.
            table.Insert( 0, new DimensionItem
                {
                    Id = "__ProcessInstanceId",
                    DBName = "__ProcessInstanceId",
                    Type = ETypeKind.Guid,
                    IndexField = true,
					IndexName = "PII"
                } );
            table.Insert( 1, new DimensionItem
                {
                    Id = "__Ordinal",
                    DBName = "__Ordinal",
                    Type = ETypeKind.Int
                } );
            table.Insert( 2, new DimensionItem
                {
                    Id = "__IsReopened",
                    DBName = "__IsReopened",
                    Type = ETypeKind.Bool
                } );
            // The path columns are text columns with an explicit length, 4000.
            table.Insert( 3, new DimensionItem
                {
                    Id = "__FullPath",
                    DBName = "__FullPath",
                    Type = ETypeKind.Text,
                    Length = 4000
                } );
            table.Insert( 4, new DimensionItem
                {
                    Id = "__CollapsedPath",
                    DBName = "__CollapsedPath",
                    Type = ETypeKind.Text,
                    Length = 4000
                } );
        }
    }

    /// <summary>
    /// Fixed columns of a process step table: the instance id, step name, key field, previous step,
    /// ordinal and previous time.
    /// </summary>
    public class ProcessStepTableUpdater : TableUpdater
    {
        /// <summary>
        /// Inserts six columns at positions 0 to 5 in the order listed, ahead of the holder's
        /// items, and does not call the base method.
        /// </summary>
        public override void AddSpecialFields( List<DimensionItem> table, IDimensionItemsHolder newSource )
        {
            // This column is indexed under the same name "PII" as the process table's instance id
            // column.
            table.Insert( 0, new DimensionItem
                {
                    Id = "__ProcessInstanceId",
                    Type = ETypeKind.Guid,
                    DBName = "__ProcessInstanceId",
                    IndexField = true,
                    IndexName = "PII"
                } );
            // The text columns of the step table set no Length, unlike the process table's path
            // columns.
            table.Insert( 1, new DimensionItem
            {
                Id = "__StepName",
                Type = ETypeKind.Text,
                DBName = "__StepName"
            } );
            table.Insert( 2, new DimensionItem
            {
                Id = "__KeyField",
                Type = ETypeKind.Text,
                DBName = "__KeyField"
            } );
            table.Insert( 3, new DimensionItem
            {
                Id = "__PreviousStep",
                Type = ETypeKind.Int,
                DBName = "__PreviousStep"
            } );
            table.Insert( 4, new DimensionItem
            {
                Id = "__Ordinal",
                Type = ETypeKind.Int,
                DBName = "__Ordinal"
            } );
            table.Insert( 5, new DimensionItem
            {
                Id = "__PreviousTime",
                Type = ETypeKind.DateTime,
                DBName = "__PreviousTime"
            } );
        }
    }

    /// <summary>
    /// Static helpers that apply TableUpdater change lists to the database and to stored documents,
    /// and that create or drop whole tables for translation tables and data loads.
    /// </summary>
    public class TableUpdaterUtil
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger( typeof( TableUpdaterUtil ) );

        /// <summary>
        /// Opens its own connection and transaction, applies all updates, saves the document, and
        /// commits only if every step succeeded; any exception rolls back the schema work and is
        /// passed on to the caller.
        /// </summary>
        public static void UpdateTablesAndSave( IDocumentStorage storage, List<TableUpdater> updates, IIdentifiable doc, ConnectionInformation connection, User user )
        {
            using( IDbConnection dataDbConnection = IxbeDor.Insight.DataBaseManager.ConnectionManager.GetDBConnection( connection ) )
            {
                IxbeDor.Insight.DataBaseManager.ConnectionManager.OpenConnection( dataDbConnection, connection );
                // Every statement of the inner overload runs in this one transaction.
                IDbTransaction dataDbTransaction = dataDbConnection.BeginTransaction();

                try
                {
                    UpdateTablesAndSave( storage, doc, updates, connection, dataDbTransaction, user );

                    dataDbTransaction.Commit();
                }
                catch
                {
                    // An ADO.NET transaction's Connection is null once it has been committed or
                    // rolled back, so Rollback is tried only on a transaction that is still open;
                    // the original exception is rethrown either way.
                    if( dataDbTransaction.Connection != null )
                    {
                        dataDbTransaction.Rollback();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as the method above but without the document save; its catch block rolls back
        /// without checking the transaction's connection.
        /// </summary>
        public static void UpdateTables( IDocumentStorage storage, List<TableUpdater> updates, ConnectionInformation connection, User user )
        {
            using( IDbConnection dataDbConnection = IxbeDor.Insight.DataBaseManager.ConnectionManager.GetDBConnection( connection ) )
            {
                IxbeDor.Insight.DataBaseManager.ConnectionManager.OpenConnection( dataDbConnection, connection );
                IDbTransaction dataDbTransaction = dataDbConnection.BeginTransaction();

                try
                {
                    // This inner overload takes the updates first and the storage fourth, unlike
                    // the public signature.
                    UpdateTables( updates, connection, dataDbTransaction, storage, user );

                    dataDbTransaction.Commit();
                }
                catch
                {
                    dataDbTransaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates tables according to TableUpdate information; Attention! Transaction should be finished somewhere outside the method!
        /// Throws an exception if something went wrong!
        /// </summary>
        public static void UpdateTablesAndSave(IDocumentStorage storage, IIdentifiable document, List<TableUpdater> updates, ConnectionInformation dataDbConnection, IDbTransaction dataDbTransaction, User user )
        {
            // This throws on the first failing statement, so the document below is saved only
            // after every table update has gone through.
            UpdateTables(  updates, dataDbConnection, dataDbTransaction, storage, user );

            //Save
            if( storage != null && document != null )
            {
                // Reached only when both storage and document are set; with either one null, the
                // call is only a table update.
                storage.SaveDocument( document, user );
            }
        }



        //Attention! Transaction should be finished somewhere outside the method!
        //Throws an exception if something went wrong!
        public static void UpdateTables(List<TableUpdater> updates, ConnectionInformation dataDbConnection, IDbTransaction dataDbTransaction, IDocumentStorage storage, User user )
        {
            // CheckResponse is used here only to format a summary of all updaters for the log; the
            // message is built even for an empty list but is logged only when there is something
            // to apply.
            CheckResponse resp = new CheckResponse();
            resp.Updates.AddRange( updates );

            string message = resp.GetMessage();
            if( updates.Count > 0 )
            {
                _logger.Info( message );
            }


            // Updaters are applied in list order, and each one finishes before the next starts.
            foreach( TableUpdater update in updates )
            {
                // A non-empty DocumentId marks an updater that changes document properties rather
                // than the database; such an updater runs no SQL.
                if( update.DocumentId != Guid.Empty )
                {
                    ModifyProperty( update, storage, user );
                    continue;
                }

                //Executing SQL for table / indexes creation
                ExecuteDropIndex( update, dataDbConnection, dataDbTransaction );
                // Index drops come first and index creates last, so an index never blocks a column
                // from being changed or dropped, and new indexes are built on the final columns.
                // ModifyTable skips index items, because GetModifyQuery returns null for them.
                ModifyTable( update, dataDbConnection, dataDbTransaction );
                ExecuteCreateIndex( update, dataDbConnection, dataDbTransaction );
            }
        }
        /// <summary>
        /// Applies property changes to a stored document and saves it. Only the child items of the
        /// updater's first UpdateItem are read, so an updater with no UpdateItem throws here. Each
        /// child's TableName holds the property name and NewValue holds the value; unknown names
        /// are ignored.
        /// </summary>
        private static void ModifyProperty( TableUpdater update, IDocumentStorage storage, User user )
        {
            // The document is loaded fresh by id, changed in memory and saved once at the end.
            var doc = storage.LoadDocument<IDimensionItemsHolder>( update.DocumentId );
            foreach( UpdateItem item in update.Updates[0].ChildItems )
            {
                // Document-level properties: DBName applies to any holder, while the simulated and
                // step names apply only when the document is a Process and are ignored otherwise.
                if( item.Item == EDatabaseItem.DocumentProperty )
                {
                    switch( item.TableName )
                    {
                        case "DBName":
                            doc.DBName = item.NewValue.ToString();
                            break;
                        case "StepDBNameSim":
                            if( doc is Process.Process )
                                ( doc as Process.Process ).StepDBNameSim = item.NewValue.ToString();
                            break;
                        case "DBNameSim":
                            if( doc is Process.Process )
                                ( doc as Process.Process ).DBNameSim = item.NewValue.ToString();
                            break;
                        case "StepDBName":
                            if( doc is Process.Process )
                                ( doc as Process.Process ).StepDBName = item.NewValue.ToString();
                            break;
                    }
                }
                else
                {
                    // Dimension-level properties: the item is found by DimensionName in the
                    // holder's items. For example, TableName "DisplayName", DimensionName "Amount"
                    // and NewValue "Total" set the Amount item's display name to "Total".
                    DimensionItem dim = doc.Items[item.DimensionName];
                    switch( item.TableName )
                    {
                        case "DisplayName":
                            dim.DisplayName = item.NewValue.ToString();
                            break;
                        case "DBName":
                            dim.DBName = item.NewValue.ToString();
                            break;
                        case "Type":
                            ETypeKind type;
                            // The text is parsed ignoring case; if it does not parse, TryParse
                            // leaves type at the enum's default value, which is still assigned.
                            Enum.TryParse( item.NewValue.ToString(), true, out type );
                            dim.Type = type;
                            break;
                        case "Length":
                            // This case and the ones below it unbox or cast NewValue directly, so
                            // a value of another runtime type throws InvalidCastException and the
                            // document is not saved.
                            dim.Length = (int)item.NewValue;
                            break;
                        case "TranslationTable":
                            dim.TranslationTable = (DocumentReference<TranslationTable>)item.NewValue;
                            break;
                        case "Filter":
                            dim.Filter = (InsightObjectReference<Filter>)item.NewValue;
                            break;
                        case "IsEditable":
                            dim.IsEditable = (bool)item.NewValue;
                            break;
                        case "CategoryField":
                            dim.CategoryField = (bool)item.NewValue;
                            break;
                        case "URLField":
                            dim.URLField = (bool)item.NewValue;
                            break;
                        case "HtmlEncode":
                            dim.HtmlEncode = (bool)item.NewValue;
                            break;
                        case "DisplayField":
                            dim.DisplayField = (bool)item.NewValue;
                            break;
                        case "OverwriteField":
                            dim.OverwriteField = (bool)item.NewValue;
                            break;
                    }
                }
            }
            // The document is saved after all child items are applied, with the user passed
            // through to storage.
            storage.SaveDocument( doc, user );
        }
        /// <summary>
        /// Runs only the index-create items of one updater, one statement each, in the caller's
        /// transaction.
        /// </summary>
        private static void ExecuteCreateIndex( TableUpdater update, ConnectionInformation connection, IDbTransaction transaction )
        {
            foreach( UpdateItem updateItem in update.Updates )
            {
                if( updateItem.Item == EDatabaseItem.Index && updateItem.Operation == EDatabaseUpdateOperation.Create )
                {
                    ISQLQuery query = TableUpdaterUtil.GetQuery( updateItem, connection );
                    Execute( connection, transaction, query );
                }
            }
        }
        /// <summary>
        /// Single execution point for update statements; the SQL text is logged before it runs, so
        /// the log shows the statement that failed.
        /// </summary>
        private static void Execute( ConnectionInformation connection, IDbTransaction transaction, ISQLQuery sqlQuery )
        {
            _logger.Info(sqlQuery.GetSQL(connection));
            // A failing statement is logged and rethrown, so the caller can roll back.
            try
            {
                IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( connection, sqlQuery, transaction );
            }
            catch( Exception ex )
            {
                _logger.Error( "Can`t update table", ex );
                throw;
            }
        }

        /// <summary>
        /// Runs the table and column changes of one updater and keeps the table-name registry in
        /// step with them, inside the same transaction.
        /// </summary>
        private static void ModifyTable( TableUpdater update, ConnectionInformation connection, IDbTransaction transaction )
        {
            foreach( UpdateItem updateItem in update.Updates )
            {
                ISQLQuery query = TableUpdaterUtil.GetModifyQuery( updateItem, connection );
                // Null means the item is not a table or column change, for example an index, and
                // the item is skipped.
                if( query != null )
                {
                    Execute( connection, transaction, query );

                    CreateTable createTable = query as CreateTable;
                    if( createTable != null )
                    {
                        // Registration happens only after the create statement succeeds, because a
                        // failing create throws in Execute before this line.
                        IxbeDor.Insight.DataBaseManager.ConnectionManager.InsertTableName( new[] {createTable.TableName}, connection, transaction );
                    }

                    RenameTable rename = query as RenameTable;
                    if( rename != null )
                    {
                        // A rename moves the registry entry: the old name is removed before the
                        // new one is added.
                        IxbeDor.Insight.DataBaseManager.ConnectionManager.DeleteTableName( new[] { rename.OldName }, connection, transaction );
                        IxbeDor.Insight.DataBaseManager.ConnectionManager.InsertTableName( new[] { rename.NewName }, connection, transaction );
                    }
                }
            }
        }
        private static void ExecuteDropIndex( TableUpdater update, ConnectionInformation connection, IDbTransaction transaction )
        {
            foreach( UpdateItem updateItem in update.Updates )
            {
                if( updateItem.Item == EDatabaseItem.Index && updateItem.Operation == EDatabaseUpdateOperation.Drop )
                {
                    ISQLQuery query = TableUpdaterUtil.GetQuery( updateItem, connection );
                    Execute( connection, transaction, query );
                }
            }
        }

        /// <summary>
        /// Maps an index drop or create to its query and hands every other item to GetModifyQuery,
        /// so an index item with any other operation yields null.
        /// </summary>
        public static ISQLQuery GetQuery( UpdateItem updateItem, ConnectionInformation connection )
        {
            if( updateItem.Item == EDatabaseItem.Index )
            {
                if( updateItem.Operation == EDatabaseUpdateOperation.Drop )
                {
                    return new DropIndex( updateItem.Name, updateItem.TableName, false );
                }
                if( updateItem.Operation == EDatabaseUpdateOperation.Create )
                {
                    // The index columns are the names of the item's child items, in their order;
                    // for example, children Date and Id give an index on (Date, Id).
                    return new CreateIndex( updateItem.Name, updateItem.TableName,
                                            updateItem.ChildItems.Select( item => item.Name ).ToArray() )
                    {
                        IsClustered = updateItem.IsClustered
                    };
                }
            }

            return GetModifyQuery( updateItem, connection );
        }

        /// <summary>
        /// Maps table and column changes to SQL query objects; anything else returns null, which
        /// callers use to skip the item.
        /// </summary>
        private static ISQLQuery GetModifyQuery( UpdateItem updateItem, ConnectionInformation connection )
        {
            if( updateItem.Item == EDatabaseItem.Table )
            {
                switch( updateItem.Operation )
                {
                    case EDatabaseUpdateOperation.Drop:
                        return new DropTable( updateItem.Name );
                    case EDatabaseUpdateOperation.Create:
                        // The column list starts empty and is filled afterwards, because each
                        // column is built against createTable.Table, which exists only once the
                        // query object does.
                        var createTable = new CreateTable( updateItem.Name, true, new SQLColumn[0] );
                        createTable.Columns.AddRange( updateItem.ChildItems.Select( item =>
                                                                        {
                                                                            var column = new SQLColumn( createTable.Table, item.Name, item.Type )
                                                                                {
                                                                                    Length = item.Length
                                                                                };

                                                                            // On Oracle, ANSI string columns get an explicit
                                                                            // type text; a length of 4000 gives
                                                                            // "NVarChar2(4000)". Other databases and types leave
                                                                            // OracleStringType unset.
                                                                            if( connection.DatabaseType == EDatabaseType.Oracle
                                                                                && item.Type == DbType.AnsiString )
                                                                            {
                                                                                column.OracleStringType = string.Format( "NVarChar2({0})", item.Length );
                                                                            }

                                                                            return column;
                                                                        } ) );

                        
                        return createTable;
                    case EDatabaseUpdateOperation.Rename:
                        // Rename uses OldName as the current table name and Name as the new one.
                        return new RenameTable( updateItem.OldName, updateItem.Name );
                }
            }


            if( updateItem.Item == EDatabaseItem.Column )
            {
                switch( updateItem.Operation )
                {
                    case EDatabaseUpdateOperation.Drop:
                        // Column items name their table in TableName and the column in Name.
                        return new AlterTable( updateItem.TableName, ESQLColumnOperation.Drop, updateItem.Name );
                    case EDatabaseUpdateOperation.Create:
                        var query = new AlterTable( updateItem.TableName, ESQLColumnOperation.Add );
                        var column = new SQLColumn( query.Table, updateItem.Name, updateItem.Type )
                        {
                            Length = updateItem.Length
                        };
                        // Applies the same Oracle string override as for table creation.
                        if( connection.DatabaseType == EDatabaseType.Oracle
                                                                && updateItem.Type == DbType.AnsiString )
                        {
                            column.OracleStringType = string.Format( "NVarChar2({0})", updateItem.Length );
                        }
                        query.Columns.Add( column );
                        return query;
                    case EDatabaseUpdateOperation.Rename:
                        // The rename carries the type and length along with the old and new names.
                        return new RenameColumn( updateItem.TableName, updateItem.OldName, updateItem.Name, updateItem.Type, updateItem.Length );
                    // Change alters an existing column to the item's type and length, with the
                    // same Oracle override.
                    case EDatabaseUpdateOperation.Change:
                        var alterQuery = new AlterTable( updateItem.TableName, ESQLColumnOperation.Alter );
                        var alterColumn = new SQLColumn( alterQuery.Table, updateItem.Name, updateItem.Type )
                                          {
                                              Length = updateItem.Length
                                          };
                        if( connection.DatabaseType == EDatabaseType.Oracle
                                                                && updateItem.Type == DbType.AnsiString )
                        {
                            alterColumn.OracleStringType = string.Format( "NVarChar2({0})", updateItem.Length );
                        }
                        alterQuery.Columns.Add( alterColumn );
                        return alterQuery;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list holding the holder's items, with the fixed columns of its kind added
        /// by the matching updater. The holder's own list is not changed, though the item objects
        /// are shared. Holders of other types use the plain TableUpdater.
        /// </summary>
        public static List<DimensionItem> GetSpecialFields( IDimensionItemsHolder holder )
        {
            var columns = new List<DimensionItem>();
            columns.AddRange( holder.Items );

            TableUpdater updater = new TableUpdater() ;
            // The types are checked in this order and the first match wins.
            if( holder is TranslationTable )
            {
                updater = new TranslationTableUpdater();
            }
            else if( holder is ProcessMetric )
            {
                updater = new ProcessMetricTableUpdater();
            }
            else if( holder is Process.Process )
            {
                updater = new ProcessTableUpdater();
            }
            updater.AddSpecialFields( columns, holder );
            return columns;
        }

        /// <summary>
        /// The updater of the holder's kind, picked as GetSpecialFields picks it.
        /// </summary>
        private static TableUpdater CreateKindUpdater( IDimensionItemsHolder holder )
        {
            // Uses the same type checks in the same order as GetSpecialFields, so the columns and
            // the updater that builds statements from them belong to the same holder kind.
            TableUpdater updater = new TableUpdater() ;
            if( holder is TranslationTable )
            {
                updater = new TranslationTableUpdater();
            }
            else if( holder is ProcessMetric )
            {
                updater = new ProcessMetricTableUpdater();
            }
            else if( holder is Process.Process )
            {
                updater = new ProcessTableUpdater();
            }
            return updater;
        }

        /// <summary>
        /// Creates a table of the translation table's structure under tableName (its columns, the
        /// fixed dimension columns and its indexes) and registers the name. Returns what was
        /// created (the indexes among them, for callers that drop them by name afterwards).
        /// </summary>
        public static List<UpdateItem> CreateTable( TranslationTable structure, IDocumentStorage storage, ConnectionInformation data, string tableName,
            IDbConnection connection, IDbTransaction transaction, IndexCollection collection )
        {
            // Works on a deep clone, so renaming it to tableName leaves the passed structure and
            // its DBName unchanged.
            TranslationTable table = structure.DeepClone<TranslationTable>();
            table.DBName = tableName;
            var updater = new TranslationTableUpdater();
            // Fills updater.Updates with the create items for the clone.
            updater.CreateUpdater( table, null, null, data, collection, null );

            // Tables and columns come first and index creates second, since an index needs its
            // table to exist; all run in the caller's connection and transaction.
            foreach( UpdateItem item in updater.Updates.Where( item => item.Item != EDatabaseItem.Index ) )
            {
                ISQLQuery query = GetModifyQuery( item, data );
                if( query != null )
                {
                    _logger.Info( query.GetSQL( data ) );
                    IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( data, query, connection, transaction );
                }
            }
            // Only index creates are run from the list; index drops are not.
            foreach( UpdateItem item in updater.Updates.Where( item => item.Item == EDatabaseItem.Index && item.Operation == EDatabaseUpdateOperation.Create ) )
            {
                ISQLQuery query = GetQuery( item, data );
                _logger.Info( query.GetSQL( data ) );
                IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( data, query, connection, transaction );
            }
            // The name is registered once, after all statements have succeeded, inside the same
            // transaction.
            IxbeDor.Insight.DataBaseManager.ConnectionManager.InsertTableName( new[] { tableName }, data, transaction );
            // Returns the whole list, with table, column and index items alike, so the caller can
            // find the names of the created indexes.
            return updater.Updates;
        }

        /// <summary>
        /// Creates the data-load table of a holder under table's name: the holder's columns with
        /// the fixed ones of its kind, "__BatchId" (the load batch), and with createIdColumn an
        /// "__ID" column first. No indexes (CreateTableIndexes adds them after the load).
        /// registerTableName puts the name in the table-name registry.
        /// </summary>
        public static void CreateTableWithoutIndexes( IDimensionItemsHolder holder, IReadDocumentStorage storage, ConnectionInformation data, TableDescription table,
            IDbConnection connection, bool createIdColumn = false, bool registerTableName = false )
        {
            // The physical name comes from the table description for this connection, not from
            // holder.DBName.
            string tableName = table.GetDBTableName( data );
            // No transaction is passed, so each statement runs outside a transaction; the
            // index-collection argument is null here.
            foreach( UpdateItem item in GetDataLoadTableUpdates( holder, data, tableName, null, createIdColumn ).Where( item => item.Item != EDatabaseItem.Index ) )
            {
                ISQLQuery query = GetModifyQuery( item, data );
                if( query != null )
                {
                    _logger.Info( query.GetSQL( data ) );
                    IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( data, query, connection, null );
                }
            }
            if( registerTableName )
            {
                // Registration is optional and, like the statements, runs without a transaction.
                IxbeDor.Insight.DataBaseManager.ConnectionManager.InsertTableName( new[] { tableName }, data, null );
            }
        }

        /// <summary>
        /// Creates the holder's indexes on a table made by CreateTableWithoutIndexes; the names are
        /// registered in allIndexNames. isClustered, when given, overrides the holder's clustered
        /// setting for every index.
        /// </summary>
        public static void CreateTableIndexes( IDimensionItemsHolder holder, IReadDocumentStorage storage, ConnectionInformation data, TableDescription table,
            IDbConnection connection, IndexCollection allIndexNames, bool? isClustered )
        {
            // Recomputes the same update list as CreateTableWithoutIndexes for the same holder and
            // table name, so the index columns match the table's columns; this time the index
            // collection is passed in.
            string tableName = table.GetDBTableName( data );
            foreach( UpdateItem item in GetDataLoadTableUpdates( holder, data, tableName, allIndexNames, false )
                .Where( item => item.Item == EDatabaseItem.Index && item.Operation == EDatabaseUpdateOperation.Create ) )
            {
                if( isClustered.HasValue )
                {
                    // The override is written into the item itself before GetQuery reads
                    // IsClustered; for example, false makes every index non-clustered, while null
                    // keeps each item's own setting.
                    item.IsClustered = isClustered.Value;
                }
                ISQLQuery query = GetQuery( item, data );
                _logger.Info( query.GetSQL( data ) );
                IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( data, query, connection, null );
            }
        }

        /// <summary>
        /// The indexes the holder's own table carries by its definition.
        /// </summary>
        public static List<UpdateItem> GetIndexItems( IDimensionItemsHolder holder, IReadDocumentStorage storage, ConnectionInformation data )
        {
            // Builds the updates for the holder's own DBName with its special fields and no index
            // collection, then keeps only the index items.
            var updater = CreateKindUpdater( holder );
            updater.CreateTableUpdater( holder, holder.DBName, GetSpecialFields( holder ), data, null );
            return updater.Updates.Where( item => item.Item == EDatabaseItem.Index ).ToList();
        }

        private static List<UpdateItem> GetDataLoadTableUpdates( IDimensionItemsHolder holder, ConnectionInformation data, string tableName,
            IndexCollection indices, bool createIdColumn )
        {
            // Takes the special fields of the holder's kind and adds two data-load columns.
            // __BatchId is appended at the end unless a column with that database name already
            // exists, so it is never added twice; __ID goes first when requested.
            List<DimensionItem> columns = GetSpecialFields( holder );
            if( !columns.Any( item => item.DBName == "__BatchId" ) )
            {
                columns.Add( new DimensionItem { Id = "__BatchId", DBName = "__BatchId", Type = ETypeKind.Guid } );
            }
            if( createIdColumn )
            {
                // For example, a Process with item A and createIdColumn true gives [__ID,
                // __ProcessInstanceId, __Ordinal, __IsReopened, __FullPath, __CollapsedPath, A,
                // __BatchId].
                columns.Insert( 0, new DimensionItem { Id = "__ID", DBName = "__ID", Type = ETypeKind.Guid } );
            }
            var updater = CreateKindUpdater( holder );
            // The updater of the holder's kind turns the column list into table, column and index
            // items for tableName.
            updater.CreateTableUpdater( holder, tableName, columns, data, indices );
            return updater.Updates;
        }

        /// <summary>
        /// Drops the table and takes its name out of the table-name registry.
        /// </summary>
        public static void DropTable( ConnectionInformation information, string tableName, IDbTransaction transaction = null, IDbConnection connection = null )
        {
            // The drop and the registry removal share the transaction when one is given.
            ISQLQuery query = new DropTable( tableName );
            _logger.Info( query.GetSQL( information ) );
            // With no explicit connection, the transaction's connection is used; with neither,
            // null is passed.
            IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery( information, query, connection ?? transaction?.Connection, transaction );
            IxbeDor.Insight.DataBaseManager.ConnectionManager.DeleteTableName( new[] { tableName }, information, transaction );
        }

        public static void DropTable( string tableName, IDbConnection connection, ConnectionInformation information )
        {
            // Connection-only form, which runs without a transaction.
            DropTable( information, tableName, null, connection );
        }
    }

}
