/*
 * Recalculates one process's instances for a time interval. It deletes the step and instance rows
 * the interval produced, reloads instances that are still open, replays source records in time and
 * step order against the process graph, writes every touched instance back, and finally marks
 * timed-out instances. CalculateProcess drives this sequence. Records are matched to in-memory
 * instances through the key indexes built in the constructor, and a database lookup of finished
 * instances is the fallback when no in-memory instance matches. Only start steps that carry
 * variables may open new instances. ProcessedInstances and Instances hold the state of one run,
 * and both are cleared at the start of every CalculateProcess call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    using static Extensions;
    using Process = IxbeDor.Insight.DataDefs.Process.Process;
    using NameGenerator = IxbeDor.Insight.DataProcessing.NameGenerator;
    using static ProcessGraphExtensions;

    /// <summary>
    ///     Provides methods for creating new process, processing record and saving result process data.
    /// </summary>
    public sealed class ProcessManager
    {
        #region Constructors

        /// <summary>
        ///     Creates new instance of <see cref="ProcessManager" />.
        /// </summary>
        /// <param name="connection"> Database connection. </param>
        /// <param name="process"> Process. </param>
        /// <param name="information">Data connection information</param>
        /// <param name="now">The moment when the data was loaded from source.</param>
        /// <param name="onDemandTables">Tables this data load filled for records not saved to their own table.</param>
        public ProcessManager(IDbConnection connection, Process process, ConnectionInformation information, DateTimeOffset now, IxbeDor.Insight.DataDefs.IOnDemandTables onDemandTables = null)
        {
            // The connection is not checked here. Information and process are required because the
            // graph, both savers and every query below are built from them.
            if (information == null)
                throw new ArgumentNullException(nameof(information));
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            DataLoadTime = now;
            OnDemandTables = onDemandTables;
            DbConnection = connection;
            Process = process;
            // The graph is built once and indexed by step number (Graph[item.Step]). Every
            // instance builder created later shares this graph.
            Graph = ProcessGraph.Create(Process);
            DataConnection = information;
            // Both savers receive instances and steps through Add and AddStep while Save runs, and
            // they write to the database only when their own Save methods are called at its end.
            ProcessSaver = new FastProcessInstanceSaver(Process, information, null, DbConnection);
            StepSaver = new FastProcessStateSaver(Process, information, null, DbConnection);
            // For every step, the process properties it takes from a record as keys (mappings
            // whose direction links process to record) become one index on Instances. TryFind
            // later uses these indexes to match a record's key values to an instance already in
            // memory.
            foreach (var step in Graph.Steps)
            {
                var mappingKeys = step.VariableMapping
                    .Where(mapping => mapping.Direction.IsLinkFromProcessToRecord())
                    .Select(mapping => mapping.ProcessPropertyId);
                Instances.CreateIndex(mappingKeys);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the in-memory instances of the current run, both those loaded from the database
        /// and those built from records. They can be searched by the key indexes created in the
        /// constructor.
        /// </summary>
        private ProcessInstanceBuilderCollection Instances { get; } = new ProcessInstanceBuilderCollection();
        private ConnectionInformation DataConnection { get; }
        private IDbConnection DbConnection { get; }
        private DateTimeOffset DataLoadTime { get; }
        private IxbeDor.Insight.DataDefs.IOnDemandTables OnDemandTables { get; }
        private Process Process { get; }
        private ProcessGraph Graph { get; }

        /// <summary>
        /// Holds the instances that Save must write back. Equality is by InstanceId, so adding the
        /// same instance twice keeps a single entry.
        /// </summary>
        private ISet<ProcessInstanceBuilder> ProcessedInstances { get; } = new HashSet<ProcessInstanceBuilder>(
            Comparers.Create<ProcessInstanceBuilder, Guid>(item => item.InstanceId));

        /// <summary>
        /// Compares record documents by Id rather than by reference, so steps that read the same
        /// document fall into one group and share one query.
        /// </summary>
        private static readonly IEqualityComparer<RecordDocument> RecordByIdEqualityComparer =
            Comparers.Create<IIdentifiable, Guid>(item => item.Id);

        private LogWriter Log { get; } = LogWriter.Create(typeof(ProcessManager));

        private FastProcessInstanceSaver ProcessSaver { get; }

        private FastProcessStateSaver StepSaver { get; }

        /// <summary>
        /// Caches finished-instance lookup queries, keyed by the set of key property names. The set
        /// comparer makes the same names in any order hit the same entry, so each query is built
        /// once per set of names.
        /// </summary>
        private IDictionary<ICollection<string>, (ProcessQuery Query, IReadOnlyDictionary<string, SqlParam> Parameters)> FindProcessQueries { get; } =
            new Dictionary<ICollection<string>, (ProcessQuery Query, IReadOnlyDictionary<string, SqlParam> Parameters)>(
                Comparers.Set<string>());

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs one recalculation and returns step and instance counts. An invalid interval returns
        /// ProcessLoadResult.Empty before any database work.
        /// </summary>
        public ProcessLoadResult CalculateProcess(DateTimeInterval interval, bool includeRightBorder)
        {
            if (interval == null)
                throw new ArgumentNullException(nameof(interval));

            // The interval text is built lazily, only if the log entry is actually written. A
            // closing ']' marks an inclusive right border and ')' an exclusive one.
            Log.Begin(nameof(CalculateProcess), Lazy.Create(() =>
                $"Process: {ObjectId.Process(Process)}, Interval: [{interval}{(includeRightBorder ? "]" : ")")}"));
            if (interval.IsInvalid)
            {
                Log.End(nameof(CalculateProcess), $"Invalid time interval specified.");
                return ProcessLoadResult.Empty;
            }

            try
            {
                var stopwatch = Stopwatch.StartNew();
                // Both collections are reset so that nothing from an earlier call on this manager
                // takes part in this run's matching or saving.
                Instances.ClearData();
                ProcessedInstances.Clear();
                var context = new SimpleConnectionContext(DataConnection, DbConnection, null);
                // Step rows are removed by their Changed time and instance rows by their Created
                // time, so the records replayed below can rebuild them. With an infinite interval,
                // RemoveRows adds no WHERE clause and both tables are emptied.
                var removedStepsCount = RemoveRows(context, Process.StepDBName, interval, includeRightBorder,
                    ProcessMetadata.Changed.DbName);
                var removedInstancesCount = RemoveRows(context, Process.DBName, interval, includeRightBorder,
                    ProcessMetadata.Created.DbName);
                Log.Print($"/* Removed {removedStepsCount} steps and {removedInstancesCount} instance(s). */");
                if (interval.IsInfinity)
                    Log.Print("/* Skip finding finished instances and load opened instances because interval is Infinity */");
                else if (Process.IsReopeningDisabled)
                    Log.Print($"/* Skip finding finished instances and load opened instances because finding re-opened instances disabled in process. */");
                // After an infinite interval every row is gone, so there is nothing to reload.
                // Either condition also stops ProcessRecord from searching the database for
                // finished instances.
                var skipFinishedInstanceSearching = interval.IsInfinity || Process.IsReopeningDisabled;
                if (!skipFinishedInstanceSearching)
                    LoadOpenedProcesses(context, interval);
                // The record sequence is deferred: the record queries run only while
                // ProcessRecords enumerates them inside the processing context below.
                var records = GetRecords(context, interval, includeRightBorder);
                int successfulSteps, failedSteps;
                using (var processingContext = QueryExecution.CreateContext(context.Value, Log))
                {
                    (successfulSteps, failedSteps) = ProcessRecords(processingContext, records, skipFinishedInstanceSearching);
                }
                // Save comes after every record is processed, because it rewrites all touched
                // instances in one pass. Timeouts come after Save, so their UPDATE also reaches
                // the rows just inserted.
                var (createdInstances, updatedInstances) = Save(context);
                var timedoutInstances = ProcessTimedOut(context);
                stopwatch.Stop();
                // DeletedInstances carries only the instance rows removed by RemoveRows. The
                // removed step rows are logged but not returned.
                var result = new ProcessLoadResult(successfulSteps, failedSteps,
                    createdInstances, updatedInstances, timedoutInstances, removedInstancesCount);
                var text = $"{"Results:"} Processing time: {stopwatch.Elapsed}, " +
                           $"Successful steps: {result.SuccessfulSteps}, Failed steps: {result.FailedSteps}, " +
                           $"Created instances: {result.CreatedInstances}, Updated instances: {result.UpdatedInstances}, " +
                           $"Timed out instances: {result.TimedoutInstances}, Deleted instances: {result.DeletedInstances}";
                Log.End(nameof(CalculateProcess), text);
                return result;
            }
            catch (Exception exception)
            {
                // Failures are logged and rethrown unchanged. Any rows already deleted or written
                // by that point are not undone here.
                Log.PrintException(exception);
                throw;
            }
        }

        /// <summary>
        /// Counts each record as one step: true from ProcessRecord is a success, and false is a
        /// failure (no matching or startable instance, or a full path that would be too long).
        /// </summary>
        private (int SuccessfulSteps, int FailedSteps) ProcessRecords(
            IConnectionContext connection,
            IEnumerable<RecordItem> records,
            bool skipFindFinishedInstancesInDatabase = false)
        {
            if (records == null)
                throw new ArgumentNullException(nameof(records));

            var stopwatch = Stopwatch.StartNew();
            var successfulSteps = 0;
            var failedSteps = 0;
            // The log is handed down only when verbose logging is enabled, so per-record detail is
            // written only at that level.
            var log = Log.IsVerboseEnabled() ? Log : null;
            foreach (var record in records)
            {
                var success = ProcessRecord(connection, record, skipFindFinishedInstancesInDatabase, log);
                if (success)
                    ++successfulSteps;
                else
                    ++failedSteps;
            }
            stopwatch.Stop();
            // The instance count is the size of ProcessedInstances, which includes truncated
            // instances loaded before any record was read.
            Log.Print($"/* {successfulSteps} steps ({failedSteps} failed), {ProcessedInstances.Count} instances at {stopwatch.Elapsed}. */");
            return (successfulSteps, failedSteps);
        }

        private int ProcessTimedOut(IConnectionContext connection)
        {
            var updatedInstances = 0;
            // Timeouts apply only when the process defines a positive TimeoutInterval. Otherwise
            // no query runs and 0 is returned.
            if (Process.TimeoutInterval > 0)
            {
                Log.Print($"/* Time outing instances (timeout value = {Process.TimeoutInterval}) */");
                var stopwatch = Stopwatch.StartNew();
                updatedInstances = UpdateTimedoutInstances(connection, Log);
                stopwatch.Stop();
                Log.PrintOperationTime(stopwatch, "Timed out {0} instance(s)", updatedInstances);
            }

            return updatedInstances;
        }

        /// <summary>
        /// Applies one record to an instance in one of three ways. With no keys, it opens a new
        /// instance. With keys that match an in-memory instance, it extends that instance. With
        /// keys that match nothing in memory, it looks for a finished instance in the database, or
        /// opens a new one. Returns false when no instance may take the step.
        /// </summary>
        private bool ProcessRecord(IConnectionContext connection, RecordItem item, bool skipFindFinishedInstancesInDatabase = false, LogWriter log = null)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (log != null)
                log.Print("> Start process item " + LogBuilder.Create()
                    .Value("Time", item.Time)
                    .Required("Step", item.Step)
                    .Dictionary("Values", item.Values));
            // The node for the record's step supplies its variable mappings and tells whether the
            // step is a start step.
            var node = Graph[item.Step];
            // Keys locate the instance and variables are written into it. Example: mappings Order
            // (process to record, field 'id') and Amount (record to process, field 'sum') on a
            // record with id 7 and sum 10 give keys {Order: 7} and variables {Amount: 10}.
            var keys = ProcessItem(mapping => mapping.Direction.IsLinkFromProcessToRecord());
            var variables = ProcessItem(mapping => mapping.Direction.IsLinkFromRecordToProcess());
            if (log != null)
            {
                if (keys.Any())
                    log.Print(LogBuilder.Create().Dictionary("Keys", keys).ToString());
                if (variables.Any())
                    log.Print(LogBuilder.Create().Dictionary("Variables", variables).ToString());
            }

            ProcessInstanceBuilder instance;
            // A step without key values can never be matched to an existing instance. It may only
            // open a new one, and only if it is a start step that carries variables.
            if (!keys.Any())
            {
                if (!node.IsStart() || !variables.Any())
                {
                    log.Print($"<Failed>: No keys found and (step {item.Step} is not start or no variables defined).");
                    return false;
                }

                instance = new ProcessInstanceBuilder(Graph);
                // A fresh builder is still checked, so the path length limit applies to the first
                // step as well.
                if (!CheckAddStep(instance, item, keys.Keys, log))
                    return false;
                instance.AddStep(item.Step, item.Time, item.Key, variables);
                Instances.Add(instance);
                log.Print($"New instance created: {instance.InstanceId}, Steps: {item.Step}");
            }
            else if (!Instances.TryFind(keys, out instance))
            {
                // Keys exist but no in-memory instance matches them. Unless searching is skipped,
                // the database is asked for a finished instance with the same key values, and that
                // instance then receives this step.
                instance = !skipFindFinishedInstancesInDatabase ? FindFinishedInstance(connection, keys, log) : null;
                if (instance == null)
                {
                    if (!node.IsStart() || !variables.Any())
                    {
                        log.Print($"<Failed>: Finished instance not found and (step {item.Step} is not start or no variables defined).");
                        return false;
                    }

                    // When no finished instance is found either, the same start-step rule applies
                    // as in the no-keys branch.
                    instance = new ProcessInstanceBuilder(Graph);
                }
                if (!CheckAddStep(instance, item, keys.Keys, log))
                    return false;
                instance.AddStep(item.Step, item.Time, item.Key, variables);
                // Adding the instance to Instances makes it findable by its key values, so later
                // records with the same keys take the in-memory branch.
                Instances.Add(instance);
                if (log != null)
                {
                    var message = instance.IsNew ? "New instance created: {0}, Steps: {1}" : "Instance {0} updated, Steps: {1}";
                    log.Print(message, instance.InstanceId, string.Join(", ", instance.Steps.Select(step => step.Step)));
                }
            }
            else
            {
                if (!CheckAddStep(instance, item, keys.Keys, log))
                    return false;
                // AddStep returns the properties it changed. The indexes are refreshed for them so
                // that TryFind keeps finding this instance under its new values.
                var changedProperties = instance.AddStep(item.Step, item.Time, item.Key, variables);
                Instances.UpdateIndexes(instance, changedProperties);
                log.Print($"Instance {instance.InstanceId} updated, Steps: {string.Join(", ", instance.Steps.Select(step => step.Step))}");
            }

            // Every instance that took a step is queued for Save. The set ignores repeats by
            // InstanceId.
            ProcessedInstances.Add(instance);
            return true;

            // Builds the key or variable dictionary for the current node. Each mapping chosen by
            // the predicate contributes its process property id paired with the record's value in
            // the mapped record field.
            IDictionary<string, object> ProcessItem(Func<VariableMapping, bool> predicate) => node.Value
                .VariableMapping.Where(mapping => predicate(mapping))
                .Select(mapping => new { mapping, property = mapping.ProcessPropertyId })
                .Select(e => new { e, value = item[e.mapping.RecordFieldId] })
                .Select(e => Pair.Create(e.e.property, e.value))
                .ToDictionary();
        }

        /// <summary>
        /// Rejects a step that would make the instance's full path longer than the FullPath
        /// column's limit. Example: with the default limit of 4000, an instance whose path length
        /// is 3990 cannot take a step whose path length is 15, because 3990 + 15 = 4005 &gt; 4000.
        /// </summary>
        private bool CheckAddStep(ProcessInstanceBuilder instance, RecordItem item, ICollection<string> keys, LogWriter log = null)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            var itemStepLength = ProcessExtensions.GetPathStepLength(item.Step);
            var maxLength = FullPathMaxLength;
            if (instance.FullPathLength + itemStepLength > maxLength)
            {
                // The message is built only when logging is enabled. The values shown are limited
                // to the key names in keys and sorted by name, so they come out empty when the
                // caller had no keys.
                if (log.IsEnabled())
                {
                    var builder = new StringBuilder();
                    builder.Append($"<Failed>: Adding step ");
                    LogBuilder.Create(builder: builder)
                        .Required("Step", item.Step)
                        .Value("Key", item.Key)
                        .Required("Time", item.Time)
                        .Dictionary("Values", ProcessItem(item.Values));
                    builder.Append($" will exceed the maximum length limit ({maxLength}) for the column [{Process.DBName}]::[{ProcessMetadata.FullPath.DbName}] in instance ");
                    LogBuilder.Create(builder: builder)
                        .Value("InstanceId", !instance.IsNew, instance.InstanceId)
                        .Dictionary("Variables", ProcessItem(instance.Variables));
                    builder.Append(".");
                    log.Print(builder.ToString());
                }

                return false;
            }

            return true;

            // Keeps only the pairs whose names are key properties and sorts them by name.
            IEnumerable<KeyValuePair<string, object>> ProcessItem(IEnumerable<KeyValuePair<string, object>> values) =>
                values
                    .Where(value => keys.Contains(value.Key))
                    .OrderBy(value => value.Key);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rewrites every processed instance. Rows of instances that already exist (IsNew false)
        /// are deleted first. Then every processed instance is built and handed to the savers with
        /// its IsNew flag and all its steps. Returns the counts of new and updated instances, where
        /// new is the total minus the updated ones.
        /// </summary>
        private (int CreatedInstances, int UpdatedInstances) Save(IConnectionContext connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var stopwatch = Stopwatch.StartNew();
            var updatedInstances = (from item in ProcessedInstances
                                    where !item.IsNew
                                    select item.InstanceId).ToArray();
            // When every processed instance is new, no DELETE is sent at all.
            if (updatedInstances.Any())
            {
                stopwatch.Restart();
                var deletedCount = DeleteUpdatedInstances(connection, updatedInstances);
                stopwatch.Stop();
                Log.PrintOperationTime(stopwatch, $"Deleted {updatedInstances.Length} updated instances");
                // A count mismatch is only logged. Saving continues from the in-memory state
                // either way.
                if (deletedCount != updatedInstances.Length)
                    Log.Print($"/* Deleted rows count ({deletedCount}) does not match updated instances count ({updatedInstances.Length}). */");
            }
            stopwatch.Restart();
            foreach (var processedInstance in ProcessedInstances)
            {
                // Build produces the final instance, and its Steps are exactly what StepSaver
                // writes for that instance.
                var instance = processedInstance.Build();
                ProcessSaver.Add(instance, processedInstance.IsNew);
                foreach (var step in instance.Steps)
                    StepSaver.AddStep(step);
            }
            stopwatch.Stop();

            // Example: 12 processed instances of which 5 are not new give 7 created and 5 updated.
            var createdInstances = ProcessedInstances.Count - updatedInstances.Length;
            Log.PrintOperationTime(stopwatch, $"Fill savers: {ProcessedInstances.Count} ({createdInstances} new, {updatedInstances.Length} updated) instances");
            stopwatch.Restart();
            // Instance rows are flushed before step rows, and each flush is timed separately.
            ProcessSaver.Save();
            stopwatch.Stop();
            Log.PrintOperationTime(stopwatch, "Saving new instances in database");
            stopwatch.Restart();
            StepSaver.Save();
            stopwatch.Stop();
            Log.PrintOperationTime(stopwatch, "Saving new steps in database");

            return (createdInstances, updatedInstances.Length);
        }

        /// <summary>
        /// Looks up a finished instance in the database whose dimension columns equal the record's
        /// key values, and returns a builder for it or null. The query for a given set of key names
        /// is built once and then reused from FindProcessQueries.
        /// </summary>
        private ProcessInstanceBuilder FindFinishedInstance(IConnectionContext connection, IDictionary<string, object> keys, LogWriter log = null)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            if (!FindProcessQueries.TryGetValue(keys.Keys, out var queryVariables))
            {
                queryVariables = BuildFinishedProcessesQuery(Process, keys.Keys);
                FindProcessQueries.Add(keys.Keys, queryVariables);
            }
            var (query, variables) = queryVariables;
            // Each cached parameter template is paired with the record's value for its key to form
            // the real SqlParam. Keys that are not process dimensions have no template and take no
            // part in the lookup.
            var parameters = variables.Select(item => new { item, key = keys[item.Key] })
                .Select(e => new SqlParam(e.item.Value.Name, e.key, e.item.Value.Type));
            // FirstOrDefault stops after the first row, which ends the deferred reader and
            // disposes it.
            return ReadProcessQuery(connection, query, parameters, false, log)
                .Select(item => new ProcessInstanceBuilder(Graph, item)).FirstOrDefault();
        }

        #endregion

        #region DataLoading

        #region Database Operations

        /// <summary>
        /// Removes rows from the specified process table filtered by the specified time column.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="tableName">Process table name in database.</param>
        /// <param name="interval">Time interval which defines database rows for deletion by the time column.</param>
        /// <param name="includeRightBorder">Flag indicating whether the interval bounds are inclusive or not.</param>
        /// <param name="timeDbName">Time column name in database.</param>
        /// <returns>A number of rows removed from database.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="interval"/> is <c>null</c>.</exception>
        private int RemoveRows(IConnectionContext connection, string tableName, DateTimeInterval interval, bool includeRightBorder,
            string timeDbName)
        {
            if (interval == null)
                throw new ArgumentNullException(nameof(interval));
            // Without a WHERE clause this DELETE clears the whole table, which is what an infinite
            // interval asks for.
            var query = new SqlDelete(tableName);

            if (!interval.IsInfinity)
            {
                var changed = new SqlColumn(query.GetTable(tableName), timeDbName, DbType.Object, true);
                // CreateFilter bounds the time column by the interval, and closes the right end
                // only when includeRightBorder is set.
                var filter = SqlExtensions.CreateFilter(interval, changed, includeRightBorder);
                query.Where.AndAdd(filter);
            }

            return connection.ExecuteNonQuery(query);
        }

        private int DeleteUpdatedInstances(IConnectionContext connection, Guid[] instances)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (instances == null)
                throw new ArgumentNullException(nameof(instances));

            var instanceTable = new SqlTable(Process.DBName);
            var instanceIdColumn = instanceTable.CreateColumn(ProcessMetadata.InstanceId);
            var log = Log.IsVerboseEnabled() ? Log : null;
            var result = 0;
            // IDs are sent in IN lists of at most 1000 values per DELETE. Example: 2500 IDs give
            // three statements covering [0..999], [1000..1999] and [2000..2499]. The last size is
            // Math.Min(2500 - 2000, 1000) = 500.
            const int chunk = 1000;
            for (int lowerBound = 0, count = instances.Length; lowerBound < count; lowerBound += chunk)
            {
                var size = Math.Min(count - lowerBound, chunk);
                // The chunk range is logged only when more than one chunk is needed.
                if (count > chunk)
                    Log.Print($"/* Deleting a chunk of updated instances [{lowerBound}..{lowerBound + size - 1}] */");
                var updatedInstancesList = new ArraySegment<Guid>(instances, lowerBound, size).ToList();
                var where = SqlOperator.GetIn(instanceIdColumn.Expression, updatedInstancesList);
                var deleteQuery = new SqlDelete(instanceTable, where);
                // Affected-row counts are summed so that Save can compare the total with the
                // number of IDs it asked to delete.
                result += connection.ExecuteNonQuery(deleteQuery);
            }

            return result;
        }

        /// <summary>
        /// Sets the values of columns: "IsViolator" - 1, "IsFinished" - 1 for rows with "IsFinished" - 0 in table [process_{ProcessName}]
        /// whose "Changed" time plus the process timeout is earlier than <see cref="DataLoadTime" />.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="log">The <see cref="LogWriter" /> used. Can be empty.</param>
        /// <returns>A number of updated rows.</returns>
        private int UpdateTimedoutInstances(IConnectionContext connection, LogWriter log = null)
        {
            var query = new SqlUpdate(Process.DBName);
            var idViolatorColumn = new SqlColumn(query.Table, ProcessMetadata.IsViolator.DbName, DbType.Object, true);
            var isFinishedColumn = new SqlColumn(query.Table, ProcessMetadata.IsFinished.DbName, DbType.Object, true);
            var changedColumn = new SqlColumn(query.Table, ProcessMetadata.Changed.DbName, DbType.Object, true);

            query.AddColumn(idViolatorColumn, SqlExtensions.One);
            query.AddColumn(isFinishedColumn, SqlExtensions.One);

            // The timeout value is divided by 1000, offset by 0.5 and truncated to whole seconds.
            // For example, 60000 gives a 60-second duration, which SQL adds to each row's Changed
            // time.
            var oneSecond = new DateTimeDuration((int)(Process.TimeoutInterval / 1000 + 0.5), ETimeInterval.Second1);
            // The cutoff is DataLoadTime from the constructor, converted to local time, not the
            // current clock. Unfinished rows whose Changed time plus the timeout falls before it
            // get IsViolator and IsFinished set to 1.
            var now = DataLoadTime;
            query.Where = SqlExtensions.Math(
                isFinishedColumn, SqlExtensions.OpEqual, SqlExtensions.Zero,
                SqlExtensions.OpAnd,
                SqlExtensions.DateAdd(changedColumn, oneSecond), SqlExtensions.OpLessThan, new SqlConstant(now.LocalDateTime));
            return connection.ExecuteNonQuery(query);
        }

        /// <summary>
        /// Gets unfinished instances and loads it to <see cref="Instances"/> collection.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="interval">Date and time from which select instances.</param>
        private void LoadOpenedProcesses(IConnectionContext connection, DateTimeInterval interval)
        {
            // Truncated instances: RemoveRows has already deleted step rows changed inside the
            // interval. Instances that the instance table marks as changed at or after
            // interval.From are therefore rebuilt from their remaining steps. They go into
            // ProcessedInstances as well as Instances, so Save rewrites them even if no record
            // reaches them.
            if (interval.IsActual && !interval.IsFromInfinity)
            {
                var stopwatch = Stopwatch.StartNew();
                var query = BuildTruncatedProcessesQuery(Process, interval);
                foreach (var instance in ReadProcessQuery(connection, query, null, true, Log).Select(item => new ProcessInstanceBuilder(Graph, item)))
                {
                    ProcessedInstances.Add(instance);
                    Instances.Add(instance);
                }
                stopwatch.Stop();
                Log.PrintOperationTime(stopwatch, $"Loaded {Instances.Count} truncated instance(s)");
            }

            {
                // Unfinished instances are added only to Instances, so they are saved only if a
                // record in this run reaches them. When both loads run, the Changed < From filter
                // here and the Changed >= From filter above keep them from overlapping. Without a
                // usable lower bound, every unfinished instance is loaded.
                var stopwatch = Stopwatch.StartNew();
                var query = BuildOpenedProcessesQuery(Process, interval);
                foreach (var instance in ReadProcessQuery(connection, query, null, false, Log).Select(item => new ProcessInstanceBuilder(Graph, item)))
                    Instances.Add(instance);
                // The subtraction holds because ProcessedInstances contains only the truncated
                // instances at this point; no record has been processed yet.
                var count = Instances.Count - ProcessedInstances.Count;
                stopwatch.Stop();
                Log.PrintOperationTime(stopwatch, $"Loaded {count} opened instance(s)");
            }
        }

        /// <summary>
        /// Queries table [process_{ProcessName}] or table [step_{ProcessName}] with specified filter ordered by <see cref="ProcessMetadata.Ordinal" /> in [step_{ProcessName}].
        /// </summary>
        /// <param name="process">Process object with specified data to query.</param>
        /// <param name="filter">Query filter which returns collection of operands to finalize operand collection.</param>
        /// <param name="fromSteps">Querying step table.</param>
        /// <param name="finished">Filter by the "IsFinished" flag; no filter when <c>null</c>.</param>
        /// <param name="topOne">Select only the first instance.</param>
        /// <returns>Query: select from [process_{ProcessName}], or from [step_{ProcessName}] ordered by instance id and <see cref="ProcessMetadata.Ordinal" />.</returns>
        private static ProcessQuery BuildBaseProcessQuery(Process process, Func<SqlTable, ISqlOperand[]> filter = null, bool fromSteps = false,
            bool? finished = null, bool topOne = false)
        {
            // Builds the common SELECT over the instance table, optionally joined with the step
            // table, and returns it with the column positions needed to read each value.
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            var metadata = MetadataService.GetProcess(process);
            var instances = new SqlTable(metadata.DbName);
            var steps = fromSteps ? new SqlTable(metadata.StepsDbName) : null;
            // Build output query
            var columns = new List<ISqlExpression>();
            // Each added column records its position in the select list, and the ProcessQuery
            // reads the value at that index from the reader.
            ExpressionIndex AddTableColumn(SqlTable table, MetadataItem<string> item)
            {
                var column = new SqlColumn(table, item.DbName, DbType.Object, true);
                var index = columns.Count;
                columns.Add(column);
                return new ExpressionIndex(column, item.Type, index);
            }
            // Dimension and attribute columns come from the step table when reading steps, and
            // from the instance table otherwise.
            ExpressionIndex AddColumn(MetadataItem<string> item) => AddTableColumn(fromSteps ? steps : instances, item);
            // Combines the optional IsFinished test (true gives IsFinished <> 0, false gives = 0)
            // with the caller's filter. The caller's filter is always applied to the instance
            // table, even for step queries, so instance columns such as Changed can be tested.
            SqlMathExpression BuildFilters(SqlTable table)
            {
                var filters = new SqlMathExpression();
                if (finished.HasValue)
                {
                    var dbName = metadata.IsFinished.DbName;
                    var operands = new ISqlOperand[]
                    {
                        new SqlColumn(table, dbName, DbType.Object, true), finished.Value ? SqlExtensions.OpNotEqual : SqlExtensions.OpEqual, SqlExtensions.Zero
                    };
                    filters.AndAdd(operands);
                }

                if (filter != null)
                {
                    var operands = filter.Invoke(instances);
                    filters.AndAdd(operands);
                }
                return filters;
            }
            // Column order is fixed: InstanceId first, then every dimension, then the attributes.
            var instanceId = AddColumn(ProcessMetadata.InstanceId);
            var fieldsDictionary = new Dictionary<string, ExpressionIndex>(metadata.Dimensions.Count);
            foreach (var item in metadata.Dimensions)
            {
                var column = AddColumn(item);
                fieldsDictionary.Add(item.Key, column);
            }

            // Attributes have guaranteed same order in [process_name] and [step_name] but step additionally contains "Ordinal" column
            var attributes = fromSteps ? ProcessMetadata.StepAttributes : ProcessMetadata.InstanceAttributes;
            var attributesDictionary = new Dictionary<string, ExpressionIndex>(attributes.Count);
            foreach (var item in attributes)
            {
                var column = AddColumn(item);
                attributesDictionary.Add(item.Key, column);
            }

            // Step rows are sorted by instance id and then Ordinal, so the rows of one instance
            // arrive together and in step order for grouping in ReadProcessQuery.
            var order = fromSteps
                ? new[] {new SqlOrderBy(instanceId.Expression), new SqlOrderBy(attributesDictionary[ProcessMetadata.Ordinal.Key].Expression)}
                : null;
            ISqlCode from;
            IEnumerable<SqlJoin> joins;
            if (fromSteps)
            {
                var instanceIdColumnName = ProcessMetadata.InstanceId.DbName;
                var instanceIdReference = new SqlColumn(instances, instanceIdColumnName, DbType.Object, true).AsSqlExpression();
                var stepInstanceIdColumn = new SqlColumn(steps, instanceIdColumnName, DbType.Object, true);
                // With topOne on a step query, TOP 1 must pick one instance rather than one step
                // row. A subquery therefore selects the first matching instance id under the
                // filters, and the steps are joined to that subquery.
                if (topOne)
                {
                    from = new SqlSelect(instances, new ISqlExpression[] {instanceIdReference})
                    {
                        TopRecordsCount = 1, Where = BuildFilters(instances)
                    };
                    instanceIdReference = instanceIdReference.Reference(from);
                }
                else
                    from = instances;

                // The inner join drops instances that have no step rows.
                joins = new[] {SqlJoin.Inner(steps, instanceIdReference, stepInstanceIdColumn)};
            }
            else
            {
                from = instances;
                joins = null;
            }

            var result = new SqlSelect(from, columns, null, joins, null, null, order);
            // For instance queries, TOP 1 limits the outer select directly.
            if (!fromSteps && topOne)
                result.TopRecordsCount = 1;
            // The filters go on the outer select in every case except step plus topOne, where they
            // already sit inside the subquery.
            if (!fromSteps || !topOne)
                result.Where = BuildFilters(instances);
            return new ProcessQuery(result, metadata, instanceId, fieldsDictionary, attributesDictionary);
        }

        /// <summary>
        /// Builds query: select steps from table [step_{ProcessName}] of instances whose "Changed" date is greater or equal to the interval start.
        /// </summary>
        /// <param name="process">Process for querying.</param>
        /// <param name="interval">Interval.</param>
        /// <returns>Query: select steps from table [step_{ProcessName}] ordered by instance id and ordinal.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="process"/> or <paramref name="interval"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="interval"/> is <see cref="DateTimeInterval.IsFromInfinity"/>.</exception>
        private ProcessQuery BuildTruncatedProcessesQuery(Process process, DateTimeInterval interval)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            if (interval == null)
                throw new ArgumentNullException(nameof(interval));
            // A lower bound is required because the filter compares Changed with interval.From.
            if (interval.IsFromInfinity)
                throw new ArgumentOutOfRangeException(nameof(interval), interval, $"{nameof(interval)}.{nameof(DateTimeInterval.IsFromInfinity)} == true");

            // Selects all step rows, with no finished test and no TOP, of instances whose
            // instance-table Changed is at or after the interval start.
            return BuildBaseProcessQuery(process, table =>
                new ISqlOperand[]
                {
                    new SqlColumn(table, ProcessMetadata.Changed.DbName, DbType.Object, true), SqlExtensions.OpGreaterThanOrEqual,
                    new SqlConstant(interval.From),
                }, true, null, false);
        }

        /// <summary>
        /// Builds query: select from table [process_{ProcessName}] with filter: "IsFinished" is 0 and "Changed" date is less than the interval start.
        /// </summary>
        /// <param name="process">Process for querying.</param>
        /// <param name="interval">Interval.</param>
        /// <returns>Query: select unfinished instances from table [process_{ProcessName}].</returns>
        /// <exception cref="ArgumentNullException"><paramref name="process"/> is <c>null</c>.</exception>
        private ProcessQuery BuildOpenedProcessesQuery(Process process, DateTimeInterval interval = null)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            Func<SqlTable, ISqlOperand[]> filter = null;
            // Without a usable lower bound no time filter is added, so every unfinished instance
            // matches.
            if (interval.IsActual && !interval.IsFromInfinity)
            {
                filter = table =>
                    new ISqlOperand[] {
                        new SqlColumn(table, ProcessMetadata.Changed.DbName, DbType.Object, true),
                        SqlExtensions.OpLessThan,
                        new SqlConstant(interval.From),
                    };
            }
            // Passing finished as false adds IsFinished = 0 to the filter.
            return BuildBaseProcessQuery(process, filter, false, false);
        }

        private (ProcessQuery Query, IReadOnlyDictionary<string, SqlParam> Parameters) BuildFinishedProcessesQuery(Process process, IEnumerable<string> keys,
            bool fromSteps = false)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            // Keys that are not items of the process are dropped. The remaining dimensions are the
            // ones compared in the WHERE clause.
            var dimensions = (from key in keys
                select (key, item: (DimensionItem)Process.Items.GetItemOrDefault(key))
                into e where e.item != null select e.item).ToList();
            var parameters = new Dictionary<string, SqlParam>(dimensions.Count);
            // Parameter names come from the prepared item id through the NameGenerator. Their
            // values stay null, because FindFinishedInstance builds per-call parameters that carry
            // the real values under the same names.
            var nameGenerator = new NameGenerator();
            foreach (var item in dimensions)
            {
                var dbType = TypeConversion.ConvertToDbType(item.Type);
                var name = SqlParam.PrepareName(item.Id);
                var parameterName = nameGenerator.GetName(name);
                parameters.Add(item.Id, new SqlParam(parameterName, null, dbType));
            }

            // Each dimension adds 'column = parameter', and the comparisons are joined with AND.
            // Passing finished and topOne as true limits the result to at most one finished
            // instance.
            return (BuildBaseProcessQuery(process, table => dimensions
                    .Select(item => new ISqlOperand[] {new SqlColumn(table, item.DBName, DbType.Object, true), SqlExtensions.OpEqual, parameters[item.Id]})
                    .JoinMany(SqlExtensions.OpAnd).ToArray(),
                fromSteps, true, true), parameters.AsReadOnlyDictionary());
        }

        /// <summary>
        /// Queries data from table [process_{ProcessName}] with <see cref="SqlParam"/>s and gets data in form of <see cref="ProcessInstanceItem"/>.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="query">Process query to execute.</param>
        /// <param name="parameters">Query filter parameter collection.</param>
        /// <param name="steps">Whether the query returns steps that are grouped into instances.</param>
        /// <param name="log">The <see cref="LogWriter" /> used. Can be empty.</param>
        /// <returns>Collection of <see cref="ProcessInstanceItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="query"/> is <c>null</c>.</exception>
        private IEnumerable<ProcessInstanceItem> ReadProcessQuery(
            IConnectionContext connection, ProcessQuery query, IEnumerable<SqlParam> parameters = null, bool steps = false, LogWriter log = null)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            // The argument check runs at call time, while the query runs only when the result is
            // enumerated. The reader is disposed when enumeration finishes or is abandoned early.
            return ReadItems();

            IEnumerable<ProcessInstanceItem> ReadItems()
            {
                using (var reader = connection.ExecuteReader(query.Query, parameters, null))
                {
                    // In step mode, rows are grouped by instance id (the query's ordering keeps
                    // each instance's rows adjacent), and Graph.RecalculateInstance rebuilds each
                    // group into an instance using the process timeout. In instance mode, rows are
                    // read as instances directly.
                    var instances = steps
                        ? query.ReadSteps(reader).SequenceGroup(item => item.InstanceId).Select(item => Graph.RecalculateInstance(item, false,
                            Process.GetTimeoutInterval()))
                        : query.ReadInstances(reader);
                    foreach (var item in instances)
                        yield return item;
                }
            }
        }
        #endregion

        #region Reading Record documents

        #region Main Methods
        /// <summary>
        /// Gets records data for the process steps within the specified interval.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="interval">A date and time interval which defines lower and upper bound of data gathering.</param>
        /// <param name="includeRightBorder">Flag indicating whether the interval bounds are inclusive or not.</param>
        /// <returns>Collection of <see cref="RecordItem"/>s.</returns>
        private IEnumerable<RecordItem> GetRecords(IConnectionContext connection, DateTimeInterval interval, bool includeRightBorder)
        {
            // Groups the graph's steps by record document, giving one list of step numbers per
            // document. Each document is then read with its own query.
            var recordsByStep = Graph.Steps.GroupBy(item => item.Record.Document, item => item.Number, RecordByIdEqualityComparer).ToList();
            // With a single document the database sorts the rows. With several, their streams are
            // concatenated and sorted in memory by time and then step; that OrderBy buffers all
            // records before the first one is returned.
            var orderByInQuery = recordsByStep.Count == 1;
            var records = from items in recordsByStep
                select new {items, document = MetadataService.GetRecord(items.Key)}
                into e select new {e, steps = e.items.ToList()}
                into e from item in ReadRecords(connection, e.e.document, interval.ToRange(), includeRightBorder, e.steps, orderByInQuery) select item;
            if (!orderByInQuery)
                records = records.OrderBy(item => item.Time).ThenBy(item => item.Step);

            return records;
        }

        /// <summary>
        /// Gets records data from <see cref="ObjectMetadata"/> with specified "Time" field and filters: interval and, for non-virtual records, "IsValidValue" is true.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="document">Record metadata.</param>
        /// <param name="interval">A date and time interval which defines lower and upper bound of data gathering.</param>
        /// <param name="includeRightBorder">Flag indicating whether the interval bounds are inclusive or not.</param>
        /// <param name="steps">A list of step numbers.</param>
        /// <param name="orderByTime">Whether the query orders the rows by time and step.</param>
        /// <returns>Collection of <see cref="RecordItem"/>s.</returns>
        /// <exception cref="ArgumentNullException">Either <paramref name="document"/> or <paramref name="steps"/> is <c>null</c>.</exception>
        private IEnumerable<RecordItem> ReadRecords(IConnectionContext connection, ObjectMetadata document, DateTimeRange interval, bool includeRightBorder, IReadOnlyList<int> steps, bool orderByTime)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (steps == null)
                throw new ArgumentNullException(nameof(steps));
            // At least one step is required, because every query below needs a step to attribute
            // rows to.
            if (!steps.Any())
                throw new ArgumentException($"!{nameof(steps)}.Any()", nameof(steps));

            // Steps are grouped by the time field they use: the step's TimeField combined through
            // Or with the document's own time key, or an empty string when the document has none.
            var stepGroups = steps.Select(item => new {step = Graph[item], item})
                .GroupBy(item => IxbeDor.Insight.Common.Extensions.Or(item.step.Value.TimeField, document.Time != null ? document.Time.Key : string.Empty), item => item.item).ToDictionary(item => item.Key, item => item.AsEnumerable());
            // Steps grouped under the empty key have no time field at all, and the configuration
            // error names them.
            if (stepGroups.TryGetValue(string.Empty, out var stepsWithMissingTimeField))
            {
                throw new InvalidOperationException($"There are no time field specified for steps {string.Join(", ", stepsWithMissingTimeField)} and there are no time field specified for record \"{document.ObjectId}\".");
            }
            // The fields are the document dimensions mapped by any of these steps, in document
            // order. Every per-time-field query selects all of them, so the parts of a union line
            // up.
            var recordFieldIds = GetRecordFieldIds(Graph, steps);
            var fields = document.Dimensions.Where(item => recordFieldIds.Contains(item.Key)).Select(item => item.Key);

            RecordItemQuery GetRecordQuery()
            {
                // With one time field there is a single query. It carries the step either as a
                // CASE column or as a fixed StepNumber, and sorts by time itself when orderByTime
                // is set.
                if (stepGroups.Count == 1)
                {
                    var step = stepGroups.Single();
                    var parameters = new RecordItemQueryParameters(document, step.Key, interval, includeRightBorder, fields, steps, false, orderByTime);
                    var (query, select) = BuildRecordItemQuery(parameters);
                    return query;
                }

                // With several time fields there is one select per field, each forced to output a
                // step column and left unsorted, and the selects are joined with UNION ALL. On SQL
                // Server, virtual documents are read through one temporary table per select.
                var useTempTable = connection.Value.DatabaseType == EDatabaseType.MS_SQL_Server && document.IsVirtual;
                var selects = (from step in stepGroups
                               let parameters = new RecordItemQueryParameters(document, step.Key, interval, includeRightBorder, fields, step.Value, true, false)
                               let itemQuery = BuildRecordItemQuery(parameters)
                               select useTempTable ? BuildRecordItemQueryWithTempTable(parameters, itemQuery.Query, connection.Value.DatabaseType) : itemQuery)
                    .ToList();
                var resultQuery = selects.First().Query;
                // The ORDER BY is attached to the last select, where it sorts the whole union, and
                // it refers to the time and step columns of the first part.
                if (orderByTime)
                {
                    var orderByList = GetRecordItemQueryOrderBy(resultQuery.Time.Expression.Reference(), resultQuery.Step.Expression.Reference());
                    selects.Last().Select.OrderItems.AddRange(orderByList);
                }
                var unionCommand = new SqlUnion(selects.Select(item => item.Query.Query)) { All = true };
                // The prerequisite queries of every part, such as temporary table fills, are
                // collected so that ReadRecordItemQuery runs them all before the union.
                var allRecordQueries = selects.SelectMany(item => item.Query.Queries);
                return new RecordItemQuery(unionCommand, resultQuery.Time, resultQuery.Step, resultQuery.Fields, allRecordQueries);
            }
            var recordQuery = GetRecordQuery();

            // StepNumber is set only for a single-step query without a step column, so only then
            // does the log line name the step.
            var stepNumberText = recordQuery.StepNumber.HasValue ? $" for step {recordQuery.StepNumber}" : null;
            Log.Print($"/* Read data for record {document.ObjectId}" + stepNumberText + "*/");
            return ReadRecordItemQuery(connection, recordQuery);
        }

        private (RecordItemQuery Query, SqlSelect Select) BuildRecordItemQuery(RecordItemQueryParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Reads from the on-demand table registered for the document when there is one.
            // Otherwise it reads the document's own table, flagged as a local temporary table when
            // the document is virtual.
            var table = OnDemandTables != null && OnDemandTables.TryGetTable(parameters.Document.ObjectId.Id, out var onDemandTable)
                ? onDemandTable.GetSqlTable()
                : new SqlTable(parameters.Document.DbName){ IsLocalTemporaryTable = parameters.Document.IsVirtual };
            var resultIndexBuilder = new ExpressionIndexBuilder();
            // The time column is added first. resultIndexBuilder gives each added expression its
            // position in the select list.
            var timeColumn = resultIndexBuilder.Add(new SqlColumn(table, parameters.Time.DbName, DbType.Object, true), parameters.Time.Type);
            // Collects the field column and the converted FieldValue for each step that names a
            // discriminating FieldId, grouped by field id. FieldValue is converted to the field's
            // type; steps without a FieldId are not included.
            var when = parameters.Steps.Select(item => new { step = Graph[item].Value, item }).Where(item => !string.IsNullOrEmpty(item.step.FieldId))
                .Select(e => new { e, field = parameters.Document.Dimensions[e.step.FieldId] })
                .Select(e => new { e, value = ValueConverter.ConvertValue(e.e.step.FieldValue, e.field.Type.Kind, null) })
                .GroupBy(item => item.e.e.step.FieldId, item => new
                {
                    Step = item.e.e.item,
                    Field = new SqlColumn(table, item.e.field.DbName, DbType.Object, true),
                    Value = new SqlConstant(item.value),
                }).ToList();
            ISqlExpression caseExpression;
            ExpressionIndex stepColumn;
            int? recordStepNumber;
            // With discriminators, a CASE expression computes the step number per row, so no fixed
            // StepNumber is kept.
            if (when.Any())
            {
                recordStepNumber = null;
                var singleCondition = when.OneOrDefault();
                // When all discriminators use one field, this is a simple CASE on that column.
                // Example: steps 2 and 5 with values 'A' and 'B' give CASE field WHEN 'A' THEN 2
                // WHEN 'B' THEN 5 END.
                if (singleCondition != null)
                {
                    var conditions = singleCondition.ToList();
                    var first = conditions.First();
                    var whens = conditions.OrderBy(item => item.Step)
                        .Select(item => new KeyValuePair<ISqlExpression, ISqlExpression>(item.Value, new SqlConstant(item.Step)));
                    caseExpression = new SqlCase(first.Field, null, whens.ToArray());
                }
                else
                {
                    // With several fields, this is a searched CASE with one 'field = value' test
                    // per step, ordered by step number. A row matching several tests gets the
                    // lowest step number, because CASE returns the first match.
                    var whens = when.SelectMany(condition => condition, (condition, item) => new { condition, item })
                        .OrderBy(e => e.item.Step)
                        .Select(e => new { e, when = SqlExtensions.Math(e.item.Field, SqlExtensions.OpEqual, e.item.Value) })
                        .Select(item => new KeyValuePair<ISqlExpression, ISqlExpression>(item.when, new SqlConstant(item.e.item.Step)));
                    caseExpression = new SqlCase(null, whens.ToArray());
                }
                stepColumn = resultIndexBuilder.Add(caseExpression, MetadataType.Int);
            }
            else
            {
                // Without discriminators a query can stand for only one step, since several steps
                // could not be told apart per row, so more than one step throws.
                if (parameters.Steps.Count > 1)
                {
                    var namesList = parameters.Steps.Select(item => Graph[item].Value.TitleOrEvent);
                    var message = $"Multiply steps ({string.Join(", ", namesList)}) specified for record \"{parameters.Document.ObjectId.Name}\" with time field \"{parameters.Time.Name}\" in process \"{Process.Name}\" without Field and Value.";
                    throw new InvalidOperationException(message);
                }
                var stepNumber = parameters.Steps.Single();
                // ForceAddStep, used for union parts, outputs the step number as a constant column
                // so that all parts share one column layout. Otherwise the number is kept on the
                // query and no step column is selected.
                if (parameters.ForceAddStep)
                {
                    stepColumn = resultIndexBuilder.Add(new SqlConstant(stepNumber), MetadataType.Int);
                    recordStepNumber = null;
                }
                else
                {
                    stepColumn = null;
                    recordStepNumber = stepNumber;
                }
            }

            // Fields not mapped by this query's own steps are selected as NULL. This keeps the
            // column list identical across union parts and leaves those values empty.
            var recordFieldIds = GetRecordFieldIds(Graph, parameters.Steps);
            var fieldsColumns = new List<KeyValuePair<string, ExpressionIndex>>(parameters.Fields.Count);
            foreach (var fieldId in parameters.Fields)
            {
                var dimension = parameters.Document.Dimensions[fieldId];
                ISqlExpression expression = recordFieldIds.Contains(fieldId)
                    ? new SqlColumn(table, dimension.DbName, DbType.Object, true)
                    : SqlShadowCopy.ShadowCopy(SqlExtensions.Null);
                var ordinal = resultIndexBuilder.Add(expression, dimension.Type);
                fieldsColumns.Add(Pair.Create(dimension.Key, ordinal));
            }
            var filters = SqlExtensions.Math();
            // Rows of non-virtual documents must have __IsValidValue different from 0.
            if (!parameters.Document.IsVirtual)
            {
                var localFilter = new SqlColumn(table, "__IsValidValue", DbType.Object, true);
                filters.AndAdd(localFilter, SqlExtensions.OpNotEqual, SqlShadowCopy.ShadowCopy(SqlExtensions.Zero));
            }
            // A finite interval bounds the time column, while an infinite one only excludes rows
            // without a time.
            if (!parameters.Interval.IsInfinity)
            {
                var intervalFilter = timeColumn.Expression.GetIntervalFilter(parameters.Interval, parameters.IncludeRightBorder);
                filters.AndAdd(intervalFilter);
            }
            else
            {
                filters.AndAdd(timeColumn.Expression, SqlExtensions.OpIsNotNull);
            }

            // Rows are further limited to the discriminator values, so rows matching no step are
            // not read. One field gives 'field IN (values)', and several fields give an OR of such
            // IN tests.
            switch (when.Count)
            {
                case 0:
                    break;
                case 1:
                {
                    var conditions = when.Single();
                    var condition = conditions.First();
                    var list = new SqlList(conditions.Select(item => item.Value));
                    var filterIn = SqlOperator.GetIn(condition.Field, (ISqlExpression)list);
                    filters.AndAdd(filterIn);
                    break;
                }

                default:
                {
                    var filter = new SqlMathExpression();
                    foreach (var conditions in when)
                    {
                        var condition = conditions.First();
                        var list = new SqlList(conditions.Select(item => item.Value));
                        filter.OrAdd(condition.Field, SqlExtensions.OpIn, list);
                    }
                    filters.AndAdd(filter);
                    break;
                }
            }

            // Sorting is by time, then by the step column when there is one. It is left off for
            // union parts, which ReadRecords sorts as a whole.
            var orderBy = parameters.AddOrderBy ? GetRecordItemQueryOrderBy(timeColumn.Expression, stepColumn?.Expression) : null;
            var select = new SqlSelect(table, resultIndexBuilder.Values, null, null, filters.Items, null, orderBy);

            // Exactly one of stepColumn and recordStepNumber is non-null here, and the
            // RecordItemQuery constructor checks that rule.
            var recordQuery = new RecordItemQuery(select, timeColumn, stepColumn, recordStepNumber, fieldsColumns);
            return (recordQuery, select);
        }

        private (RecordItemQuery Query, SqlSelect Select) BuildRecordItemQueryWithTempTable(RecordItemQueryParameters parameters, RecordItemQuery sourceQuery, EDatabaseType databaseType = EDatabaseType.MS_SQL_Server)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (sourceQuery == null)
                throw new ArgumentNullException(nameof(sourceQuery));

            // The temporary table's name is generated for the database type from the document and
            // time column names.
            var tableName = QueryExtensions.GenerateTableName(databaseType, $"{parameters.Document.DbName}_{parameters.Time.DbName}");
            var tempTable = new SqlTable(tableName) { IsLocalTemporaryTable = true };
            var nameGenerator = new NameGenerator();
            // Column names go through a name generator. Each new column keeps the result index of
            // the source column it mirrors, so rows are read by the same indexes as with the
            // source query.
            ITypedExpression<SqlColumn> MakeColumn(string name, MetadataType type) =>
                tempTable.CreateColumn(nameGenerator.GetName(name), type);
            var column = new ExpressionIndex(MakeColumn(parameters.Time.DbName, sourceQuery.Time.Type), sourceQuery.Time.Index);
            var step = sourceQuery.Step != null ? new ExpressionIndex(MakeColumn(ProcessMetadata.Step.Key, sourceQuery.Step.Type), sourceQuery.Step.Index) : null;

            var fields =
                (from field in sourceQuery.Fields
                 select (field, dimension: parameters.Document.Dimensions[field.Key])
                    into e select new { e, index = new ExpressionIndex(MakeColumn(e.dimension.DbName, e.dimension.Type), e.field.Value.Index) }
                    into e select Pair.Create(e.e.dimension.Key, e.index))
                .ToList();
            // The temporary table's columns are listed in source index order (fields, time and the
            // optional step), matching the column order of the source select that fills them.
            var sourceColumns = IxbeDor.Insight.Common.Sequence.Concat(
                    IxbeDor.Insight.Common.Sequence.Concat(fields.Select(item => item.Value), column), step)
                .Where(field => field != null)
                .OrderBy(field => field.Index).Select(field => (SqlColumn)field.Expression);
            // RecordItemResult pairs the temporary table and its columns with the source query. It
            // becomes the prerequisite that ReadRecordItemQuery inserts before selecting from the
            // table.
            var sourceRecordResult = new RecordItemResult(tempTable, sourceColumns, sourceQuery);
            var tempTableSelect = new SqlSelect(tempTable, sourceRecordResult.Columns);
            // The fixed StepNumber of the source query, if any, carries over unchanged.
            var tempRecordQuery = new RecordItemQuery(tempTableSelect, column, step, sourceQuery.StepNumber, fields, new[] { sourceRecordResult });
            return (tempRecordQuery, tempTableSelect);
        }

        /// <summary>
        /// Collects, as a set, the record field ids used by any mapping of the given steps, in
        /// either direction.
        /// </summary>
        private static IReadOnlyCollection<string> GetRecordFieldIds(ProcessGraph graph, IEnumerable<int> steps)
        {
            if (graph == null)
                throw new ArgumentNullException(nameof(graph));
            if (steps == null)
                throw new ArgumentNullException(nameof(steps));

            var result = (from e in steps.Select(item => new {step = graph[item].Value, item})
                          from mapping in e.step.VariableMapping
                          select mapping.RecordFieldId)
                .ToHashSet();
            return result.AsReadOnly();
        }

        /// <summary>
        /// Orders by time, with step as a tie-breaker when a step expression is present.
        /// </summary>
        private static IEnumerable<SqlOrderBy> GetRecordItemQueryOrderBy(ISqlExpression time, ISqlExpression step = null)
        {
            var timeOrderBy = new SqlOrderBy(time);
            if (step == null)
                return new[] {timeOrderBy};

            var stepOrderBy = new SqlOrderBy(step);
            return new[] {timeOrderBy, stepOrderBy};
        }
        #endregion

        #region Primitive Structures
        /// <summary>
        /// Holds the inputs of one record query: the document, the resolved time dimension, the
        /// interval, the fields to select, the steps covered, and whether to force a step column
        /// and add ORDER BY. Fields and steps must each be non-empty.
        /// </summary>
        private sealed class RecordItemQueryParameters
        {
            public RecordItemQueryParameters(ObjectMetadata document, string timeFieldId, DateTimeRange interval, bool includeRightBorder,
                IEnumerable<string> fields, IEnumerable<int> steps, bool forceAddStep, bool addOrderBy)
            {
                if (document == null)
                    throw new ArgumentNullException(nameof(document));
                if (string.IsNullOrEmpty(timeFieldId))
                    throw new ArgumentNullException(nameof(timeFieldId));
                if (fields == null)
                    throw new ArgumentNullException(nameof(fields));
                if (steps == null)
                    throw new ArgumentNullException(nameof(steps));
                var fieldsList = fields.ToReadOnlyList();
                if (!fieldsList.Any())
                    throw new ArgumentException($"!{nameof(fieldsList)}.Any()", nameof(fields));
                var stepsList = steps.ToReadOnlyList();
                if (!stepsList.Any())
                    throw new ArgumentException($"!{nameof(stepsList)}.Any()", nameof(steps));

                Document = document;
                // The time field id is resolved to the document's dimension here, so a missing id
                // fails at construction.
                Time = document.Dimensions[timeFieldId];
                Interval = interval;
                IncludeRightBorder = includeRightBorder;
                Fields = fieldsList;
                Steps = stepsList;
                ForceAddStep = forceAddStep;
                AddOrderBy = addOrderBy;
            }

            public ObjectMetadata Document { get; }
            public DimensionMetadata Time { get; }
            public DateTimeRange Interval { get; }
            public bool IncludeRightBorder { get; }
            public IReadOnlyList<string> Fields { get; }
            public IReadOnlyList<int> Steps { get; }
            public bool ForceAddStep { get; }
            public bool AddOrderBy { get; }
        }

        /// <summary>
        /// A built record query together with the positions needed to read it: the time column,
        /// either a step column or a fixed step number, the field columns by dimension key, and the
        /// prerequisite queries to run first.
        /// </summary>
        private sealed class RecordItemQuery : IQuerySource<ISqlQuery>
        {
            public RecordItemQuery(ISqlQuery query, ExpressionIndex time, ExpressionIndex step, IEnumerable<KeyValuePair<string, ExpressionIndex>> fields = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
                : this(query, time, step, null, fields, queries)
            { }
            public RecordItemQuery(ISqlQuery query, ExpressionIndex time, int? stepNumber, IEnumerable<KeyValuePair<string, ExpressionIndex>> fields = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
                : this(query, time, null, stepNumber, fields, queries)
            { }
            public RecordItemQuery(ISqlQuery query, ExpressionIndex time, ExpressionIndex step, int? stepNumber, IEnumerable<KeyValuePair<string, ExpressionIndex>> fields = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            {
                if (query == null)
                    throw new ArgumentNullException(nameof(query));
                if (time == null)
                    throw new ArgumentNullException(nameof(time));
                // Exactly one of step and stepNumber must be given. ReadRecordItemQuery relies on
                // this rule to obtain each row's step.
                if (step != null && stepNumber != null)
                    throw new ArgumentException($"{nameof(step)} != null && {nameof(stepNumber)} != null", nameof(step));
                if (step == null && stepNumber == null)
                    throw new ArgumentException($"{nameof(step)} == null && {nameof(stepNumber)} == null", nameof(step));

                Time = time;
                Step = step;
                StepNumber = stepNumber;
                // Fields keep their given order, and a null fields argument gives an empty
                // dictionary.
                Fields = fields?.ToOrderedDictionary().AsReadOnly() ?? Sequence.EmptyReadOnlyDictionary<string, ExpressionIndex>();
                Query = query;
                Queries = queries.ToReadOnlyList();
            }

            public ExpressionIndex Time { get; }
            public ExpressionIndex Step { get; }
            public int? StepNumber { get; }
            public IReadOnlyDictionary<string, ExpressionIndex> Fields { get; }

            public ISqlQuery Query { get; }

            public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
        }

        /// <summary>
        /// Describes a temporary table to fill: the table, its columns in fill order, and the query
        /// whose rows fill them.
        /// </summary>
        private sealed class RecordItemResult : IQueryResult<ISqlQuery>
        {
            public RecordItemResult(SqlTable table, IEnumerable<SqlColumn> columns, IQuerySource<ISqlQuery> query)
            {
                Table = table ?? throw new ArgumentNullException(nameof(table));
                Columns = columns.ToReadOnlyList();
                Query = query ?? throw new ArgumentNullException(nameof(query));
            }

            public SqlTable Table { get; }
            public ReadOnlyCollection<SqlColumn> Columns { get; }
            public IQuerySource<ISqlQuery> Query { get; }
        }
        #endregion
        #endregion

        #endregion

        #region Utilities

        /// <summary>
        /// Takes the maximum length of the FullPath column from its metadata type, or 4000 when the
        /// type has no length.
        /// </summary>
        private static readonly int FullPathMaxLength = ProcessMetadata.FullPath.Type.Length ?? 4000;

        private IEnumerable<RecordItem> ReadRecordItemQuery(IConnectionContext connection, RecordItemQuery query)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            // The argument check runs at call time, while the prerequisite inserts and the select
            // run only on enumeration.
            return ReadItems();

            IEnumerable<RecordItem> ReadItems()
            {
                var commands = new SqlDropTableCollection();
                try
                {
                    // ExecuteInsert fills any temporary tables and collects the matching drop
                    // commands in commands.
                    connection.ExecuteInsert(query.Queries, commands);
                    using (var reader = connection.ExecuteReader(query.Query).WithLogging(Log))
                    {
                        while (reader.Read())
                        {
                            var time = reader.GetTypedDateTime(query.Time.Index);
                            // A fixed StepNumber takes precedence. Otherwise the step is read from
                            // the step column.
                            var step = query.StepNumber ?? reader.GetTypedInt(query.Step.Index);
                            // DBNull becomes null, and other values are read with the type kind of
                            // their dimension.
                            var values = query.Fields.Select(field => new
                                {
                                    field,
                                    value = reader.IsDBNull(field.Value.Index)
                                        ? null
                                        : reader.GetTypedValue(field.Value.Index, field.Value.Type.Kind)
                                })
                                .Select(e => Pair.Create(e.field.Key, e.value));
                            // Records built here carry a null key.
                            yield return RecordItem.Create(step, time, null, values);
                        }
                    }
                }
                finally
                {
                    // The finally block runs on normal completion, on an exception, and when the
                    // enumerator is disposed early, so the collected temporary tables are dropped
                    // in every case.
                    connection.ExecuteBatch(commands);
                }
            }
        }
        #endregion
    }
}
