/*
 * Reads and deletes log rows kept in Azure tables, with one table per logger name and UTC day,
 * each split into numbered partitions from AzurePartitionHelper. Reading queries every partition
 * of each day's table in parallel and merges the buffers at a Barrier, sorted by event time, role
 * instance and event id. The merged rows are then formatted as text and capped at a configured row
 * limit. Deletion drops a table whose whole day is covered, or deletes matching rows partition by
 * partition in batches when only part of a day is covered. The constructor must run first: it
 * tunes connection settings, reads the limit and picks the line format.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using log4net;
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Table.Queryable;

namespace Ixbedor.Insight.AzureCommon
{
	public class AzureLogReader
	{
		private readonly ILog _logger = LogManager.GetLogger(typeof(AzureLogReader));
		/// <summary>
		/// Used when the Insight.LogsDownloadLimit setting is missing or is not an integer.
		/// </summary>
		private const int DefaultLogRowsLimit = 1000000;
		/// <summary>
		/// Once a partition's running row count reaches this value, that partition waits at the
		/// barrier after every further non-empty segment, because the count is cumulative and never
		/// reset.
		/// </summary>
		private readonly int readBufferSize = 1000;
		private readonly CloudTableClient tableClient;
		private readonly string _logMessagePattern;

		/// <summary>
		/// Placeholders are 0 local event time, 1 thread, 2 level, 3 logger, 4 message and 6 role
		/// instance; MtPattern adds 5, the tenant id.
		/// </summary>
		private const string LogPattern = "{0:yyyy-MM-dd HH:mm:ss,fff zzz} [{6}] [{1}] {2} {3} - {4}";
		private const string MtPattern = "{0:yyyy-MM-dd HH:mm:ss,fff zzz} {5} [{6}] [{1}] {2} {3} - {4}";

		private int LogRowsLimit;
		public AzureLogReader(string connectionString)
		{
			// Raises the thread pool minimums, so that the many blocking partition queries start
			// without waiting for the pool to inject threads.
			ThreadPool.SetMinThreads(1024, 256);

			var storageAccount = CloudStorageAccount.Parse(CloudConfigurationManager.GetSetting(connectionString));

			if (!int.TryParse(CloudConfigurationManager.GetSetting("Insight.LogsDownloadLimit"), out LogRowsLimit))
			{
				LogRowsLimit = DefaultLogRowsLimit;
			}

			tableClient = storageAccount.CreateCloudTableClient();

			//Increase connections.
			var servicePoint = ServicePointManager.FindServicePoint(storageAccount.TableEndpoint);
			servicePoint.ConnectionLimit = 256;

			//Disable Nagle's Algorithm
			servicePoint.UseNagleAlgorithm = false;

			//Disable 100-Continue.
			servicePoint.Expect100Continue = false;

			// The MtPattern, which includes the tenant id, is chosen when the master database
			// setting is empty or missing.
			var isMt = string.IsNullOrEmpty(CloudConfigurationManager.GetSetting("Insight.Admin.MasterDBConnectionString"));
			_logMessagePattern = isMt ? MtPattern : LogPattern;
		}

		private string GetDatetTableName(string loggerName, DateTime date)
		{
			// The date is converted to UTC before formatting, so an Unspecified or Local value is
			// shifted and may name a different day's table.
			return $"{"insightLog" + loggerName}{date.ToUniversalTime():yyyyMMdd}";
		}

		private void RemoveLogsByPartition(string tableName, DateTime from, DateTime to)
		{
			var tasks = new List<Task>();
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			var refs = new ConcurrentDictionary<int, CloudTable>();
			for (var i = 0; i < AzurePartitionHelper.PartitionCount; i++)
			{
				var index = i;
				refs[index] = tableClient.GetTableReference(tableName);
				// The loop variable is copied into index so that each closure and its query
				// capture their own partition number.
				Expression<Func<LogEntry, bool>> filter = e => e.PartitionKey.Equals(index.ToString()) && e.EventTime >= @from && e.EventTime <= to;
				var query = refs[index].CreateQuery<LogEntry>().Where(filter).AsTableQuery();
				tasks.Add(Task.Run(() =>
				{
					GetAndRemove(query, entities =>
					{
						var results = entities.ToList();
						var offset = 0;
						while (offset < results.Count)
						{
							var batchOperation = new TableBatchOperation();
							// Deletes go in chunks of MaxBatch; each batch holds rows from a
							// single partition, which Azure table batches require.
							batchOperation.Add(results.Skip(offset).Take(AzurePartitionHelper.MaxBatch).Select(TableOperation.Delete));
							refs[index].ExecuteBatch(batchOperation);
							offset += AzurePartitionHelper.MaxBatch;
						}
					}, index);
				}));
			}
			Task.WaitAll(tasks.ToArray());
			stopwatch.Stop();
		}

		private void GetAndRemove<T>(TableQuery<T> query, Action<IEnumerable<T>> ProcessBuffer, int partition)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			TableQuerySegment<T> resultSegment = null;
			var resultCount = 0;
			// A null segment forces the first request; the loop then follows continuation tokens
			// until the service returns none.
			while (resultSegment == null || resultSegment.ContinuationToken != null)
			{
				resultSegment = query.ExecuteSegmented(resultSegment?.ContinuationToken, null, null);

				if (resultSegment.Results.Count > 0)
				{
					resultCount += resultSegment.Results.Count;
					ProcessBuffer(resultSegment.Results);
				}
			}
			stopwatch.Stop();
		}

		private Task RemoveBatchTask(string tableName, List<ITableEntity> list)
		{
			var batchOperation = new TableBatchOperation();
			var table = tableClient.GetTableReference(tableName);
			if (table.Exists())
			{
				batchOperation.AddRange(list.Select(TableOperation.Delete));
				return table.ExecuteBatchAsync(batchOperation);
			}
			// A missing table gives an already completed task, so callers can await it the same
			// way.
			return Task.FromResult(1);
		}

		private IEnumerable<LogEntry> GetSortedLogs(string loggerName, DateTime fromUTC, DateTime toUTC, string level, string tenantId)
		{
			var tenantIdLower = tenantId?.ToLowerInvariant();
			var lastBufferDate = DateTimeOffset.MinValue;
			var partitionedResult = new ConcurrentDictionary<int, List<LogEntry>>();
			var finalIndex = AzurePartitionHelper.PartitionCount;

			// Keys 0 to PartitionCount-1 hold per-partition buffers, and the key PartitionCount
			// holds the merged, sorted result.
			partitionedResult[finalIndex] = new List<LogEntry>();
			//When all participants reached barrier, this gets invoked
			var barrier = new Barrier(0, b =>
			{
				// This runs after every barrier phase and re-sorts every row buffered so far,
				// including rows from earlier days, since the buffers are never cleared.
				partitionedResult[finalIndex] = partitionedResult
					.Where(p => p.Key < AzurePartitionHelper.PartitionCount)
					.AsParallel()
					.SelectMany(l => l.Value)
					.OrderBy(l => l.EventTime)
					.ThenBy(l => l.RoleInstance)
					.ThenBy(l => l.EventId)
					.ToList();

				if (partitionedResult[finalIndex].Count > LogRowsLimit)
				{
					lastBufferDate = (DateTimeOffset)partitionedResult[finalIndex][LogRowsLimit].EventTime;
				}
			});

			// Walks the UTC days from fromUTC to toUTC and stops before the next day once the
			// merged list, as of the last phase, holds LogRowsLimit rows.
			for (var currentDate = fromUTC; currentDate.Date <= toUTC.Date && partitionedResult[finalIndex].Count < LogRowsLimit; currentDate = currentDate.AddDays(1))
			{
				var tableName = GetDatetTableName(loggerName, currentDate);
				var tableReference = tableClient.GetTableReference(tableName);
				if (!tableReference.Exists()) continue;
				// Adds one participant per partition for this day; each one removes itself after
				// its final signal.
				barrier.AddParticipants(AzurePartitionHelper.PartitionCount);
				Parallel.ForEach(Enumerable.Range(0, AzurePartitionHelper.PartitionCount), new ParallelOptions { MaxDegreeOfParallelism = AzurePartitionHelper.PartitionCount }, i =>
				{
					var table = tableClient.GetTableReference(tableName);
					// Both filters use the full from/to range rather than the day's bounds, and
					// the tenant filter matches the lowercased tenant id exactly.
					Expression<Func<LogEntry, bool>> filterTenaned = e => e.PartitionKey == i.ToString() && e.EventTime >= fromUTC && e.EventTime <= toUTC && tenantIdLower == e.TenantId;
					Expression<Func<LogEntry, bool>> filter = e => e.PartitionKey == i.ToString() && e.EventTime >= fromUTC && e.EventTime <= toUTC;
					var query = table.CreateQuery<LogEntry>().Where(string.IsNullOrEmpty(tenantId) ? filter : filterTenaned).AsTableQuery();
					TableQuerySegment<LogEntry> resultSegment = null;
					var resultCount = 0;
					var lastBuferDate = DateTimeOffset.MinValue;

					//dispatch results to concurrent dictionary
					var result = partitionedResult.GetOrAdd(i, key => new List<LogEntry>());

					// Reading continues while there is a continuation token; a partition with no
					// further rows stops even if the shared cutoff is later than its last buffered time.
					while (resultSegment == null || resultSegment.ContinuationToken != null)
					{
						resultSegment = query.ExecuteSegmented(resultSegment?.ContinuationToken, null, null);

						if (resultSegment.Results.Count > 0)
						{
							resultCount += resultSegment.Results.Count;

							result.AddRange(resultSegment.Results);

							//if count >= readBufferSize, await sync with other threads
							if (resultCount >= readBufferSize)
							{
								lastBuferDate = (DateTimeOffset)resultSegment.Results[resultSegment.Results.Count - 1].EventTime;
								barrier.SignalAndWait();
							}
						}
					}
					// This final signal lets the last phase merge every row this partition read;
					// leaving afterwards keeps the other partitions from waiting on it.
					barrier.SignalAndWait();
					barrier.RemoveParticipant();
				});
			}
			barrier.Dispose();

			// Returns the merge from the last phase, or an empty list if no day's table existed.
			return partitionedResult[finalIndex];
		}

		private DateTime GetNextDayStart(DateTime dt)
		{
			return dt.AddDays(1).Date;
		}

		public void RemoveLogs(string loggerName, DateTime from, DateTime to)
		{
			var fromR = from.ToUniversalTime();
			var toR = to.ToUniversalTime();

			// For example, a span from 10:00 on one day to 05:00 two days later gives a 14-hour
			// chunk (rows deleted), a full 24-hour day (table dropped) and a 5-hour chunk (rows
			// deleted).
			for (var i = fromR; i < toR; i = GetNextDayStart(i))
			{
				// Each chunk ends at the next midnight or at toR, whichever comes first.
				var nextDay = new DateTime(Math.Min(GetNextDayStart(i).Ticks, toR.Ticks));

				var tableName = GetDatetTableName(loggerName, i);
				var table = tableClient.GetTableReference(tableName);
				if (!table.Exists()) continue;

				if ((nextDay - i).TotalHours < 24)
				{
					RemoveLogsByPartition(tableName, i, nextDay);
				}
				else
				{
					table.DeleteIfExists();
				}
			}
		}

		public LogReaderResult GetLogs(string loggerName, DateTime from, DateTime to, string level, string tenantId)
		{
			var fromR = from.ToUniversalTime();
			var toR = to.ToUniversalTime();

			var sb = new StringBuilder();
			// The level filter is passed as null, so only the time range and tenant id narrow the
			// rows.
			var allLogs = GetSortedLogs(loggerName, fromR, toR, null, tenantId).ToList();
			allLogs.Take(LogRowsLimit).ForEach(e =>
			{
				sb.AppendFormat(_logMessagePattern, e.EventTime.ToLocalTime(), e.ThreadName, e.Level, e.LoggerName, e.Message, e.TenantId, e.RoleInstance);
				sb.AppendLine();
			});
			var messages = new List<string>();
			// The logger name is added when the rows read reached the limit, flagging that the
			// text may be cut off.
			if (allLogs.Count >= LogRowsLimit)
			{
				messages.Add(loggerName);
			}
			return new LogReaderResult { Name = loggerName, Logs = sb, Messages = messages };
		}

		public void RemoveOldLogTables(int interval)
		{
			var borderDate = DateTime.UtcNow.AddDays(-interval);
			((ELogFilesType[])Enum.GetValues(typeof(ELogFilesType))).ForEach(logTable =>
			{
				tableClient.ListTables("insightLog" + logTable).ForEach(table =>
				{
					// Names share the prefix and end in yyyyMMdd, so an ordinal comparison orders
					// them by day; tables before the border day are deleted and the border day
					// itself is kept.
					if (string.Compare(table.Name, GetDatetTableName(logTable.ToString(), borderDate), StringComparison.Ordinal) < 0)
					{
						table.Delete();
					}
				});
			});
		}
	}

	public class LogEntryBase : TableEntity
	{
		public DateTime EventTime { get; set; }
	}

	/// <summary>
	/// The PartitionKey holds the partition index as a string, which the range filters match
	/// against.
	/// </summary>
	public class LogEntry : LogEntryBase
	{
		public string LoggerName { get; set; }
		public string ThreadName { get; set; }
		public string Level { get; set; }
		public string Message { get; set; }
		public string Domain { get; set; }
		public string Identity { get; set; }
		public string RoleInstance { get; set; }
		public string DeploymentId { get; set; }
		public string TenantId { get; set; }
		/// <summary>
		/// EventId is the last tie-break in the merged sort order, after EventTime and
		/// RoleInstance.
		/// </summary>
		public int EventId { get; set; }
	}
}
