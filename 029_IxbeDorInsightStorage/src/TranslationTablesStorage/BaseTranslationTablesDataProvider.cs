/*
 * Rebuilds translation-table database tables by staging and swapping. Merge creates a staging
 * table named by GetGuidTableName and bulk-loads the given rows into it. It can also copy in live
 * rows whose __ItemId is missing from the new rows. Then, under a process-wide lock, it drops the
 * live table, renames the staging table in its place and updates the index name registry.
 * MergeStatic trims element keys to the table's items before handing off to Merge.
 * DeployDimensions runs this for a set of tables inside one transaction, adding one localized
 * table per custom locale for localizable tables.
 */
namespace IxbeDor.Insight.Storage.TranslationTablesStorage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.Annotations;
    using IxbeDor.Insight.DataBaseManager;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Adapter;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataLoad;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema;
    using IxbeDor.Insight.DataDefs.Interfaces;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DataDefs.Process.Interfaces;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;

    /// <summary>
    /// Instances carry the storage, connection information and project definition that
    /// DeployDimensions needs; the merge helpers are static and take everything as arguments.
    /// </summary>
    public class BaseTranslationTablesDataProvider : IProblemDescriptions, IDeploymentManager
    {
        protected readonly IDocumentStorage Repository;

        private readonly ConnectionInformation _information;

        /// <summary>
        /// Set only by the three-argument constructor, so the two-argument constructor leaves it
        /// null; DeployDimensions hands it to ProjectStorageHolder.
        /// </summary>
        private readonly ProjectDefinition _projectDefinition;

        private readonly IList<ProblemDescription> _problemDescriptions = new List<ProblemDescription>();

        /// <summary>
        /// Static, so swaps of any table from any instance in this process run one at a time.
        /// </summary>
        private static readonly object MergeLock = new object();

        public BaseTranslationTablesDataProvider(IDocumentStorage repository, ConnectionInformation information)
        {
            this.Repository = repository;
            this._information = information;
        }

        public BaseTranslationTablesDataProvider(IDocumentStorage repository, ConnectionInformation information, ProjectDefinition projectDefinition)
            : this(repository, information)
        {
            this._projectDefinition = projectDefinition;
        }

        [NotNull]
        public IList<ProblemDescription> ProblemDescriptions => this._problemDescriptions;

        /// <summary>
        /// Changes the caller's elements in place: each loses the keys that are not among the
        /// table's items, then each becomes an Event with an empty document id carrying the
        /// remaining values.
        /// </summary>
        public static void MergeStatic(TranslationTable dimensionStructure, List<TranslationTableElement> srcElements, ConnectionInformation data, bool preserveOldValues, IDocumentStorage storage, IDbConnection connection = null, IDbTransaction dbTransaction = null, string dbName = null, IndexCollection collection = null)
        {
            foreach (TranslationTableElement element in srcElements)
            {
                element.Keys.Where(s => !dimensionStructure.Items.Contains(s)).ToList().ForEach(s => element.Remove(s));
            }

            Merge(dimensionStructure, srcElements.Select(element => new Event(Guid.Empty, element.Values.ToArray())).ToList(), data, false, storage, connection, dbTransaction, dbName, collection);
        }

        public static void Merge(TranslationTable dimensionStructure, IEnumerable<IEvent> srcElements, ConnectionInformation data, bool preserveOldValues, IDocumentStorage storage, IDbConnection connection = null, IDbTransaction dbTransaction = null, string dbName = null, IndexCollection collection = null)
        {
            string tableName = dimensionStructure.DBName;
            // A non-empty dbName sends the merge to another table built with the same columns,
            // which is how localized tables are written; the table's own DBName is then not
            // touched.
            if (!string.IsNullOrEmpty(dbName))
            {
                tableName = dbName;
            }

            string tableTempName = StorageSchemaDefinition.GetGuidTableName();

            IDataAccessService service;
            GlobalServiceProvider.TryGetService(out service);

            List<UpdateItem> updatedItems = new List<UpdateItem>();
            IDbConnection callerConnection = connection;
            IDbTransaction callerTransaction = dbTransaction;
            bool swapped = false;
            try
            {
                // Index names are read here only if the caller supplied none; DeployDimensions
                // fetches them once and shares them across all its merges.
                if (collection == null)
                {
                    collection = ConnectionManager.GetAllIndexName(data, dbTransaction);
                }

                // Creates the staging table from the table's structure; the returned items record
                // what was created, and on PostgreSQL the index creations among them are dropped
                // again if the swap never happens.
                updatedItems = TableUpdaterUtil.CreateTable(dimensionStructure, storage, data, tableTempName, connection, dbTransaction, collection);

                FastInsert fastInsert = GetInsert(tableTempName, dimensionStructure);
                DefaultDBItemsSaver opsaver = new DefaultDBItemsSaver(data, null, fastInsert, connection);
                opsaver.Transaction = dbTransaction;
                foreach (IEvent evt in srcElements)
                {
                    opsaver.AddRow(evt.Data);
                }

                // All new rows reach the staging table before anything touches the live table, so
                // a failure up to here leaves the live table as it was.
                opsaver.Save();

                // create sql query, insert fields only from new st table
                string[] select = dimensionStructure.Items.Select(el => el.DBName).ToList().ToArray();

                // insert old values
                if (preserveOldValues)
                {
                    // Anti-join: selects live rows with no staging row of the same __ItemId and
                    // inserts them into staging. For example, live ids A and B and new ids B and C
                    // give staging rows A, B and C, with B taking the new values.
                    Select selectPrevValues = new Select(tableName, select);
                    selectPrevValues.UseAlias = false;

                    SQLTable tempTable = new SQLTable(tableTempName);
                    selectPrevValues.AddJoin(EJoinType.Left, tempTable, new SQLMathExpression(new ISQLOperand[] { new SQLColumn(tempTable, "__ItemId"), SQLOperator.Equal, new SQLColumn(selectPrevValues.From, "__ItemId") }));
                    selectPrevValues.Where = new SQLMathExpression(new ISQLOperand[] { new SQLColumn(tempTable, "__ItemId"), SQLOperator.IsNull });
                    Insert insert = new Insert(tableTempName, selectPrevValues, select);
                    SQLQueryExecutor.ExecuteNonQuery(data, insert, connection, dbTransaction);
                }

                lock (MergeLock)
                {
                    bool needRollback = false;
                    bool needClose = false;
                    // With a caller transaction the swap joins it, and commit or rollback stays
                    // with the caller; otherwise a transaction, and if needed a connection, is
                    // opened here and owned by this block.
                    if (dbTransaction == null)
                    {
                        if (connection == null)
                        {
                            connection = ConnectionManager.GetDBConnection(data);
                            ConnectionManager.OpenConnection(connection, data);
                            needClose = true;
                        }

                        dbTransaction = connection.BeginTransaction();
                        needRollback = true;
                    }

                    try
                    {
                        // remove old table
                        DropTable drt = new DropTable(tableName);
                        // The live table must be dropped before the rename, because the staging
                        // table takes over its name.
                        SQLQueryExecutor.ExecuteNonQuery(data, drt, connection, dbTransaction);

                        // rename table
                        RenameTable rtName = new RenameTable(tableTempName, tableName);
                        SQLQueryExecutor.ExecuteNonQuery(data, rtName, connection, dbTransaction);

                        // update all index information
                        ConnectionManager.DeleteTableName(Enumerable.Repeat(tableTempName, 1), data, dbTransaction);
                        // Paired with the delete above: the registry drops the staging name and
                        // records the live name now held by the renamed table.
                        ConnectionManager.InsertTableName(Enumerable.Repeat(tableName, 1), data, dbTransaction);

                        if (needRollback)
                        {
                            dbTransaction.Commit();
                        }

                        // Set only once the swap has gone through; the outer finally uses it to
                        // decide whether the created indexes are left over.
                        swapped = true;
                    }
                    catch (Exception)
                    {
                        if (needRollback)
                        {
                            dbTransaction.Rollback();
                        }

                        // Rethrown after the rollback, so the outer finally still runs and drops
                        // the staging table.
                        throw;
                    }
                    finally
                    {
                        if (needClose)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            finally
            {
                // Runs on success and failure alike, on the caller's original connection and
                // transaction rather than on any opened for the swap.
                DropTable drt = new DropTable(tableTempName);
                SQLQueryExecutor.ExecuteNonQuery(data, drt, callerConnection, callerTransaction);
                // On PostgreSQL, the indexes created for the temp table are dropped by name
                // afterwards, unless the swap succeeded and they now belong to the live table.
                if (!swapped && data.DatabaseType == EDatabaseType.PostgreSQL)
                {
                    foreach (UpdateItem item in updatedItems)
                    {
                        if (item.Item == EDatabaseItem.Index && item.Operation == EDatabaseUpdateOperation.Create)
                        {
                            DropIndex drtIndex = new DropIndex(item.Name, item.TableName);
                            SQLQueryExecutor.ExecuteNonQuery(data, drtIndex, callerConnection, callerTransaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column order follows translationTable.Items, and row values must match that order.
        /// </summary>
        private static FastInsert GetInsert(string s, TranslationTable translationTable)
        {
            FastInsert fi = new FastInsert(s, false);
            foreach (DimensionItem item in translationTable.Items)
            {
                DbType type = Common.TypeUtils.TypeConversion.ConvertToDbType(item.Type);
                fi.AddColumn(item.DBName, type);
            }

            return fi;
        }

        /// <summary>
        /// Deploys all given tables in one transaction on a connection opened here: any failure
        /// rolls back every table's changes and rethrows, and the using block disposes the
        /// connection.
        /// </summary>
        public void DeployDimensions(TranslationTable[] dimensions)
        {
            ProjectStorageHolder project = new ProjectStorageHolder(this.Repository, this._projectDefinition);

            ConnectionInformation connectionInfo = this._information;
            using (IDbConnection connection = ConnectionManager.GetDBConnection(connectionInfo))
            {
                ConnectionManager.OpenConnection(connection, connectionInfo);
                IDbTransaction transaction = connection.BeginTransaction();
                try
                {
                    this.DeployDimensions(dimensions, project, connection, transaction, connectionInfo);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        private void DeployDimensions(IEnumerable<TranslationTable> dimensions, ProjectStorageHolder project, IDbConnection connection, IDbTransaction transaction, ConnectionInformation data)
        {
            // Translation maps are cached per locale across all tables, so each locale's map is
            // fetched at most once per deployment.
            Dictionary<string, ReadOnlyDictionary<string, string>> translationMaps = new Dictionary<string, ReadOnlyDictionary<string, string>>();
            IndexCollection indexCollection = ConnectionManager.GetAllIndexName(data, transaction);
            foreach (TranslationTable tranlationTable in dimensions)
            {
                if (tranlationTable.TableKind == ETranslationTableKind.Static)
                {
                    // Static tables get missing booleans set to false, then their content is
                    // replaced by the static elements with no old rows kept.
                    UpdateBooleanItems(tranlationTable);
                    MergeStatic(tranlationTable, tranlationTable.StaticElements, data, false, project.Work, connection, transaction, collection: indexCollection);
                }
                else
                {
                    // Non-static tables are rebuilt with no new rows and preserveOldValues on, so
                    // every live row is copied into the new table; for example, a table with 10
                    // rows keeps those 10 rows.
                    Merge(tranlationTable, Enumerable.Empty<Event>(), data, true, project.Work, connection, transaction, collection: indexCollection);
                }

                if (tranlationTable.IsLocalizable)
                {
                    foreach (string customLocale in project.LocalizationTables.LocalizationSettings.GetCustomLocales())
                    {
                        if (!translationMaps.ContainsKey(customLocale))
                        {
                            translationMaps.Add(customLocale, project.LocalizationTables.GetTranslationMap(customLocale));
                        }

                        // One localized table per custom locale, named from the table's DBName and
                        // the locale.
                        string tableName = StorageSchemaDefinition.GetLocalizedTranslationTableDbName(tranlationTable.DBName, customLocale);
                        // Only static tables get translated rows; the other kinds get no events
                        // and nothing preserved, so their localized table is swapped in with no
                        // rows.
                        IEnumerable<IEvent> events =
                            tranlationTable.TableKind == ETranslationTableKind.Static
                                ? GetTranslatedStaticElements(tranlationTable, translationMaps[customLocale])
                                : Enumerable.Empty<IEvent>();
                        Merge(tranlationTable, events, data, false, this.Repository, connection, transaction, tableName, indexCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Fills null boolean cells of the static elements with false, in place; tables without
        /// boolean items are left untouched.
        /// </summary>
        private static void UpdateBooleanItems(TranslationTable translationTable)
        {
            List<DimensionItem> booleanItems = translationTable.Items.Where(item => item.Type == ETypeKind.Bool).ToList();
            if (booleanItems.Any())
            {
                foreach (TranslationTableElement element in translationTable.StaticElements)
                {
                    foreach (DimensionItem booleanItem in booleanItems.Where(item => element[item.Id] == null))
                    {
                        element[booleanItem.Id] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each element is copied, so the source keeps its original Name. Only the "Name" value is
        /// translated, and a null or empty translation falls back to the original; for example, if
        /// Translate returns an empty string for a name, that row keeps its original name.
        /// </summary>
        private static IEnumerable<IEvent> GetTranslatedStaticElements(TranslationTable srcDimension, ReadOnlyDictionary<string, string> translationMap)
        {
            List<IEvent> translatedEvents = new List<IEvent>();
            foreach (TranslationTableElement el in srcDimension.StaticElements)
            {
                TranslationTableElement localized = new TranslationTableElement();
                localized.AddRange(el);
                string translate = LocalizationTables.Translate((string)localized["Name"], translationMap);
                if (string.IsNullOrEmpty(translate))
                {
                    translate = (string)localized["Name"];
                }

                localized["Name"] = translate;

                translatedEvents.Add(new Event(srcDimension.DocumentId, localized.Values.ToArray()));
            }

            return translatedEvents;
        }
    }
}
