/*
 * Abstract base for executors that overwrite stored rows: it deletes the rows in an overwrite date
 * window through IDataLoad, creates temp tables and registers them on the shared
 * ExecutionContainer, and builds INSERT…SELECT queries between tables. SortRecords separately
 * orders tasks into execution groups by walking each mapping document's joined sources, so deeper
 * sources land in earlier groups. Each group is split into parallel and non-parallel tasks.
 * Derived classes supply table names, columns, date fields and overwrite rules through the
 * abstract hooks. DeleteOldItems and CreateTempTable read _container, so it has to be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using log4net;

namespace IxbeDor.Insight.DashboardServer
{
    public abstract class ExecutorWithRewrite : MultyDocumentExecuter
    {
        /// <summary>
        /// Shared execution state: DeleteOldItems reads its BatchId and CreateTempTable appends to
        /// its table lists. Nothing in this class assigns it, so a derived class must set it before
        /// either call.
        /// </summary>
        protected ExecutionContainer _container;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExecutorWithRewrite));

        protected ExecutorWithRewrite(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step)
            : base(job, config, adapter, step)
        {

        }
        /// <summary>
        /// Uses the column scheme chosen by the derived class's GetColumnsScheme.
        /// </summary>
        protected virtual int DeleteOldItems(Task item, InfoContainer container)
        {
            return DeleteOldItems(item, container, GetColumnsScheme());
        }

        protected int DeleteOldItems(Task item, InfoContainer container, EColumnsScheme columnsScheme)
        {
            // The window comes from the container's overwrite dates; the same filter's FromDate
            // and ToDate are what the log line reports.
            var filter = new DateFilter(container.StartOverwriteDate, container.EndOverwriteDate);
            string tableName = GetTableName(item, out var tempTable);
            IDataLoad dataLoad = GlobalServiceProvider.GetService<IDataLoad>();

            var overWriteColumns = GetOverWriteColumn(item);
            var separateDateRange = GetSeparateDateRangeByOverwriteDimension(item);
            try
            {
                IDimensionItemsHolder dimensionItemsHolder = item.GetItemHolder();
                string timeDimensionId = GetDateFieldNames(item);
                // The delete itself is done by IDataLoad, which receives the overwrite columns,
                // the end-date inclusion rule, the batch id and the container's temp table name;
                // the returned value is the row count it reports.
                var deletedCount = dataLoad.DeleteOldItems(tableName, overWriteColumns,
                    columnsScheme, filter, IsIncludeEndDate(container), timeDimensionId, _container.BatchId,
                    separateDateRange, container.TempTableName);
                // A holder with no time dimension is logged as an all-time delete, so no date
                // window appears in the message.
                if (string.IsNullOrEmpty(dimensionItemsHolder.TimeDimensionId))
                    _logger.InfoFormat("Deleted {0} items from '{1}' with time range All", deletedCount, tableName);
                else
                    _logger.InfoFormat("Deleted {0} items from '{1}' with time range from:{2} to: {3}", deletedCount, tableName,
                        filter.FromDate, filter.ToDate);
                return deletedCount;
            }
            catch (FaultException<ExceptionWrapFault<IxbeDorDBException>> fex)
            {
                // Only this fault type is logged here before rethrowing; other exceptions pass up
                // unlogged.
                _logger.Error($"Couldn't Clear Old items from ({tableName}).", fex);
                throw;
            }
        }

        /// <summary>
        /// Groups tasks by dependency depth, with the deepest sources first. Example: A joins B and
        /// B joins C. Trees give A0, B1, C2 from A; B0, C1 from B; C0 from C. After the descending
        /// sort, C is taken at level 2, B at level 1 and A at level 0, giving groups C, then B,
        /// then A.
        /// </summary>
        protected static List<SortedResultItem> SortRecords(List<Task> tasks)
        {
            var nodes = new List<SortTreeNode>();
            // ToDictionary throws if two tasks share a Document.Id, so document ids must be unique
            // within the list.
            var index = tasks.ToDictionary(task => task.Document.Id);

            foreach (Task task in tasks)
            {
                var document = GetDBMappingDocument(task);
                if (document != null)
                {
                    /* build tree models for sorting */
                    var hashSet = new HashSet<Guid>();
                    // The set holds the ids on the current path only, starting with the root, so
                    // BuildTree can detect a document that refers back to an ancestor.
                    hashSet.Add(document.Id);
                    BuildTree(nodes, document, index, 0, hashSet);
                }
            }

            nodes.Sort(delegate (SortTreeNode node, SortTreeNode treeNode)
            {
                // Compares in reverse, so higher levels come first.
                return treeNode.Level.CompareTo(node.Level);
            });
            var proceededTasks = new HashSet<Guid>();
            Dictionary<int, SortedResultItem> dict = new Dictionary<int, SortedResultItem>();
            int order = 0;

            foreach (var sortTreeModel in nodes)
            {
                // Dedup is by Task.Event. Because of the descending sort, a task's first node is
                // its deepest occurrence, and shallower duplicates are dropped.
                if (!proceededTasks.Contains(sortTreeModel.Task.Event))
                {
                    proceededTasks.Add(sortTreeModel.Task.Event);
                    if (!dict.ContainsKey(sortTreeModel.Level))
                    {
                        // The group's Level is the running order counter, not the tree depth. In
                        // the example above, C's group gets 0, B's 1 and A's 2.
                        dict.Add(sortTreeModel.Level, new SortedResultItem(order));
                        order++;
                    }

                    if (sortTreeModel.Parallel)
                    {
                        dict[sortTreeModel.Level].ParallelTasks.Add(sortTreeModel.Task);
                    }
                    else
                    {
                        dict[sortTreeModel.Level].NotParallelTasks.Add(sortTreeModel.Task);
                    }
                }
            }
            var result = dict.Select(pair => pair.Value).ToList();
            // Dictionary enumeration order is not something to rely on, so the groups are
            // re-sorted by their order counter.
            result.Sort(delegate (SortedResultItem item, SortedResultItem resultItem)
            {
                return item.Level.CompareTo(resultItem.Level);
            });
            PrintLog(result);
            return result;
        }

        /// <summary>
        /// Adds one node for the document at the given depth, then recurses into every joined
        /// source one level deeper.
        /// </summary>
        private static void BuildTree(List<SortTreeNode> nodes, IDBMappingDocument document,
            Dictionary<Guid, Task> index, int level, HashSet<Guid> hashSet)
        {
            if (document == null)
                return;

            // A document that is not among the tasks stops the descent, so its own sources are not
            // reached through it.
            if (!index.TryGetValue(document.Id, out Task sourceTask))
                return;

            SortTreeNode sortTreeModel = new SortTreeNode(sourceTask, level);
            nodes.Add(sortTreeModel);
            sortTreeModel.Parallel = IsTaskParallel(document);

            foreach (DBMappingSourceBase mappingSource in document.DBMapping.RootSources.TreeAsEnumerable(_ => _.JoinedSources).ToList())
            {
                if (mappingSource.SourceDocument != null && !hashSet.Contains(mappingSource.SourceDocument.Id))
                {
                    // Adding before the recursion and removing after it lets a source shared by
                    // two branches be visited on each branch, while a reference back to an
                    // ancestor is still caught.
                    hashSet.Add(mappingSource.SourceDocument.Id);
                    BuildTree(nodes, mappingSource.SourceDocument.Document as IDBMappingDocument, index, level + 1, hashSet);
                    hashSet.Remove(mappingSource.SourceDocument.Id);
                }
                else
                {
                    // Reached both for a source already on the current path and for a source whose
                    // SourceDocument is null.
                    _logger.Warn("Document has cyclic reference");
                }
            }
        }

        /// <summary>
        /// A document counts as parallel only when it stores data to the database and its
        /// connection is linked by id, is absent, or is not a multiple connection. In addition,
        /// every joined source must be a DataSourceTable or another holder that stores to the
        /// database.
        /// </summary>
        private static bool IsTaskParallel(IDBMappingDocument document)
        {
            if (document.StoreDataToDatabase)
            {
                if (IsConnectionIdLinked(document)
                    || GetMapping(document).GetBaseConnection() == null
                    || !GetMapping(document).GetBaseConnection().IsMultipleConnection)
                {
                    return document.DBMapping.RootSources.TreeAsEnumerable(_ => _.JoinedSources)
                        .All(b => b.SourceDocument != null && (b.SourceDocument.Document is DataSourceTable ||
                                  ((IDimensionItemsHolder)b.SourceDocument.Document).StoreDataToDatabase));
                }
            }
            return false;
        }

        private static IDBMappingDocument GetDBMappingDocument(Task task)
        {
            if (task.Document is MetricPool metricPool)
            {
                // The template takes the pool's id and name, so BuildTree's lookup by document.Id
                // matches the pool's task in the index and logs show the pool's name. This changes
                // the template object itself.
                metricPool.Template.Id = metricPool.Id;
                metricPool.Template.Name = metricPool.Name;
                return metricPool.Template;
            }

            return task.Document as IDBMappingDocument;
        }

        protected static bool IsConnectionIdLinked(IIdentifiable document)
        {
            // Checks whether the mapping fills the "__ConnectionId" column through a
            // find-from-source mapping.
            return GetMapping(document).HasFindFromSourceMapping("__ConnectionId");
        }

        /// <summary>
        /// Writes one debug entry listing each group's order and its non-parallel and parallel task
        /// names.
        /// </summary>
        private static void PrintLog(List<SortedResultItem> sortedItems)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine();
            foreach (var sortedResultItem in sortedItems)
            {
                builder.AppendLine($"Level {sortedResultItem.Level} ");
                if (sortedResultItem.NotParallelTasks.Count > 0)
                    builder.AppendLine($"    Not Parallel: {string.Join(", ", sortedResultItem.NotParallelTasks.Select(task => task.Document?.Name))} ");
                if (sortedResultItem.ParallelTasks.Count > 0)
                {
                    builder.AppendLine($"    Parallel    : {string.Join(", ", sortedResultItem.ParallelTasks.Select(task => task.Document?.Name))} ");
                }
            }
            _logger.Debug(builder);
        }


        /// <summary>
        /// Creates the table through IDataLoad and registers it on _container, both in
        /// CreatedRecordTable and as the holder's on-demand table, so later work on the same
        /// container can find it.
        /// </summary>
        protected TableDescription CreateTempTable(IDimensionItemsHolder dimensionItemsHolder, IDataLoad dataLoad, bool createIdColumn = false)
        {
            #region check arguments

            if (dimensionItemsHolder == null)
            {
                throw new ArgumentNullException(nameof(dimensionItemsHolder));
            }

            if (dataLoad == null)
            {
                throw new ArgumentNullException(nameof(dataLoad));
            }

            #endregion

            TableDescription tableDescription = dataLoad.CreateDataLoadTable(dimensionItemsHolder, createIdColumn);
            _container.CreatedRecordTable.Add(tableDescription);
            _container.AddOnDemandTable(dimensionItemsHolder, tableDescription);
            return tableDescription;
        }

        protected SqlInsert CreateInsertToTableQuery(TableDescription sourceTable, TableDescription resultTable,
            IDimensionItemsHolder dimensionItemsHolder, bool distinct = false)
        {
            #region check arguments

            if (dimensionItemsHolder == null)
            {
                throw new ArgumentNullException("dimensionItemsHolder");
            }

            #endregion

            // The column list is each item's DBName plus "__BatchId". For example, items Region
            // and Amount give [Region, Amount, __BatchId].
            var strings = dimensionItemsHolder.Items.Select(item => item.DBName)
                .Concat("__BatchId").ToArray();

            return CreateInsertToTableQuery(sourceTable, resultTable, strings, distinct);
        }

        /// <summary>
        /// Builds INSERT INTO result (cols) SELECT [DISTINCT] cols FROM source, using the same
        /// names on both sides, so both tables must contain every listed column.
        /// </summary>
        protected SqlInsert CreateInsertToTableQuery(TableDescription sourceTable, TableDescription resultTable, IEnumerable<string> columnNames, bool distinct = false)
        {
            #region check arguments

            if (sourceTable == null)
            {
                throw new ArgumentNullException("sourceTable");
            }

            if (resultTable == null)
            {
                throw new ArgumentNullException("resultTable");
            }
            if (columnNames == null)
            {
                throw new ArgumentNullException("columnNames");
            }
            #endregion

            // Materialized once, because the names are enumerated twice: once for the source
            // columns and once for the result columns.
            var columnNamesCollection = columnNames.AsCollection();

            var sourceSqlTable = sourceTable.GetSqlTable();

            var sourceSqlColumns = columnNamesCollection.Select(name => new SqlColumn(sourceSqlTable, name));

            var sqlSelect = new SqlSelect(sourceSqlTable, sourceSqlColumns) { Distinct = distinct };

            var resultSqlTable = resultTable.GetSqlTable();

            var resultSqlColumns = columnNamesCollection.Select(name => new SqlColumn(resultSqlTable, name)).ToArray();

            return new SqlInsert(resultSqlTable, sqlSelect, resultSqlColumns);
        }

        protected abstract string GetDateFieldNames(Task item);

        protected abstract bool IsIncludeEndDate(InfoContainer container);

        /// <summary>
        /// Returns the start of the range and gives the end through the out parameter.
        /// </summary>
        protected abstract DateTime GetDeleteRange(InfoContainer container, out DateTime to, Task task);

        protected abstract string GetTableName(Task item, out bool isTempTable);

        protected abstract EColumnsScheme GetColumnsScheme();

        protected abstract List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item);

        protected abstract bool GetSeparateDateRangeByOverwriteDimension(Task item);

        protected abstract void BeforeExecute(Task task, InfoContainer container);

        protected abstract void AfterExecute(Task task, InfoContainer container);
    }


    /// <summary>
    /// One occurrence of a task found while walking a mapping tree, at its depth from the root
    /// document.
    /// </summary>
    internal class SortTreeNode
    {
        public Task Task;
        public int Level;
        public bool Parallel;

        public SortTreeNode(Task task, int level)
        {
            Task = task;
            Level = level;
        }

        public SortTreeNode()
        {
        }

        public override string ToString()
        {
            return string.Format("Level {0} Name {1} Parallel {2}", Level, Task.EventName, Parallel);
        }
    }
    /// <summary>
    /// One execution group: Level is its position in the run order, and its tasks are split by
    /// whether they may run in parallel.
    /// </summary>
    public class SortedResultItem
    {
        private int _level;
        private readonly List<Task> _parallelTasks = new List<Task>();
        private readonly List<Task> _notParallelTasks = new List<Task>();

        public SortedResultItem(int level)
        {
            _level = level;
        }

        /// <summary>
        /// The given list becomes the parallel list itself rather than a copy.
        /// </summary>
        public SortedResultItem(int level, List<Task> tasks)
        {
            _level = level;
            _parallelTasks = tasks;
        }

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public List<Task> ParallelTasks => _parallelTasks;
        public List<Task> NotParallelTasks => _notParallelTasks;
    }
}
