/*
 * Runs the file-parser batches referenced by a plan step through the data-load service, then
 * stores a filter on the execution container that limits rows to the parse jobs it produced.
 * Execute registers a FileParser metadata entry and resolves each task's reference to a batch id
 * with GetDocumentId. It collects the job ids each batch returns and checks every job for errors.
 * When no job reports errors, it writes an SQL IN condition on the staging job-id column into the
 * container's "filterJobId" filter. Otherwise the error text is recorded, and the whole execution
 * is cancelled if the container asks for that.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DashboardServer
{
    public class RunFileParserJobStepExecutor : MultyDocumentExecuter
    {
        private readonly RunFileParserJobStep _step;

        public RunFileParserJobStepExecutor(RunFileParserJobStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter)
            : base(job, config, adapter, step)
        {
            if (step == null)
                throw new ArgumentNullException("step");
            _step = step;
        }

        /// <summary>
        /// Job ids from the latest Execute run, captured before the zero placeholder is added. It
        /// is empty when no batch ran and null until Execute reaches that point.
        /// </summary>
        public long[] JobIds { get; private set; }

        public override void Execute(ExecutionContainer executionContainer)
        {
            var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            // A fresh Guid gives this step its own FileParser record in the container; the catch
            // block also stores the Error on that record.
            var entryInfoContainer = executionContainer.GetRecordContainer(Guid.NewGuid(), EExecuteObject.FileParser, true);
            entryInfoContainer.Name = _step.Name;
            var id = NewSQLAdapter.AddMetaDataInfo(executionContainer, entryInfoContainer, Step);

            var stopwatch = Stopwatch.StartNew();
            try
            {
                var jobIds = new List<long>();
                FilterTasks(Tasks);

                foreach (var task in Tasks)
                {
                    var batchId = GetDocumentId(task.Reference);
                    // References that resolve to no batch are skipped without a log entry.
                    if (batchId != Guid.Empty)
                    {
                        ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Run batch " + batchId + " " + task.Reference.Name));
                        jobIds.AddRange(dataLoad.RunBatch(batchId, Config.GetCurrentProject));
                    }
                }

                JobIds = jobIds.ToArray();

                // With no jobs, a 0 is added here. The later FindAll(i > 0) drops it again, so the
                // IN condition is built from an empty list.
                if (jobIds.Count == 0)
                {
                    jobIds.Add(0);
                }
                else
                {
                    var sb = new StringBuilder();
                    // The data service's client is there only when the data service runs the engine;
                    // the parse has marked the job already.
                    GlobalServiceProvider.TryGetService(out DataServiceClient dataServiceClient);
                    foreach (var jobId in jobIds)
                    {
                        // Each job is checked separately. The texts of all failing jobs are joined
                        // one per line and thrown as a single exception, so the filter below is
                        // not written when any job failed.
                        var error = dataLoad.GetJobErrors(jobId, 10);
                        if (!string.IsNullOrEmpty(error))
                        {
                            sb.AppendLine(error);
                            dataServiceClient?.SetJobStatus(jobId, ExecutionStatus.ParsedWithErrors);
                        }
                    }

                    var errors = sb.ToString();
                    if (!string.IsNullOrEmpty(errors))
                    {
                        throw new Exception(errors);
                    }
                }

                // The staging connection and the job-id column both come from the solution
                // configuration, and the IN condition is rendered for that connection. For
                // example, jobs 5 and 7 give "AND " followed by an IN condition on that column
                // over 5 and 7.
                var configurationSettings = Config.Repository.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
                var stagingConnection = Config.Connections[configurationSettings.ParsingManager.StagingConnectionGuid];
                var jobIdColumn = configurationSettings.ParsingEngine.ExportJobIdColumnName;
                var jobIdsCollection = jobIds.FindAll(i => i > 0);
                var sqlMath = SqlOperator.GetIn(new SqlColumn(new SqlTable(""), jobIdColumn, DbType.Object, true), jobIdsCollection, EDatabaseType.MS_SQL_Server, false).ToSqlMath();
                var jobFilterSql = "AND " + sqlMath.GetSql(new SqlQueryEnvironment(stagingConnection.Connection));
                // An existing filterJobId filter has its first value set or replaced, so repeated
                // runs do not pile up conditions; without such a filter, a new one is added.
                var jobIdFilter = executionContainer.Settings.Filters.Find(pair => pair.FilterName.Equals("filterJobId"));
                if (jobIdFilter != null)
                {
                    if (jobIdFilter.FilterValues.Count == 0)
                        jobIdFilter.FilterValues.Add(jobFilterSql);
                    else
                        jobIdFilter.FilterValues[0] = jobFilterSql;
                }
                else
                {
                    executionContainer.Settings.Filters.Add(new DataLoadFilter("filterJobId", jobFilterSql));
                }

                stopwatch.Stop();
                NewSQLAdapter.UpdateMetadataInfSuccess(entryInfoContainer, stopwatch.Elapsed, id);

                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "All batches finished."));
            }
            catch (Exception ex)
            {
                // The error is stored on the record container as well as in the metadata. The
                // exception is swallowed unless CancelExecutionIfAnyStepFails is set, in which
                // case it is wrapped in a ServerException that stops the execution.
                entryInfoContainer.Error = ex;
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, "Run file parser failed", ex));
                NewSQLAdapter.UpdateMetadataInfError(ex, id, stopwatch.Elapsed, executionContainer, entryInfoContainer, Step);
                if (executionContainer.CancelExecutionIfAnyStepFails)
                {
                    throw new ServerException("Cancel execution.", ex);
                }
            }
        }

        /// <summary>
        /// An id that exists in the repository is returned as is, with no category check. Otherwise
        /// the descriptor is looked up by id, with the reference name also passed, and its id is
        /// returned only for the FileProviderBatch category. Every other outcome gives Guid.Empty.
        /// </summary>
        private Guid GetDocumentId(IDocumentReference docRef)
        {
            if (!Config.Repository.IsDocumentExists(docRef.Id))
            {
                DocumentDescriptor descr;
                if (Config.Repository.TryGetDescriptor(docRef.Id, out descr, docRef.Name))
                {
                    if (descr.Category == "FileProviderBatch")
                    {
                        return descr.Id;
                    }
                }
            }
            else
            {
                return docRef.Id;
            }
            return Guid.Empty;
        }
    }
}
