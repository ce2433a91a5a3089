using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.ExceptionServices;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Storage;
using log4net;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// Base class for job executors
    /// </summary>
    public abstract class Executor: IExecutor
    {
        private List<Task> _tasks = new List<Task>();
        private Exception _threadException;
        private readonly ILog _logger = LogManager.GetLogger(typeof(Executor));
        protected JobSettings _job;
        protected readonly SQLConfig Config;
        protected readonly NewSQLAdapter Adapter;
        protected string _executionPlanName;

        /// <summary>
        /// Current job settings
        /// </summary>
        public JobSettings Job
        {
            get { return _job; }
            set { _job = value; }
        }

        /// <summary>
        /// Current execution step
        /// </summary>
        public ExecutionStep Step
        {
            get { return _step; }
            set { _step = value; }
        }

        /// <summary>
        /// Execution plan name
        /// </summary>
        public string ExecutionPlanName
        {
            set { _executionPlanName = value; }
        }

        /// <summary>
        /// Tasks that should be executed
        /// </summary>
        public List<Task> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        
        private ExecutionStep _step;
        private FileStorageManager _fileManager;

        /// <summary>
        /// Creates executor object
        /// </summary>
        /// <param name="job"></param>
        /// <param name="config"></param>
        /// <param name="adapter"></param>
        /// <param name="step"></param>
        public Executor(JobSettings job, SQLConfig config, NewSQLAdapter adapter,ExecutionStep step)
        {
            _job = job;
            Config = config;
            Adapter = adapter;
            _step = step;
            // File paths are resolved against the current project and tenant folder; the manager
            // is built once per executor and shared by all tasks it runs, including those on
            // worker threads.
            FilePathSettings filePathSettings = FilePathSettings.Create( config.GetCurrentProject, config.TenantFolder, true, config.AloowFullPath );
            _fileManager = new FileStorageManager( filePathSettings, EStorageContainerType.DataSourceFile );
        }

        public abstract void Execute(ExecutionContainer executionContainer);

        /// <summary>
        /// Check that document defines data is on demand
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        protected bool IsOnDemandDocument(IIdentifiable document)
        {
            var metric = document as IStorableDocument;
            // A document with no storage settings counts as on demand; non-storable documents
            // never do.
            return metric != null && (metric.StorageSettings == null || metric.StorageSettings.SaveToMetricsMart == EEventSavingMode.OnDemand);
        }  

        /// <summary>
        /// Runs list of extractors
        /// </summary>
        /// <param name="list"></param>
        protected void RunExtractors(List<SortedResultItem> list)
        {
            // Groups run strictly in list order; within a group, non-parallel tasks all finish on
            // the calling thread before any parallel task starts.
            foreach (SortedResultItem item in list)
            {
                foreach (Task velocityTask in item.NotParallelTasks)
                {
                    Execute(velocityTask);
                }
                // A thread limit of zero means no threading at all, so parallel tasks also run one
                // by one on this thread.
                if (Adapter.MaxAdapterThreadsCount == 0)
                {
                    foreach (Task task in item.ParallelTasks)
                        Execute(task);
                }
                else
                {
                    //Tasks executing
                    if (item.ParallelTasks.Count > 0)
                    {
                        var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
                        try
                        {
                            // Each worker thread needs its own connection, so shared-connection
                            // mode is switched off for the parallel phase and restored in the
                            // finally block even if a task throws.
                            dataLoad.SetUseOneConnection( false );

                            List<Thread> threads = new List<Thread>();
                            // Starts at most the thread limit; with 5 tasks and a limit of 3,
                            // three start now and the other two wait for a free slot.
                            int thredsCount = Math.Min(item.ParallelTasks.Count, Adapter.MaxAdapterThreadsCount);
                            for (int i = 0; i < thredsCount; i++)
                            {
                                Task velocityTask = item.ParallelTasks[0];
                                StartThread(velocityTask, threads);
                                // ParallelTasks is consumed as a queue, so the group's list is
                                // empty after this method.
                                item.ParallelTasks.RemoveAt(0);
                            }

                            while (item.ParallelTasks.Count > 0 && _threadException == null)
                            {
                                // Polls once a second for finished threads instead of waiting on a
                                // specific one; a failed thread stops the queue.
                                Thread.Sleep(1000);

                                int threadsCount = threads.Count;
                                int threadsIterations = 0;
                                int j = 0;
                                while (threadsIterations < threadsCount)
                                {
                                    if (item.ParallelTasks.Count > 0 && !threads[j].IsAlive)
                                    {
                                        threads.RemoveAt(j);
                                        // Steps back so the next increment lands on the element
                                        // shifted into the removed slot; the new thread is
                                        // appended at the end, and threadsIterations still bounds
                                        // the pass to the original thread count.
                                        j--;
                                        Task velocityTask = item.ParallelTasks[0];
                                        StartThread(velocityTask, threads);
                                        item.ParallelTasks.RemoveAt(0);
                                    }

                                    threadsIterations++;
                                    j++;
                                }
                            }

                            // Waits for the remaining workers, so the method returns only after
                            // every task in the group has ended.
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
                        finally {
                            dataLoad.SetUseOneConnection( true );
                        }
                    }
                }
            }
        }

        private void StartThread(Task processor, List<Thread> threads)
        {
            // Uses the object overload of Execute, which casts the argument back to Task.
            Thread thread = new Thread(Execute);
            thread.Name = String.Format("Extracting {0} ", processor.Document.Name);
            thread.Start(processor);
            threads.Add(thread);
        }

        public virtual void Execute(Task task)
        { 
        }

        /// <summary>
        /// Executes task
        /// </summary>
        /// <param name="task"></param>
        public void Execute(object task)
        {
            // A non-Task argument reaches Execute(Task) as null. An exception is kept for
            // RunExtractors to rethrow, since one left unhandled on a worker thread ends the process.
            try
            {
                Execute(task as Task);
            }
            catch (Exception ex)
            {
                Interlocked.CompareExchange(ref _threadException, ex, null);
            }
        }

        protected void ProcessFileConnection(ConnectionInformation information, List<string> filenames)
        {
            // Collected temporary file paths are appended to filenames so the caller can delete
            // them afterwards.
            _fileManager.ProcessFileConnection( information, filenames, true, true, null );
        }

        protected void RemoveTemproraryFiles(List<string> filenames)
        {
            try
            {
                filenames.ForEach( (path) => {
                    // Missing files are skipped; the first failed delete stops the loop and is
                    // only logged, so later files in the list stay on disk.
                    if (System.IO.File.Exists( path ))
                    {
                        _logger.Info( String.Format( "Remove temporary file: {0}", path ) );
                        System.IO.File.Delete( path );
                    }
                } );
            }
            catch (Exception ex)
            {
                _logger.Error("Couln't remove temporary files", ex);
            }
        }

    }

    /// <summary>
    /// Base class for jobs that could be execute more than one document
    /// </summary>
    public abstract class MultyDocumentExecuter : Executor
    {
        /// <summary>
        /// Creates multi document executor
        /// </summary>
        /// <param name="job"></param>
        /// <param name="config"></param>
        /// <param name="adapter"></param>
        /// <param name="step"></param>
        protected MultyDocumentExecuter(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step) 
            : base(job, config, adapter, step)
        { }

        /// <summary>
        /// A MetricPool has no mapping of its own and uses its template's; any other document must
        /// implement IDBMappingDocument or the cast throws.
        /// </summary>
        protected static DBMapping GetMapping(IIdentifiable document)
        {
            if (document is MetricPool)
            {
                return ((MetricPool)document).Template.DBMapping;
            }
            
            return ((IDBMappingDocument)document).DBMapping;
        }

        /// <summary>
        /// Filters tasks
        /// </summary>
        /// <param name="tasks"></param>
        public virtual void FilterTasks(List<Task> tasks)
        {
            //if step is first then all previous tasks have already been executed, document will not be executed in current job
            if (Step != null && Step.Name == Job.StepName)
                tasks.RemoveAll(task => Job.ExecutedDocuments.Contains(task.EventName));
        }

        /// <summary>
        /// Executes job on task
        /// </summary>
        /// <param name="task"></param>
        public virtual void ExecuteInner(Task task)
        { }

        /// <summary>
        /// Executes job on task
        /// </summary>
        /// <param name="task"></param>
        public override void Execute(Task task)
        {
            // Filled by both copy steps below so the finally block can remove whatever was
            // created, even if an earlier copy or the job itself fails.
            List<string> filenamesToRemove = new List<string>();
            try
            {
                //save files from start connection folder ( for mapping result connection folder is selected )
                if ( task.ConnectionInfo != null )
                {
                    ProcessFileConnection( task.ConnectionInfo.Connection, filenamesToRemove );
                }

                //save all files from mapping sources that doesn't use start connection 
                GetMapping( task.Document ).RootSources.TreeAsEnumerable( @base => @base.JoinedSources ).Where( source => task.ConnectionInfo == null || source.GetDataSource().Connection != task.ConnectionInfo.Connection ).ForEach(
                    ( cont ) => { ProcessFileConnection( cont.GetDataSource().Connection, filenamesToRemove); } );

                // Runs after every file-based source in the mapping tree has been copied, so the
                // inner job reads the temporary copies.
                ExecuteInner( task );
            }
            finally
            {
                //delete temporary files
                RemoveTemproraryFiles( filenamesToRemove );
            }
        }
    }
}
