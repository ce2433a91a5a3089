using System;
using log4net;
using IxbeDor.Insight.Common;
using System.Text;
using System.Linq;
using System.Data;
using IxbeDor.Insight.DataDefs;
using System.IO;
using System.Threading;
using System.Runtime.ExceptionServices;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.Storage;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.StateEngine;

namespace IxbeDor.Insight.DashboardServer
{
#if false // repeat: SortedResultItem is built from ExecutorWithRewrite.cs (the fuller copy: also a (level, tasks) constructor and a settable Level)
    public class SortedResultItem
    {
        private readonly List<Task> _parallelTasks;
        private readonly List<Task> _notParallelTasks;
        private readonly int _level;

        public SortedResultItem(int level)
        {
            _parallelTasks = new List<Task>();
            _notParallelTasks = new List<Task>();

            _level = level;
        }

        public List<Task> ParallelTasks
        {
            get
            {
                return _parallelTasks;
            }
        }

        public List<Task> NotParallelTasks
        {
            get
            {
                return _notParallelTasks;
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }
        }
    }
#endif
    public class DataloadRunner : IExecutor
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DataloadRunner));

        private JobSettings _job;

        private SQLConfig _config;
        private NewSQLAdapter _adapter;
        private ExecutionStep _step;
        private FileStorageManager _fileManager;

        private ExecutionContainer _container;
        private List<Task> _tasks = new List<Task>();
        private Exception _threadException;

        public DataloadRunner(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step = null)
        {
            this._job = job;

            _config = config;
            _adapter = adapter;
            _step = step;

            var filePathSettings = FilePathSettings.Create(config.GetCurrentProject, config.TenantFolder, true, config.AloowFullPath);

            _fileManager = new FileStorageManager(filePathSettings, EStorageContainerType.DataSourceFile);
        }

        public List<Task> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        public ExecutionStep Step
        {
            get { return _step; }
            set { _step = value; }
        }

        public void Execute(ExecutionContainer executionContainer)
        {
            _container = executionContainer;
            var start = DateTime.Now;

            try
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message,
                    string.Format(_job.Automatic ? Resource.AutomaticTaskStart : Resource.ManualTaskStart, _job)));

                // The guids are taken before FilterTasks, so the task-level caches are filled and
                // cleared for every task, including the ones that are filtered out.
                List<Guid> guids = this.Tasks.Select(task => task.Event).ToList();

                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("<FromDate>", _job.StartDate, DbType.DateTime));
                parameters.Add(new SqlParam("<ToDate>", _job.EndDate, DbType.DateTime));

                _config.ReadersManager.ExecuteCaches(ECreateLifecycle.OnBatchStart, guids, parameters);

                this.FilterTasks(this.Tasks);
                List<SortedResultItem> resultSequence = SortRecords(this.Tasks);

                RunExtractors(resultSequence);

                this._config.ReadersManager.ClearCache(EExpireLifecycle.OnBatchEnd, guids);

                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, String.Format(Resource.TaskFinish, string.Empty, _step?.Name, _job.GetTaskInfo(), Environment.MachineName, (DateTime.Now - start))));
            }
            catch (Exception ex)
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, String.Format(Resource.TaskFailed, string.Empty, _step?.Name, _job.GetTaskInfo(), Environment.MachineName, (DateTime.Now - start)), ex));
                throw;
            }
        }

        protected static List<SortedResultItem> SortRecords(List<Task> tasks)
        {
            List<SortTreeNode> nodes = new List<SortTreeNode>();

            // Throws if two tasks share a document id, because ToDictionary does not allow
            // duplicate keys.
            Dictionary<Guid, Task> index = tasks.ToDictionary(task => task.Document.Id);

            //Build tree
            foreach (Task task in tasks)
            {
                IDBMappingDocument document = GetDBMappingDocument(task);

                if (document != null)
                {
                    HashSet<Guid> hashSet = new HashSet<Guid>();
                    hashSet.Add(document.Id);

                    BuildTree(nodes, document, index, 0, hashSet);
                }
            }

            //Sort in reverse level
            nodes.Sort((SortTreeNode node, SortTreeNode treeNode) => { return treeNode.Level.CompareTo(node.Level); });

            HashSet<Guid> processed = new HashSet<Guid>();
            //Fill result
            Dictionary<int, SortedResultItem> result = new Dictionary<int, SortedResultItem>();
            int resultIndex = 0;
            foreach (SortTreeNode node in nodes)
            {
                if (!processed.Contains(node.Task.Event))
                {
                    processed.Add(node.Task.Event);
                    
                    if (!result.ContainsKey(node.Level))
                    {
                        // SortedResultItem.Level is a running index rather than the tree depth;
                        // because the nodes come in descending depth, index 0 is the deepest level
                        // and the ascending sort below keeps that order.
                        result.Add(node.Level, new SortedResultItem(resultIndex));

                        resultIndex++;
                    }

                    if(node.Parallel)
                    {
                        result[node.Level].ParallelTasks.Add(node.Task);
                    }
                    else
                    {
                        result[node.Level].NotParallelTasks.Add(node.Task);
                    }
                }
            }

            List<SortedResultItem> resultSequence = result.Select(pair => pair.Value).ToList();

            //Sort level in asc
            resultSequence.Sort((SortedResultItem item, SortedResultItem resultItem) =>
            {
                return item.Level.CompareTo(resultItem.Level);
            });

            PrintLog(resultSequence);

            return resultSequence;
        }

        private static void BuildTree(List<SortTreeNode> nodes, IDBMappingDocument document, Dictionary<Guid, Task> index, int level, HashSet<Guid> hashSet)
        {
            if (document == null)
            {
                return;
            }

            Task findTask;

            // Source documents that have no task in this run are not added, and neither is
            // anything beneath them.
            if (!index.TryGetValue(document.Id, out findTask))
            {
                return;
            }

            SortTreeNode node = new SortTreeNode(findTask, level);
            nodes.Add(node);

            node.Parallel = IsTaskParallel(document);
            
            // The hash set holds the documents on the current path only: each id is added before
            // the recursion and removed after it, so a document shared by two branches is still
            // visited in both, and only a document that appears again on its own path is skipped.
            foreach (DBMappingSourceBase source in document.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources).ToList())
            {
                if (source.SourceDocument != null && !hashSet.Contains(source.SourceDocument.Id))
                {
                    hashSet.Add(source.SourceDocument.Id);

                    BuildTree(nodes, source.SourceDocument.Document as IDBMappingDocument, index, level + 1, hashSet);

                    hashSet.Remove(source.SourceDocument.Id);
                }
                else
                {
                    // This also runs when SourceDocument is null, not only for a repeated id.
                    _logger.Warn("Document has cyclic reference");
                }
            }
        }

        private static bool IsTaskParallel(IDBMappingDocument document)
        {
            if (document.StoreDataToDatabase)
            {
                // A store-to-database document whose base connection is a multiple connection and
                // has no "__ConnectionId" mapping always runs on its own, never in parallel.
                if (!IsConnectionIdLinked(document) && GetMapping(document).GetBaseConnection() != null && GetMapping(document).GetBaseConnection().IsMultipleConnection)
                {
                    return false;
                }

                // Parallel only if every source is a plain table or is itself stored to the
                // database.
                return document.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources).All((b) => b.SourceDocument.Document is DataSourceTable || ((IDimensionItemsHolder)b.SourceDocument.Document).StoreDataToDatabase);
            }

            return false;
        }

        private static IDBMappingDocument GetDBMappingDocument(Task task)
        {
            // A MetricPool is sorted through its template, which first takes the pool's id and
            // name so that the id lookup in BuildTree finds the pool's task.
            MetricPool pool = task.Document as MetricPool;

            if (pool != null)
            {
                pool.Template.Id = pool.Id;
                pool.Template.Name = pool.Name;
                return pool.Template;
            }

            return task.Document as IDBMappingDocument;
        }

        protected static bool IsConnectionIdLinked(IIdentifiable document)
        {
            return GetMapping(document).HasFindFromSourceMapping("__ConnectionId");
        }

        public void FilterTasks(List<Task> tasks)
        {
            // Only when the current step matches the job's step name are documents that were
            // already executed and store data to the database left out. Tasks is changed in place.
            if (this._step != null && this._step.Name == this._job.StepName)
            {
                tasks.RemoveAll(task => this._job.ExecutedDocuments.Contains(task.EventName) && task.Record.StoreDataToDatabase);
            }
        }

        private static void PrintLog(List<SortedResultItem> sortedItems)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine();

            foreach (SortedResultItem item in sortedItems)
            {
                builder.AppendLine($"Level {item.Level} ");

                if (item.NotParallelTasks.Count > 0)
                {
                    builder.AppendLine($"    Not Parallel: {String.Join(", ", item.NotParallelTasks.Select(task => task.Document?.Name))} ");
                }

                if (item.ParallelTasks.Count > 0)
                {
                    builder.AppendLine($"    Parallel    : {String.Join(", ", item.ParallelTasks.Select(task => task.Document?.Name))} ");
                }
            }

            _logger.Debug(builder);
        }

        protected static DBMapping GetMapping(IIdentifiable document)
        {
            if (document is MetricPool)
            {
                return ((MetricPool)document).Template.DBMapping;
            }
            else
            {
                return ((IDBMappingDocument)document).DBMapping;
            }
        }

        protected void RunExtractors(List<SortedResultItem> list)
        {
            // Levels run in ascending order, the deepest source documents first, so a document is
            // loaded only after the documents it reads from. Within a level, the non-parallel
            // tasks finish before any parallel thread starts.
            foreach (SortedResultItem item in list)
            {
                foreach (Task task in item.NotParallelTasks)
                {
                    Execute(task);
                }

                // A thread limit of zero means no threads: parallel tasks run one after another,
                // like the rest of the level.
                if (_adapter.MaxAdapterThreadsCount == 0)
                {
                    foreach (Task task in item.ParallelTasks)
                    {
                        Execute(task);
                    }

                    continue;
                }

                if (item.ParallelTasks.Count > 0)
                {
                    //!!!When running parallel tasks we need to use different connections!
                    IDataLoad service = GlobalServiceProvider.GetService<IDataLoad>();

                    try
                    {
                        // Parallel tasks need separate connections, so the shared single
                        // connection is turned off for this level and turned back on in finally,
                        // even when a thread start or a join throws.
                        service.SetUseOneConnection(false);

                        List<Thread> threads = new List<Thread>();

                        int count = Math.Min(item.ParallelTasks.Count, _adapter.MaxAdapterThreadsCount);

                        for (int i = 0; i < count; i++)
                        {
                            // Always taking index 0 and then removing it keeps the list as the
                            // queue of tasks still waiting; after this loop, ParallelTasks holds
                            // only the tasks that have not started yet.
                            Task task = item.ParallelTasks[0];
                            StartThread(task, threads);
                            item.ParallelTasks.RemoveAt(0);
                        }

                        // Polls once a second and replaces each finished thread with the next
                        // waiting task, so at most MaxAdapterThreadsCount extraction threads run
                        // at once. The loop ends as soon as the queue is empty or a thread has
                        // failed, so the threads still running are joined below.
                        while (item.ParallelTasks.Count > 0 && _threadException == null)
                        {
                            Thread.Sleep(1000);
                            count = threads.Count;

                            // j trails i by one for each removed thread, so threads[j] is still
                            // the entry that had index i before this pass; the new thread goes to
                            // the end and is not checked until the next pass.
                            for (int i = 0, j = 0; i < count; i++, j++)
                            {
                                if (item.ParallelTasks.Count > 0 && !threads[j].IsAlive)
                                {
                                    threads.RemoveAt(j);
                                    j--;

                                    StartThread(item.ParallelTasks[0], threads);
                                    item.ParallelTasks.RemoveAt(0);
                                }
                            }
                        }

                        foreach (Thread thread in threads)
                        {
                            if (thread.IsAlive)
                            {
                                thread.Join();
                            }
                        }

                        // A failed thread's exception fails the job here, as it would on this thread.
                        if (_threadException != null)
                        {
                            ExceptionDispatchInfo.Capture(_threadException).Throw();
                        }
                    }
                    finally
                    {
                        service.SetUseOneConnection(true);
                    }
                }
            }
        }

        private void StartThread(Task processor, List<Thread> threads)
        {
            Thread thread = new Thread(this.Execute);
            thread.Name = $"Extracting {processor.Document.Name} ";
            thread.Start(processor);

            threads.Add(thread);
        }

        /// <summary>
        /// DataLoad Task
        /// </summary>
        /// <param name="task">Task to Load</param>
        public void Execute(Task task)
        {
            List<string> filenamesToRemove = new List<string>();
            try
            {
                if(task.ConnectionInfo != null)
                {
                    ProcessFileConnection(task.ConnectionInfo.Connection, filenamesToRemove);
                }

                // File connections of every source are fetched, except the one that is the same as
                // the task's own connection, which was already handled above. All fetched paths go
                // into one list, which is deleted in the outer finally.
                GetMapping(task.Document).RootSources.TreeAsEnumerable(@base => @base.JoinedSources)
                    .Where(source => task.ConnectionInfo == null || source.GetDataSource().Connection != task.ConnectionInfo.Connection)
                    .ForEach(cont =>
                    {
                        ProcessFileConnection(cont.GetDataSource().Connection, filenamesToRemove);
                    });

                Exec executor = GetExecutor(task.Document, task);
                
                executor.Init();

                try
                {
                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Begin process for document: " + task.Document.Name));

                    List<ParameterContainer> paramsContainers = executor.GetParameters(new IxbeDor.Insight.Common.TypeUtils.DateTimeInterval(task.TimeInterval.First, task.TimeInterval.Second));

                    _config.ReadersManager.ExecuteCaches(ECreateLifecycle.OnFirstUse, new List<Guid>() { task.Document.Id },
                        QueryUtils.ConvertParamFromContainer(paramsContainers));

                    Action<Exception> action = exception => executor.DeleteLoadedData();

                    if (!executor.Initialize())
                    {
                        // Returning here still runs the inner finally, which clears the step
                        // cache, and the outer finally, which removes the temporary files.
                        return;
                    }

                    List<ConnectionContainer> connections = executor.GetConnections();

                    // The outer retry covers the whole loop over connections. A deadlock inside
                    // one connection's load is turned into a ServerException, so that this outer
                    // retry can run the executor again. DeleteLoadedData is passed as the cleanup
                    // action for a retry.
                    SqlQueryExecutor.Retry(executor.Connection, transaction =>
                    {
                        foreach (var connection in connections)
                        {
                            try
                            {
                                executor.GetDataLoadParameters(connection);

                                try
                                {
                                    SqlQueryExecutor.Retry(connection.Connection, () => executor.LoadData(connection), action);
                                }
                                catch (Exception ex) when (ConnectionManager.IsDeadLockException(ex, connection.Connection))
                                {
                                    //Retry to run this executor
                                    throw new ServerException("Deadlock exception occurred", ex);
                                }

                                executor.AfterLoad(connection);

                                executor.WriteLog(connection);

                                executor.EndLoad(connection);
                            }
                            catch (Exception ex) when (!ConnectionManager.IsDeadLockException(ex, connection.Connection))
                            {
                                if (executor.OnError(connection, ex))
                                {
                                    throw;
                                }
                            }
                        }
                    }, (IDbConnection)null, onError: action);

                    executor.AfterLoadAll();

                    // The order matters: old data is deleted, new data is saved, and then history
                    // data is deleted, each with its own retry on the executor's connection.
                    SqlQueryExecutor.Retry(executor.Connection, executor.DeleteOldData, null);
                    SqlQueryExecutor.Retry(executor.Connection, executor.SaveNewData, null);
                    SqlQueryExecutor.Retry(executor.Connection, executor.DeleteHistoryData, null);

                    executor.StoryHistoryDate();
                    executor.End();
                }
                catch (ThreadAbortException)
                {
                    //Ignore exception becouse we are using abort while works
                    return;
                }
                catch (Exception ex)
                {
                    // When this is not set, a failed document is dropped without a log entry here,
                    // and the level goes on with the next task.
                    if (_container.CancelExecutionIfAnyStepFails)
                    {
                        DataLoad.WriteStatus(_container.Settings, EDataLoadStatus.Failed, executor.Watch.Elapsed, ex);

                        throw new ServerException("Cancel execution.", ex);
                    }
                }
                finally
                {
                    _config.ReadersManager.ClearCache(EExpireLifecycle.AfterUse, new List<Guid>() { task.Document.Id });
                    executor.OnFinally();
                }
            }
            finally
            {
                RemoveTemproraryFiles(filenamesToRemove);
            }
        }

        private Exec GetExecutor(IIdentifiable document, Task task)
        {
            if (document is RecordDocument)
            {
                return new RecordExec(_job, _config, _adapter, _step, _container, task);
            }
            else if (document is TranslationTable)
            {
                return new TranslationTableExec(_job, _config, _adapter, _step, _container, task);
            }
            else if (document is ProcessMetric)
            {
                return new ProcessMetricExec(_job, _config, _adapter, _step, _container, task);
            }
            else
            {
                return new MetricExec(_job, _config, _adapter, _step, _container, task);
            }
        }
       
        protected void ProcessFileConnection(ConnectionInformation information, List<string> filenames)
        {
            _fileManager.ProcessFileConnection(information, filenames, true, true, null);
        }

        protected void RemoveTemproraryFiles(List<string> filenames)
        {
            try
            {
                // A failed delete stops the loop, so the files after it stay in place; the error
                // is logged and not rethrown, so it does not hide the result of the load.
                filenames.ForEach(path =>
                {
                    if(File.Exists(path))
                    {
                        _logger.Info($"Remove temporary file: {path}");
                        File.Delete(path);
                    }
                });
            }
            catch(Exception ex)
            {
                _logger.Error("Couln't remove temporary files", ex);
            }
        }

        public void Execute(object task)
        {
            // This is the thread entry point. Something that is not a Task becomes null here. An
            // exception is kept for RunExtractors to rethrow, since one left unhandled on a worker
            // thread ends the process.
            try
            {
                this.Execute(task as Task);
            }
            catch (Exception ex)
            {
                Interlocked.CompareExchange(ref _threadException, ex, null);
            }
        }
    }
}
