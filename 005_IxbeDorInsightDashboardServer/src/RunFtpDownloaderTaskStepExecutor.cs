/*
 * Runs the FTP downloader tasks referenced by a step in parallel on the default task factory,
 * capped by a limit from the solution configuration. The whole step gets one metadata record,
 * which is marked successful after every started task finishes. On failure the record is marked as
 * an error and the exception is rethrown. GetDocumentId resolves each reference to a document id,
 * and references it cannot resolve are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.Storage;
using Task = System.Threading.Tasks.Task;

namespace IxbeDor.Insight.DashboardServer
{
    public class RunFtpDownloaderTaskStepExecutor : MultyDocumentExecuter
    {
        private readonly RunFtpDownloaderTaskStep _step;

        public RunFtpDownloaderTaskStepExecutor(RunFtpDownloaderTaskStep step,
            ExecutionPlan plan, JobSettings job,
            SQLConfig config, NewSQLAdapter adapter)
            : base(job, config, adapter, step)
        {
            if (step == null) throw new ArgumentNullException(nameof(step));
            if (plan == null) throw new ArgumentNullException(nameof(plan));

            _step = step;
        }

        /// <summary>
        /// Run tasks without sorting.
        /// </summary>
        /// <param name="executionContainer"></param>
        public override void Execute(ExecutionContainer executionContainer)
        {
            var dataLoadService = GlobalServiceProvider.GetService<IDataLoad>();
            // The limit is read again on each Execute; a value of zero or less turns off
            // throttling.
            var maximumParallelConnectionsLimit = Config.Repository.LoadOrCreateDocument<SolutionConfiguration>()
                .Configuration.FtpDownloaderService.MaximumParallelConnectionsLimit;

            var infoCont = new InfoContainer(EExecuteObject.Step)
            {
                Name = _step.Name
            };

            var recordId = NewSQLAdapter.AddMetaDataInfo(executionContainer, infoCont, Step, null);
            var timer = Stopwatch.StartNew();
            try
            {
                var taskList = new List<Task>(_step.Tasks.Count);
                var taskFactory = Task.Factory;

                FilterTasks(Tasks);

                foreach (var task in Tasks)
                {
                    var ftpTaskId = GetDocumentId(task.Reference);
                    // An unresolved reference is skipped without any log entry.
                    if (ftpTaskId == Guid.Empty)
                        continue;

                    if (maximumParallelConnectionsLimit > 0)
                    {
                        // When the number of unfinished tasks reaches the limit, the loop waits
                        // for any one to finish and drops the completed ones. For example, with a
                        // limit of 2 and two tasks running, a third task starts only after one of
                        // them completes.
                        var runingTasksCount = taskList.Count(t => !t.IsCompleted);
                        if (runingTasksCount >= maximumParallelConnectionsLimit)
                        {
                            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message,
                                "Maximum parallel connections limit, waiting for the previous tasks to complete."));
                            Task.WaitAny(taskList.ToArray());
                            taskList.RemoveAll(t => t.IsCompleted);
                        }
                    }

                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message,
                        "Run ftp downloader task " + ftpTaskId + " " + task.Reference.Name));
                    // ftpTaskId is declared inside the loop, so each lambda captures its own id.
                    var taskAction = taskFactory.StartNew(() =>
                    {
                        dataLoadService.RunTask(ftpTaskId);
                    });
                    taskList.Add(taskAction);
                }

                // If any task still in the list has faulted, WaitAll throws an AggregateException,
                // which the catch below logs, records and rethrows.
                Task.WaitAll(taskList.ToArray());
                ServerLoggerWrap.AddToLog(
                    new LogItem(EMessageLevel.Message, "All ftp downloader task finished."));

                timer.Stop();
                NewSQLAdapter.UpdateMetadataInfSuccess(infoCont, timer.Elapsed, recordId);
            }
            catch (Exception ex)
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error,
                                                       "Run ftp downloader task failed",
                                                       ex));
                NewSQLAdapter.UpdateMetadataInfError(ex, recordId, timer.Elapsed, executionContainer, infoCont, Step);
                throw;
            }
        }

        private Guid GetDocumentId(IDocumentReference docRef)
        {
            // When the referenced id is not an existing document, a descriptor is looked up by id
            // and name instead.
            if (!Config.Repository.IsDocumentExists(docRef.Id))
            {
                // Document with history id not exist.
                DocumentDescriptor fileProviderDownloaderTask;
                // The fallback is accepted only if the descriptor's category is
                // "FileProviderDownloaderTask"; its own id then replaces the reference id.
                if (Config.Repository.TryGetDescriptor(docRef.Id, out fileProviderDownloaderTask, docRef.Name)
                    && fileProviderDownloaderTask.Category == "FileProviderDownloaderTask")
                    return fileProviderDownloaderTask.Id;
                return Guid.Empty;
            }
            return docRef.Id;
        }
    }
}
