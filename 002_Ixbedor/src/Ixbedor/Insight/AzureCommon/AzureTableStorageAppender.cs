/*
 * Buffers log4net events and writes each flush to Azure table storage as batched inserts into one
 * table per UTC day. Append stamps each event with a process-wide sequence number and the caller's
 * tenant; SendBuffer turns a flush into LogEntry rows sharing one rotating partition key, groups
 * them by daily table and starts one batch per table. A faulted batch triggers table creation and
 * a second attempt, and remaining faults go to HandleException. ActivateOptions must run first,
 * since it builds the table client and sets the threshold, layout and buffer size.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Util;
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Table.Protocol;

namespace Ixbedor.Insight.AzureCommon
{
    public class AzureTableStorageAppender : BufferingAppenderSkeleton
    {
        public string TableStorageConnectionStringName { get; set; }
        public string TableName { get; set; }

        private CloudTable _logTable;
        private string _tableEndpoint;
        private CloudTableClient tableClient;

        /// <summary>
        /// Builds the day's table name from the "insightLog" prefix, TableName and the event's UTC
        /// date as eight digits (year, month, day), so events either side of UTC midnight land in
        /// different tables.
        /// </summary>
        private string GetTableToDate(DateTime eventTime)
        {
            return string.Format("{0}{1:yyyyMMdd}", FullTableName, eventTime.ToUniversalTime());
        }

        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            loggingEvent.Properties["EventId"] = Interlocked.Increment(ref _eventCounter);
            // Tenant is read here, on the logging thread, because ThreadContext is per thread and
            // the buffer is sent later, possibly from another thread.
            loggingEvent.Properties["TenantId"] = ThreadContext.Properties["TenantId"];
            base.Append(loggingEvent);
        }

        protected override void SendBuffer(log4net.Core.LoggingEvent[] events)
        {
            // One partition key per flush: every row of this flush shares partId, which lets them
            // go into a single batch, since a table batch must stay within one partition and at
            // most 100 operations.
            string partId = AzurePartitionHelper.GetPartition();

            var pack =
                events
                    .Select(loggingEvent =>
                    {
                        // The row key is the UTC timestamp to the millisecond plus a new GUID, so
                        // events in the same millisecond still get distinct keys while rows sort
                        // by time within the partition.
                        return new LogEntry()
                        {
                            RowKey = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}-{1}", loggingEvent.TimeStamp.ToUniversalTime(), Guid.NewGuid()),
                            PartitionKey = partId,
                            RoleInstance = Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.IsAvailable ? Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.CurrentRoleInstance.Id : "Local",
                            DeploymentId = Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.IsAvailable ? Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.DeploymentId : "0",
                            Message = RenderLoggingEvent(loggingEvent),
                            Level = loggingEvent.Level.Name,
                            LoggerName = loggingEvent.LoggerName,
                            Domain = loggingEvent.Domain,
                            ThreadName = loggingEvent.ThreadName,
                            Identity = loggingEvent.Identity,
                            EventTime = loggingEvent.TimeStamp,
                            TenantId = (loggingEvent.Properties["TenantId"] as string)?.ToLowerInvariant(),
                            EventId = (int)loggingEvent.Properties["EventId"],
                        };
                    })
                    .Select(item => new
                    {
                        item,
                        tableFullName = GetTableToDate(item.EventTime)
                    }
                    )
                    .Select(a => new { insert = TableOperation.Insert(a.item), a.tableFullName })
                    .GroupBy(b => b.tableFullName, b => b.insert)
                    .OrderBy(inserts => inserts.Key)
                    .Select(inserts =>
                    {
                        // Reuses the table object kept from the previous flush when the name
                        // matches; otherwise a fresh reference comes from the client built in
                        // ActivateOptions.
                        return new
                        {
                            inserts,
                            table = _logTable?.Name == inserts.Key ? _logTable : tableClient.GetTableReference(inserts.Key)
                        };
                    })
                    .Select(b =>
                    {
                        var inserts = b;

                        var batch = new TableBatchOperation();
                        foreach (var insert in b.inserts) batch.Add(insert);

                        return new { inserts, batch };
                    })
                    .Select(b => new { b.inserts.table, b.batch })
                    .ToList();

            try
            {
                // Per table: run the batch; only if it faults, ensure the table exists with the
                // conflict-retrying policy and run the batch again; a fault left in the chain goes
                // to HandleException.
                var tasks =
                    pack
                        .Select(
                            part => part.table.ExecuteBatchAsync(part.batch)
                                .ContinueWith(x => EnsureTableExistsAsync(part.table)
                                        .ContinueWith(y => part.table.ExecuteBatchAsync(part.batch)),
                                    TaskContinuationOptions.OnlyOnFaulted)
                                .Unwrap()
                                .ContinueWith(
                                    x => HandleException(x.Exception),
                                    TaskContinuationOptions.OnlyOnFaulted));
                // ToList forces the lazy Select so every batch is started; it does not wait for
                // them, so SendBuffer returns while writes may still be running.
                tasks.ToList();
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }

            // Keeps the table of the last group, which after ordering by name is the latest day,
            // for reuse by the next flush.
            _logTable = pack.LastOrDefault()?.table;
        }

        private bool HandleException(Exception exception)
        {
            // Storage errors get the HTTP status and the service's error code and message added;
            // any other exception logs only its message, both go through the appender's
            // ErrorHandler, and both branches return true.
            var storageException = exception as StorageException;
            if (storageException != null)
            {
                var httpStatusCode = storageException.RequestInformation.HttpStatusCode;
                var errorCode = storageException.RequestInformation.ExtendedErrorInformation.ErrorCode;
                var errorMessage = storageException.RequestInformation.ExtendedErrorInformation.ErrorMessage;

                ErrorHandler.Error(string.Format("{0}: Could not write log entry to {1}: {2}. HTTP Status Code: {3}; Error Code: {4}; Message: {5}", this.GetType().AssemblyQualifiedName, this._tableEndpoint, storageException.Message, httpStatusCode, errorCode, errorMessage));
            }
            else
            {
                ErrorHandler.Error(string.Format("{0}: Could not write log entry to {1}: {2}", this.GetType().AssemblyQualifiedName, this._tableEndpoint, exception.Message));
            }

            return true;
        }

        private string FullTableName
        {
            get { return "insightLog" + TableName; }
        }

        public override void ActivateOptions()
        {
            Threshold = ParseLevel(CloudConfigurationManager.GetSetting(Constants.LogLevelSettingName, true));

            // A value such as "30" lets TimeEvaluator trigger a flush once 30 seconds have passed
            // since the last one, checked as events arrive; a missing, non-numeric or non-positive
            // value leaves the evaluator unset.
            var logTimeThreshold = int.TryParse(CloudConfigurationManager.GetSetting(Constants.LogTimeThresholdSettingName, true), out int t) ? t :0;
            if (logTimeThreshold > 0)
            {
                Evaluator = new TimeEvaluator(logTimeThreshold);
            }

            this.Layout = new PatternLayout("%message");
            this.BufferSize = 99;
            // Fix captures the named fields on the logging thread before buffering, because the
            // events are rendered only when the buffer is sent.
            this.Fix = FixFlags.Message | FixFlags.ThreadName | FixFlags.Domain | FixFlags.Exception;

            // The base call comes after BufferSize and Fix are set, because it creates the buffer
            // from them.
            base.ActivateOptions();

            var account = CloudStorageAccount.Parse(CloudConfigurationManager.GetSetting(Constants.StorageSettingName, true));
            _tableEndpoint = account.TableEndpoint.AbsoluteUri;
            tableClient = account.CreateCloudTableClient();
        }

        /// <summary>
        /// Retries only on HTTP 409 Conflict, at a fixed Interval, until RetryCount retries have
        /// been made; any other status stops at once.
        /// </summary>
        private class ConflictRetryPolicy : IRetryPolicy
        {
            public ConflictRetryPolicy(TimeSpan interval, int retryCount)
            {
                Interval = interval;
                RetryCount = retryCount;
            }

            public int RetryCount { get; }
            public TimeSpan Interval { get; }

            public IRetryPolicy CreateInstance()
            {
                return new ConflictRetryPolicy(Interval, RetryCount);
            }

            public bool ShouldRetry(int currentRetryCount, int statusCode, Exception lastException, out TimeSpan retryInterval, OperationContext operationContext)
            {
                if (statusCode == (int)HttpStatusCode.Conflict && currentRetryCount < RetryCount)
                {
                    retryInterval = Interval;
                    return true;
                }

                retryInterval = TimeSpan.Zero;
                return false;
            }
        }

        internal static async Task<bool> EnsureTableExistsAsync(CloudTable table)
        {
            // Up to 5 retries 15 seconds apart, so a conflicting create can wait about 75 seconds
            // before giving up.
            var policy = new ConflictRetryPolicy(TimeSpan.FromSeconds(15), 5);
            var requestOptions = new TableRequestOptions
            {
                RetryPolicy = policy
            };

            return await table.CreateIfNotExistsAsync(requestOptions, operationContext: new OperationContext());
        }
        /// <summary>
        /// Looks the name up, for example "DEBUG", in the level map of the first repository
        /// LogManager returns; a name not in the map throws.
        /// </summary>
        public Level ParseLevel(string level)
        {
            ILoggerRepository iLoggerRepository = log4net.LogManager.GetAllRepositories().First();
            if (iLoggerRepository == null)
                throw new Exception("No logging repositories defined");

            var repositoriesLogLevel = iLoggerRepository.LevelMap[level];
            if (repositoriesLogLevel == null)
                throw new Exception("Invalid logging level specified");

            return repositoriesLogLevel;
        }

        /// <summary>
        /// Static, so shared by every appender instance in the process; past int.MaxValue,
        /// Interlocked.Increment wraps to int.MinValue.
        /// </summary>
        private static int _eventCounter = 0;

        private readonly Random rng = new Random();
    }
}
