/*
 * Reads process data from a project's deployed source database and shapes it into process items,
 * trellis-grouped chart items, and drill-down filter values. Each public reader method builds a
 * query with ProcessQueryBuilder from the reading parameters and then takes one of two paths. Item
 * reads go through Get and CommonSelect, which leave the connection and data reader open and hand
 * their disposal to a PagedEnumerable, so rows are read while the caller enumerates. Chart and
 * path reads go through GetTrellisItems, which runs any preparatory inserts, reads every row into
 * groups keyed by drill-down value, and drops the temporary tables before returning. The internal
 * static methods run drill-down result inserts on a caller-supplied connection and can read the
 * inserted rows back as filter values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Class for reading Process data.
    /// </summary>
    public sealed partial class ProcessReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessReader"/> class.
        /// </summary>
        /// <param name="project">Project object.</param>
        /// <param name="log">Log instance.</param>
        public ProcessReader(Project project, LogWriter log = null)
        {
            // Project is required because every query builder and connection below takes its
            // deploy connection and file path settings from it; log may stay null.
            if (project == null) throw new ArgumentNullException(nameof(project));

            Project = project;
            Log = log;
        }

        /// <summary>
        /// Gets project object.
        /// </summary>
        public Project Project { get; private set; }

        /// <summary>
        /// Gets log instance.
        /// </summary>
        public LogWriter Log { get; private set; }

        /// <summary>
        /// Gets a collection of process instances with steps.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A collection of process instances.</returns>
        public IEnumerable<ProcessInstanceItem> GetInstancesWithSteps(ProcessReaderParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // Get is called here without an explicit kind, so the query is built for
            // parameters.ItemKind; this check keeps that kind in line with the
            // SelectInstancesFromSteps selector passed below.
            if (parameters.ItemKind != ProcessItemKind.InstancesWithSteps)
                throw new ArgumentException($"Unsupported {nameof(ProcessReaderParameters.ItemKind)}: {parameters.ItemKind}. {ProcessItemKind.InstancesWithSteps} expected.", nameof(parameters));

            // The returned sequence is lazy: the database connection opened by CommonSelect stays
            // open until enumeration finishes or the enumerator is disposed.
            return Get(parameters, SelectInstancesFromSteps);
        }

        /// <summary>
        /// Gets a collection of process items.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A collection of process items.</returns>
        public IPagedEnumerable<ProcessItem> GetItems(ProcessReaderParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var itemKind = parameters.ItemKind;
            Func<ProcessReaderParameters, ProcessQuery, IPagedEnumerable<ProcessItem>> select;

            // Each supported kind maps to the selector that turns rows into that kind of item; any
            // other value fails before a query is built or a connection is opened.
            switch (itemKind)
            {
                case ProcessItemKind.Instances:
                    select = SelectInstances;
                    break;
                case ProcessItemKind.Steps:
                    select = SelectSteps;
                    break;
                case ProcessItemKind.InstancesWithSteps:
                    select = SelectInstancesFromSteps;
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported {nameof(ProcessReaderParameters.ItemKind)} = {itemKind}.");
            }

            // The kind is passed explicitly, but it equals parameters.ItemKind, so the query that
            // is built and the selector chosen always agree.
            return Get(parameters, select, itemKind);
        }

        /// <summary>
        /// Gets a sequence of swimlane items.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A sequence of swimlane items.</returns>
        public ReadOnlyCollection<TrellisItem<SwimlaneItem>> GetSwimlanePaths(ProcessReaderParameters parameters)
        {
            var builder = new ProcessQueryBuilder(Project, parameters);

            SwimlaneItem Getter(IDataReader reader, SwimlaneQuery query)
            {
                // The path column holds a serialized sequence, which ParseSequence turns into the
                // swimlane path.
                var path = reader.GetString(query.Path.Index).ParseSequence();
                var count = TypedReader.GetTypedInt(reader, query.Count.Index);
                // Each time statistic is read as nullable seconds and turned into a TimeSpan, with
                // null kept as null; for example 90.5 becomes 00:01:30.5. The statistic key is
                // paired with the result.
                var timeStatistics = query.TimeStatistics
                    .Select(statistic => new { statistic, seconds = TypedReader.GetTypedNullableFloat(reader, query.TimeStatistics[statistic.Key].Index) })
                    .Select(a => new { a.statistic, timeSpan = a.seconds.HasValue ? (TimeSpan?)TimeSpan.FromSeconds(a.seconds.Value) : (TimeSpan?)null })
                    .Select(a => Pair.Create(a.statistic.Key, a.timeSpan))
                    .ToList();

                return new SwimlaneItem(path, count, timeStatistics);
            }

            // The builder method is passed uncalled, so the query is built inside GetTrellisItems
            // after its parameter check.
            return GetTrellisItems(parameters, builder.BuildSwimlanePathQuery, Getter);
        }

        /// <summary>
        /// Gets a sequence of swimlane transition items.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A sequence of swimlane transition items.</returns>
        public ReadOnlyCollection<TrellisItem<SwimlaneTransitionItem>> GetSwimlaneTransitions(ProcessReaderParameters parameters)
        {
            var builder = new ProcessQueryBuilder(Project, parameters);

            SwimlaneTransitionItem Getter(IDataReader reader, SwimlaneTransitionQuery query)
            {
                var pathRead = reader.GetString(query.Path.Index);
                // Apart from the extra transition number column, each row is read the same way as
                // a swimlane path row.
                var transitionNumberRead = TypedReader.GetTypedInt(reader, query.TransitionNumber.Index);

                var path = pathRead.ParseSequence();
                var transitionNumber = transitionNumberRead;
                var count = TypedReader.GetTypedInt(reader, query.Count.Index);
                var timeStatistics = query.TimeStatistics
                    .Select(statistic => new { statistic, seconds = TypedReader.GetTypedNullableFloat(reader, query.TimeStatistics[statistic.Key].Index) })
                    .Select(a => new { a.statistic, timeSpan = a.seconds.HasValue ? (TimeSpan?)TimeSpan.FromSeconds(a.seconds.Value) : (TimeSpan?)null })
                    .Select(a => Pair.Create(a.statistic.Key, a.timeSpan))
                    .ToList();

                return new SwimlaneTransitionItem(path, transitionNumber, count, timeStatistics);
            }

            return GetTrellisItems(parameters, builder.BuildSwimlaneTransitionQuery, Getter);
        }

        /// <summary>
        /// Gets a sequence of process chart transition items.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A sequence of process chart transition items.</returns>
        public ReadOnlyCollection<TrellisItem<ProcessTransitionItem>> GetProcessChartTransitions(ProcessReaderParameters parameters)
        {
            var builder = new ProcessQueryBuilder(Project, parameters);

            ProcessTransitionItem Getter(IDataReader reader, ProcessChartQuery query)
            {
                // FromStep is read as a nullable int while ToStep must be present. Unlike the
                // swimlane readers, time statistics stay as raw nullable seconds rather than
                // TimeSpan values.
                var fromStep = TypedReader.GetTypedNullableInt(reader, query.FromStep.Index);
                var toStep = TypedReader.GetTypedInt(reader, query.ToStep.Index);
                var count = TypedReader.GetTypedInt(reader, query.Count.Index);
                var timeStatistics = query.TimeStatistics
                    .Select(statistic => Pair.Create(statistic.Key, TypedReader.GetTypedNullableFloat(reader, query.TimeStatistics[statistic.Key].Index)))
                    .ToList();

                return new ProcessTransitionItem(fromStep, toStep, count, timeStatistics);
            }

            return GetTrellisItems(parameters, builder.BuildProcessChartQuery, Getter);
        }

        /// <summary>
        /// Gets a sequence of process path grouping items.
        /// </summary>
        /// <param name="parameters">Reading parameters.</param>
        /// <returns>A sequence of process path grouping items.</returns>
        public ReadOnlyCollection<TrellisItem<ProcessPathGroupingItem>> GetFullPaths(ProcessReaderParameters parameters)
        {
            var builder = new ProcessQueryBuilder(Project, parameters);

            ProcessPathGroupingItem Getter(IDataReader reader, ProcessFullPathQuery query)
            {
                // Each row gives one full path string and the number of occurrences counted for
                // it.
                var pathRead = reader.GetString(query.FullPath.Index);
                var countRead = TypedReader.GetTypedInt(reader, query.Count.Index);

                var path = pathRead.ParseSequence();
                var count = countRead;

                return new ProcessPathGroupingItem(path, count);
            }

            return GetTrellisItems(parameters, builder.BuildProcessFullPathQuery, Getter);
        }

        /// <summary>
        /// Builds the query, opens a connection, runs any preparatory insert queries, then reads
        /// every result row into trellis groups by drill-down value. All rows are read before
        /// returning, so the connection is closed when this method ends.
        /// </summary>
        private ReadOnlyCollection<TrellisItem<TItem>> GetTrellisItems<TQuery, TItem>(ProcessReaderParameters parameters, Func<TQuery> buildQuery, Func<IDataReader, TQuery, TItem> getter)
            where TQuery : ProcessChartQuerySource
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var query = buildQuery();

            var trellisBuilder = new TrellisBuilder<TItem>();
            using (var connection = new DeployConnectionContext(parameters.SourceId.DeployInformation(), Project.DeployConnection, Project.FilePathSettings, Log))
            {
                var dropTables = new SqlDropTableCollection();
                try
                {
                    // Preparatory queries fill temporary tables that the main query reads from.
                    // ExecuteInsert records those tables in dropTables so the finally block can
                    // remove them.
                    if (query.Queries.Any())
                    {
                        var filters = new ExternalQueryFilters();
                        QueryExecution.ExecuteInsert(connection, query.Queries, dropTables, filters);
                    }

                    using (var reader = QueryExecution.ExecuteReader(connection, query.Query))
                    {
                        while (reader.Read())
                        {
                            // The drill-down and translation columns are optional. When the
                            // translation is missing or null, the drill-down value serves as its
                            // label; for example, drill-down 5 with no translation column gives
                            // translation 5.
                            var drillDown = query.DrillDown == null
                                ? null
                                : reader.GetTypedNullableValue(query.DrillDown);
                            var translationValue = query.Translation == null
                                ? null
                                : reader.GetTypedNullableValue(query.Translation);
                            var translation = translationValue ?? drillDown;
                            var item = getter(reader, query);
                            // Rows whose drill-down value is null, including every row when the
                            // query has no drill-down, go into one shared null-key group.
                            trellisBuilder.AddItem(drillDown, translation, item);
                        }
                    }
                }
                finally
                {
                    // Runs in finally and inside the using block, so the temporary tables are
                    // dropped on the still-open connection even when the insert or the read
                    // throws.
                    QueryExecution.ExecuteBatch(connection, dropTables);
                }
            }

            return trellisBuilder.GetTrellisCollection();
        }

        /// <summary>
        /// An explicit itemKind overrides parameters.ItemKind for building the query, while the
        /// selector still receives the original parameters.
        /// </summary>
        private IPagedEnumerable<T> Get<T>(ProcessReaderParameters parameters, Func<ProcessReaderParameters, ProcessQuery, IPagedEnumerable<T>> selector, ProcessItemKind? itemKind = null)
            where T : ProcessItem
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            var builder = new ProcessQueryBuilder(Project, parameters);
            var kind = itemKind ?? parameters.ItemKind;
            var query = builder.Build(kind);

            // A null query means the parameters cannot produce results. A marker is logged and an
            // empty paged sequence is returned without opening a connection.
            if (query == null)
            {
                Log?.Print("/* <There are no results for a specified parameters> */");
                return QueryPaginator.Empty<T>();
            }

            return selector(parameters, query);
        }

        /// <summary>
        /// On success, this method does not close the connection or the reader it opens. Their
        /// disposal goes with the items into a PagedEnumerable and runs when enumeration ends. If
        /// anything throws before that hand-over, the catch closes them and rethrows.
        /// </summary>
        private static IPagedEnumerable<T> CommonSelect<T>(ProcessReaderParameters parameters, Project project, IQuerySource<ISqlQuery> query, Func<IDataReader, IEnumerable<T>> selector, LogWriter log = null)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (query == null) throw new ArgumentNullException(nameof(query));
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            DeployConnectionContext connection = null;
            IDataReader reader = null;

            // Captures the outer locals. If the connection constructor threw, there is nothing to
            // close. The reader is disposed before the connection it depends on.
            void CloseConnection()
            {
                if (connection == null) return;
                reader?.Dispose();
                connection.Dispose();
            }

            try
            {
                var di = parameters.SourceId.DeployInformation();
                connection = new DeployConnectionContext(di, project.DeployConnection, project.FilePathSettings, log);
                reader = QueryExecution.ExecuteReader(connection, query.Query);
                var items = selector(reader);
                // From here on, closing is tied to enumeration of the returned sequence rather
                // than to this method's scope.
                var disposable = Disposable.Create(CloseConnection);
                return Wrap(items, disposable);
            }
            catch
            {
                CloseConnection();
                throw;
            }
        }

        /// <summary>
        /// Adapts a paged sequence and disposes an attached resource, such as a connection with its
        /// reader, once iteration over it ends.
        /// </summary>
        [Serializable]
        private sealed class PagedEnumerable<T> : IPagedEnumerable<T>
        {
            public PagedEnumerable(IPagedEnumerable<T> items, IDisposable resource)
            {
                if (items == null) throw new ArgumentNullException(nameof(items));

                Items = items;
                Resource = resource;
            }

            private IPagedEnumerable<T> Items { get; set; }

            private IDisposable Resource { get; set; }

            /// <summary>
            /// The total count comes straight from the wrapped sequence and does not enumerate it.
            /// </summary>
            public int? TotalCount => Items.TotalCount;

            /// <summary>
            /// This is an iterator, so the finally runs when the loop completes, when it throws, or
            /// when a caller disposes the enumerator early, for example on a break out of a
            /// foreach.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                try
                {
                    foreach (var item in Items)
                    {
                        yield return item;
                    }
                }
                finally
                {
                    Resource?.Dispose();
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Collects items into TrellisItem groups keyed by drill-down value, and keeps a separate
        /// group, created up front, for items with a null key.
        /// </summary>
        private sealed class TrellisBuilder<T>
        {
            public TrellisBuilder()
            {
                Items = new Dictionary<object, TrellisItem<T>>();
                NullKeyItems = new TrellisItem<T>(null, null);
            }

            private Dictionary<object, TrellisItem<T>> Items { get; }

            private TrellisItem<T> NullKeyItems { get; }

            public void AddItem(object drilldown, object translation, T item)
            {
                // Null items are rejected, so every group holds only items returned by a getter.
                if (item == null) throw new ArgumentNullException(nameof(item));

                var trellis = GetTrellis(drilldown, translation);
                trellis.Items.Add(item);
            }

            private TrellisItem<T> GetTrellis(object drilldown, object translation)
            {
                // A Dictionary cannot take a null key, so null drill-downs are routed to the
                // dedicated group.
                if (drilldown == null) return NullKeyItems;

                // ReSharper disable once InvertIf
                if (!Items.TryGetValue(drilldown, out var item))
                {
                    item = new TrellisItem<T>(drilldown, translation);
                    Items.Add(drilldown, item);
                }

                return item;
            }

            public ReadOnlyCollection<TrellisItem<T>> GetTrellisCollection()
            {
                // The null-key group appears, last, only when at least one item landed in it, so
                // an all-keyed result has no empty extra group.
                return NullKeyItems.Items.Any()
                    ? Items.Values.Append(NullKeyItems).ToReadOnlyList()
                    : Items.Values.ToReadOnlyList();
            }
        }

        #region Selects

        private IPagedEnumerable<ProcessStepItem> SelectSteps(ProcessReaderParameters parameters, ProcessQuery query)
        {
            // Step rows are turned into items by ProcessStepItem.Factory through the query's own
            // Read method.
            return CommonSelect(parameters, Project, query, reader => query.Read(reader, ProcessStepItem.Factory), Log);
        }

        private IPagedEnumerable<ProcessInstanceItem> SelectInstances(ProcessReaderParameters parameters, ProcessQuery query)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (query == null) throw new ArgumentNullException(nameof(query));

            return CommonSelect(parameters, Project, query, reader => query.Read(reader, ProcessInstanceItem.Factory), Log);
        }

        /// <summary>
        /// Unlike SelectInstances, this builds instances from step rows, grouping them per instance
        /// and passing each group through the process graph.
        /// </summary>
        private IPagedEnumerable<ProcessInstanceItem> SelectInstancesFromSteps(ProcessReaderParameters parameters, ProcessQuery query)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (query == null) throw new ArgumentNullException(nameof(query));

            return CommonSelect(parameters, Project, query, Getter, Log);

            // Runs when CommonSelect passes it the open reader. It looks up the process by
            // parameters.ObjectId and builds its graph once per call. SequenceGroup splits the
            // step rows by InstanceId, and graph.BuildInstance turns each group into an instance.
            IEnumerable<ProcessInstanceItem> Getter(IDataReader reader)
            {
                var process = Project.Processes[parameters.ObjectId];
                var graph = ProcessGraph.Create(process);
                var withSteps = parameters.ItemKind == ProcessItemKind.InstancesWithSteps;
                return query.ReadSteps(reader)
                    .SequenceGroup(item => item.InstanceId)
                    .Select(sequence => graph.BuildInstance(sequence, withSteps)); // Each sequence represents one instance
            }
        }

        #endregion

        /// <summary>
        /// A source that is already paged is reused as is; otherwise AsPaged adapts it. Either way,
        /// the result is wrapped so that the optional resource is disposed after enumeration.
        /// </summary>
        private static IPagedEnumerable<T> Wrap<T>(IEnumerable<T> source, IDisposable resource = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            var paginated = source as IPagedEnumerable<T> ?? source.AsPaged();
            return new PagedEnumerable<T>(paginated, resource);
        }

        /// <summary>
        /// Executes insert for Process Drilldown results to build Filter value list.
        /// </summary>
        /// <param name="project">Project object.</param>
        /// <param name="results">Process Drilldown results. Key - Process Filter Key (Process Id, Step) , Value - result query.</param>
        /// <param name="connection">Connection conetxt.</param>
        /// <param name="dropTables">Drop Tables list.</param>
        /// <param name="hasExternalResults">Query has any external results.</param>
        /// <returns>Filter values grouped by filter key (Process Id, Step).</returns>
        internal static IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> FillProcessDrillDownsResultTable(
            Project project, 
            IEnumerable<KeyValuePair<ProcessFilterKey, ProcessValueResult>> results, 
            DeployConnectionContext connection, 
            ICollection<SqlDropTable> dropTables, 
            bool hasExternalResults = false)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (results == null) throw new ArgumentNullException(nameof(results));

            // Runs the insert for each key and result pair. Entries whose values stay null, which
            // happens whenever hasExternalResults is false because then nothing reads the rows
            // back, are left out of the dictionary.
            return results
                .Select(item => new { item, result = FillProcessDrillDownsResultTable(project, item.Key, item.Value, connection, dropTables, hasExternalResults) })
                .Where(a => a.result != null)
                .Select(a => Pair.Create(a.item.Key, a.result))
                .ToDictionary();
        }

        private static ProcessFilterValues FillProcessDrillDownsResultTable(Project project, ProcessFilterKey key, ProcessValueResult result, DeployConnectionContext connection, ICollection<SqlDropTable> dropTables, bool hasExternalResults = false)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (result == null) throw new ArgumentNullException(nameof(result));

            // Stays null unless the completion callback below fires for this exact result.
            ProcessFilterValues values = null;
            // The callback is registered only when hasExternalResults is true. Without it, the
            // insert still runs and its tables are recorded, but no values are read back and null
            // is returned.
            Action<IQueryResult<ISqlQuery>> queryCompleted = hasExternalResults ? Completed : (Action<IQueryResult<ISqlQuery>>)null;

            void Completed(IQueryResult<ISqlQuery> item)
            {
                // This is a reference comparison, so values are read only when completion is
                // reported for this result object, not for other queries run by the same insert.
                if (item == result)
                {
                    values = ReadProcessDrillDownsResultValues(project, key, result, connection);
                }
            }

            // The stopwatch scope covers just the insert, including any read done from the
            // completion callback during it.
            using (connection.Log.StartStopwatch("Executing Process query"))
            {
                var filters = new ExternalQueryFilters();
                // Created tables are added to the caller's dropTables, and the caller is
                // responsible for dropping them on its connection.
                QueryExecution.ExecuteInsert(connection, result, dropTables, filters, null, null, queryCompleted);
            }

            return values;
        }

        /// <summary>
        /// Reads the rows inserted for a drill-down result into a ProcessFilterValues built from
        /// the process keys, the result's property keys and its drill-down keys.
        /// </summary>
        private static ProcessFilterValues ReadProcessDrillDownsResultValues(Project project, ProcessFilterKey key, ProcessValueResult result, IConnectionContext connection)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (result == null) throw new ArgumentNullException(nameof(result));

            var process = project.Processes[key.ProcessId];
            var keys = ProcessValueQueryBuilder.GetKeys(process);
            var values = new ProcessFilterValues(key, keys, result.Properties.Keys, result.DrillDowns.Keys.Select(item => item.Key));

            var select = QueryExecution.GetSelect(result);
            using (var reader = QueryExecution.ExecuteReaderWithDefaultLogging(connection, select))
            {
                // This buffer is reused for every row. It stays correct because each row's values
                // are copied into new arrays before the next read overwrites it.
                var keyValues = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(keyValues);

                    // Column order is fixed: property values come first, then drill-down values.
                    // For example, with 2 properties and 1 drill-down, row [a, b, c] becomes
                    // properties [a, b] and drill-downs [c]. Any extra columns are ignored.
                    var propertyKeyValues = new object[values.Properties.Count];
                    Array.Copy(keyValues, propertyKeyValues, propertyKeyValues.Length);

                    var drillDownKeyValues = new object[values.DrillDowns.Count];
                    Array.Copy(keyValues, propertyKeyValues.Length, drillDownKeyValues, 0, drillDownKeyValues.Length);

                    var row = new ProcessFilterRow(propertyKeyValues, drillDownKeyValues);
                    values.Rows.Add(row);
                }
            }

            return values;
        }
    }
}
