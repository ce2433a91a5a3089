/*
 * Runs a cleanup step that deletes invalid rows from the database tables behind each task's
 * document and records the outcome in execution metadata. Execute filters Tasks and loads each
 * referenced document, skipping those without a database name and those that are on-demand. For
 * each remaining document it opens a metadata entry and calls the IDataLoad service for the
 * document's table and, for a metric pool, for each Mpat table. It then marks the entry
 * successful. A failure is logged against the entry, and the loop moves on to the next document
 * unless the container asks to cancel when any step fails.
 */
using System;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DashboardServer
{
    public class RemoveInvalidRowStepExecutor : MultyDocumentExecuter
    {
        private readonly RemoveInvalidRowStep _step;
        /// <summary>
        /// Set at the start of Execute and used for the metadata calls of every document in that
        /// run.
        /// </summary>
        private ExecutionContainer _container;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(RemoveInvalidRowStepExecutor));

        public RemoveInvalidRowStepExecutor(RemoveInvalidRowStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter)
            : base(job, config, adapter, step)
        {
            _step = step;
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            _container = executionContainer;
            var dateTimeNow = DateTime.Now;
            var index = Guid.Empty;
            var stopwatch = Stopwatch.StartNew();
            FilterTasks(Tasks);
            foreach (var task in Tasks)
            {
                var item = Config.Repository.LoadDocument(task.Reference);
                var dbDoc = item as IDBName;
                if (dbDoc == null) continue;
                // Record documents are logged as Record; any other document with a DB name is
                // logged as Metric.
                var inf = new InfoContainer(item is RecordDocument ? EExecuteObject.Record : EExecuteObject.Metric, item.Id);
                try
                {
                    if (IsOnDemandDocument(item))
                    {
                        ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, "Skip delete orphaned Rows for OnDemand document: " + item.Name));
                        continue; 
                    }
                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, "Begin delete orphaned Rows for document: " + item.Name));
                    var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
                    inf.From = DateTimeInterval.InfinityFrom;
                    inf.To = DateTimeInterval.InfinityTo;
                    inf.Name = item.Name;
                    // The returned index identifies this metadata entry for the later success or
                    // error update.
                    index = NewSQLAdapter.AddMetaDataInfo(_container, inf, Step);
                    int deletedRows = dataLoad.RemoveInvalidRows(dbDoc.DBName);
                    var metricPool = item as MetricPool;
                    if (metricPool != null)
                    {
                        // Counts from the Mpat tables are discarded; only the main table's count
                        // is reported below.
                        foreach (MpatItem mpatItem in metricPool.Template.Mpats)
                        {
                            dataLoad.RemoveInvalidRows(mpatItem.DBName);
                        }
                    }
                    inf.OverwriteCount = deletedRows;
                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, "Total amount " + deletedRows + " records. "));

                    _logger.Info($@"Execution summary {deletedRows}");
                    // Like the stopwatch, this measures from the start of Execute, not from the
                    // start of this document.
                    TimeSpan ts = DateTime.Now - dateTimeNow;
                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, $@"End delete orphaned Rows for document: ""{item.Name}"" time: {ts.ToString()} Processed {deletedRows} Records."));
                    // stopwatch is never restarted, so the elapsed time is cumulative over all documents
                    // handled so far.
                    NewSQLAdapter.UpdateMetadataInfSuccess(inf, stopwatch.Elapsed, index);
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    inf.Error = ex;
                    ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, ex.Message, ex));
                    NewSQLAdapter.UpdateMetadataInfError(ex, index, stopwatch.Elapsed, _container, inf, Step);
                    // Without this flag the error stays recorded and the next document is still
                    // processed.
                    if (_container.CancelExecutionIfAnyStepFails)
                    {
                        throw new ServerException("Cancel execution.", ex);
                    }
                }
            }
        }
    }
}
