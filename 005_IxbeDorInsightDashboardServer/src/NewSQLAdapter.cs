/*
 * Builds and runs data-load work for a job. The constructor picks the adapter thread count and
 * truncates the job end date to the minute. It then turns each document the config selects into
 * tasks on executors, grouped in ExecutionContainers: each execution plan gets its own container,
 * while standalone records, dynamic translation tables, metrics and processes share one container
 * whose id is Guid.Empty. Execute walks the containers in list order. For each one it opens an
 * engine session and a data-load session, runs the executors in sequence, writes step rows to the
 * ProcessingMetadata table, and notifies and closes afterwards. Static helpers insert or update
 * those metadata rows by RowId and log a warning instead of throwing when a write fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.StateEngine;
using IxbeDor.Insight.Storage;
using Ixbedor.Insight.DocumentServiceClient;
using log4net;
using InfoContainer = IxbeDor.Insight.Storage.InfoContainer;

namespace IxbeDor.Insight.DashboardServer
{
    public class NewSQLAdapter
    {
        #region Variables

        /// <summary>
        /// Job settings as passed in. The constructor rewrites their EndDate, and EventIds when
        /// ProcessAllEvents is set, before any container receives its settings.Clone().
        /// </summary>
        private readonly JobSettings _settings;
        private readonly SQLConfig _config;
        /// <summary>
        /// Execute replaces this for every container, so State returns the session of the container
        /// that is running or ran last.
        /// </summary>
        private EngineSession _session;
        /// <summary>
        /// Execute replaces this with fresh statistics for every container, so the summary logged
        /// after a container covers only that container.
        /// </summary>
        private EngineStatistics _statistics;
        private readonly IReadDocumentStorage _repository;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(NewSQLAdapter));
        /// <summary>
        /// Stays 0 when the solution's thread mode is neither FixedThreadCount nor Auto.
        /// </summary>
        private readonly int _maxAdapterThreadsCount;
        /// <summary>
        /// List order is execution order: Execute runs containers one after another in the order
        /// the constructor added them.
        /// </summary>
        private readonly List<ExecutionContainer> _containers = new List<ExecutionContainer>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets an amount of adapter threads that should be used.
        /// </summary>
        public int MaxAdapterThreadsCount => _maxAdapterThreadsCount;

        /// <summary>
        /// Gets sql config document.
        /// </summary>
        public SQLConfig Config => _config;

        /// <summary>
        /// Get current state
        /// </summary>
        public EngineSession State => _session;

        /// <summary>
        /// Gets or sets statistic
        /// </summary>
        public EngineStatistics Statistics
        {
            get { return _statistics; }
            set { _statistics = value; }
        }

        /// <summary>
        /// Gets list of executers
        /// </summary>
        public List<ExecutionContainer> Containers => _containers;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Job settings.</param>
        /// <param name="config">SQLConfig.</param>
        /// <param name="repository">Solution repository.</param>
        public NewSQLAdapter(JobSettings settings, SQLConfig config, IReadDocumentStorage repository)
        {
            _settings = settings;
            _repository = repository;
            try
            {
                // The solution configuration is read only to choose the thread count; Execute
                // receives its own SolutionConfiguration argument.
                var solutionConfiguration = _repository.LoadOrCreateDocument<SolutionConfiguration>();
                // FixedThreadCount uses the configured number. Auto uses
                // Environment.ProcessorCount, the logical processor count, so a 4-core machine
                // with two hardware threads per core gets 8.
                switch (solutionConfiguration.Configuration.EDataLoadThreadsMode)
                {
                    case EDataLoadThreadsMode.FixedThreadCount:
                        {
                            _maxAdapterThreadsCount = solutionConfiguration.Configuration.MaxAdapterThreadsCount;
                            break;
                        }
                    case EDataLoadThreadsMode.Auto:
                        {
                            _maxAdapterThreadsCount = Environment.ProcessorCount;
                            break;
                        }
                    default:
                        _maxAdapterThreadsCount = 0;
                        break;
                }

                _config = config;
                // DateTime.MinValue marks an unset end date and is replaced by the current local
                // time. Both branches drop seconds and fractions, so 14:37:52.418 becomes
                // 14:37:00.
                if (settings.EndDate == DateTime.MinValue)
                {
                    var now = DateTime.Now;
                    settings.EndDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                }
                else
                {
                    var before = settings.EndDate;
                    settings.EndDate = new DateTime(before.Year, before.Month, before.Day, before.Hour, before.Minute, 0);
                }

                // EventIds is overwritten with the ids of every stored execution plan. Only when
                // no plan exists does it fall back to the ids of config documents whose Category
                // is "Record".
                if (settings.ProcessAllEvents)
                {
                    var plans = Config.Repository.GetAllDocuments<ExecutionPlan>();
                    settings.EventIds = plans.Length > 0 ? plans.Select(plan => plan.Id).ToList() :
                        config.Documents.Values.ToList().Where(descriptor => descriptor.Category == "Record").Select(plan => plan.Id).ToList();
                }

                // Each selected document is classified by runtime type. The branches are tested in
                // order, so a document matching an earlier cast never reaches a later branch.
                // Documents matching none of them, such as static translation tables or standard
                // metrics, are ignored.
                foreach (var documentDescriptor in _config.GetDocuments(settings))
                {
                    var storedDocument = Config.Repository.LoadDocument(documentDescriptor.Id, documentDescriptor.Name);
                    var plan = storedDocument as ExecutionPlan;
                    var doc = storedDocument as RecordDocument;
                    var tableDoc = storedDocument as TranslationTable;
                    var metric = storedDocument as Metric;
                    var metricPool = storedDocument as MetricPool;
                    var process = storedDocument as global::IxbeDor.Insight.DataDefs.Process.Process;
                    if (plan != null)
                    {
                        // A plan gets its own container keyed by its id, holding a settings clone
                        // that ProcessExecutionPlan then adjusts with the plan's scheduling.
                        var container = new ExecutionContainer(plan.Id, settings.Clone());

                        container.ExecutionPlan = plan;
                        _containers.Add(container);
                        ProcessExecutionPlan(plan, container);
                    }
                    else if (doc != null)
                    {
                        // Every standalone record adds a new DataloadRunner to the shared
                        // Guid.Empty container, holding just this record's task.
                        var container = GetContainer(settings, _containers);
                        DataloadRunner runner = new DataloadRunner(settings, _config, this);
                        container.Executers.Add(runner);

                        var recordDoc = _repository.LoadDocument<RecordDocument>(doc.Id, doc.Name).DeepClone<RecordDocument>();
                        // The clone's links come back without their documents; they are wired to the loaded ones.
                        foreach (var info in Storage.Repository.DirectDocumentStorage.GetDocumentBuilder(recordDoc).GetReference(recordDoc, Config.Repository).Where(r => r != null && !r.IsEasy))
                            info.Reference.Document = Config.Repository.LoadDocument(info.Reference.Id, info.Reference.Name);
                        // The record's own base connection is passed in, so
                        // GetContainerForEventExecution replaces its connection only when the job
                        // settings carry a Connection.
                        var dataSource = recordDoc.DBMapping.GetBaseConnection();
                        GetContainerForEventExecution(recordDoc, container, dataSource, runner).Document = recordDoc;
                    }
                    else if (tableDoc != null && tableDoc.TableKind == ETranslationTableKind.Dynamic)
                    {
                        var container = GetContainer(settings, _containers);
                        DataloadRunner runner = new DataloadRunner(settings, _config, this);
                        container.Executers.Add(runner);
                        var dataSource = tableDoc.DBMapping.GetBaseConnection();
                        GetContainerForEventExecution(tableDoc, container, dataSource, runner);
                    }
                    else if (metric != null && !(storedDocument is StandardMetric) || metricPool != null)
                    {
                        var container = GetContainer(settings, _containers);
                        var exec = metric is ProcessMetric ? (IExecutor)new DataloadRunner(settings, _config, this) : new DataloadRunner(settings, _config, this);
                        container.Executers.Add(exec);
                        GetContainerForMetricExecution(container, storedDocument, exec);

                    }
                    else if (process != null)
                    {
                        // All standalone processes share one ProcessExecutor. GetExecuter returns
                        // the existing one after the first process, so each later process only
                        // adds a task to it.
                        var container = GetContainer(settings, _containers);
                        var exec = (ProcessExecutor)container.GetExecuter<ProcessExecutor>();
                        if (exec == null)
                        {
                            exec = new ProcessExecutor(settings, _config, this);
                            container.Executers.Add(exec);
                        }
                        GetContainerForProcessExecution(container, process, exec);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup, including a repository load, surfaces as a
                // ServerException with the original as inner exception.
                throw new ServerException("Can`t initialize record executor", ex);
            }
        }

        /// <summary>
        /// Queues a task for the process covering the container's current StartDate to EndDate and
        /// returns it.
        /// </summary>
        private Task GetContainerForProcessExecution(ExecutionContainer container, IxbeDor.Insight.DataDefs.Process.Process process, ProcessExecutor exec)
        {
            var from = container.Settings.StartDate;
            var to = container.Settings.EndDate;
            var task = new global::IxbeDor.Insight.Storage.Task(process.Id) { TimeInterval = new Pair<DateTime, DateTime>(from, to), Process = process };
            exec.Tasks.Add(task);
            return task;
        }


        /// <summary>
        /// Start defaults to the container's StartDate. A history value is looked up only when
        /// UseHistoryDate is on and ProcessExecutionPlan has not already fixed the start from the
        /// plan's shift. Scheduling is null for standalone metrics.
        /// </summary>
        private void GetContainerForMetricExecution(ExecutionContainer container, IIdentifiable definition, IExecutor exec, Scheduling scheduling = null)
        {
            var task = new global::IxbeDor.Insight.Storage.Task(definition.Id);
            var settings = container.Settings;
            var from = settings.StartDate;
            if (!container.StartDateAllreadySet && settings.UseHistoryDate)
                from = _config.GetHistoryValue(definition.Id, settings.EndDate, scheduling);

            var to = settings.EndDate;
            task.TimeInterval = new Pair<DateTime, DateTime>(from, to);
            task.Document = definition;
            exec.Tasks.Add(task);
        }

        /// <summary>
        /// The shared container is created on the first call and found by its Guid.Empty id
        /// afterwards. It is added to the _containers field, the same list every caller passes in.
        /// </summary>
        private ExecutionContainer GetContainer(JobSettings settings, List<ExecutionContainer> executionContainers)
        {
            var container = executionContainers.Find(cont => cont.ID == Guid.Empty);
            if (container == null)
            {
                container = new ExecutionContainer(Guid.Empty, settings.Clone());
                _containers.Add(container);
            }
            return container;
        }

        /// <summary>
        /// Fills a plan's container in a fixed order: a begin message, executors for the steps,
        /// then an end message that reports the final EndDate.
        /// </summary>
        private void ProcessExecutionPlan(ExecutionPlan plan, ExecutionContainer container)
        {
            container.Executers.Add(new MessageExecutor(new LogItem(EMessageLevel.Message, string.Format(Resource.BeginExecuteExecutionPlan, plan.Name)), container.Settings, _config, this));
            container.KeepDate = plan.Scheduling.KeepDate;
            container.SaveLastEventTimeAsFrom = plan.Scheduling.SaveLastEventTimeAsFrom;
            // With UseHistoryDate, the start comes from the stored history value for this plan,
            // measured against the end date.
            if (container.Settings.UseHistoryDate)
                container.Settings.StartDate = _config.GetHistoryValue(plan.Id, container.Settings.EndDate, plan.Scheduling);
            // Clamps the start to SqlDateTime.MinValue (1753-01-01) so it fits SQL datetime. An
            // unset DateTime.MinValue, year 1, becomes 1753-01-01, while later dates are kept.
            container.Settings.StartDate = new DateTime(Math.Max(container.Settings.StartDate.Ticks, SqlDateTime.MinValue.Value.Ticks));
            // Scheduling reshapes the interval only when the job did not define it explicitly.
            if (!container.Settings.DateIntervalIsDefined && plan.Scheduling != null)
            {
                // CurrentTime rounds the end by the plan's RoundToDate. Future replaces it with
                // DateTimeInterval.InfinityTo.
                if (plan.Scheduling.ToDateOption == EToDateOption.CurrentTime)
                    container.Settings.EndDate = container.Settings.EndDate.RoundTo(plan.Scheduling.RoundToDate);
                if (plan.Scheduling.ToDateOption == EToDateOption.Future)
                    container.Settings.EndDate = DateTimeInterval.InfinityTo;

                // The start is derived backwards from the end, passing the shift negated: a
                // ShiftToDateValue of 3 is sent as -3. The flag stops
                // GetContainerForMetricExecution from overwriting this start with a history value.
                if (!plan.Scheduling.UseFromDateAsUsual)
                {
                    container.Settings.StartDate = container.Settings.EndDate.GetPeriodEndByPeriodStart(plan.Scheduling.ShiftToDateType, -1 * plan.Scheduling.ShiftToDateValue);
                    container.StartDateAllreadySet = true;
                }
            }
            // Drops executors that ended up with no tasks. Only the on-demand, post-aggregate,
            // metric and delete paths use it; other step executors are added even when empty.
            Action<IExecutor> addExecutor = item =>
            {
                if (item.Tasks.Any())
                    container.Executers.Add(item);
            };
            // Restarting at a named step: steps before it only contribute on-demand loads of
            // records not stored to the database. Once the name matches, stepName stays set and
            // every later step is handled normally. If no step matches, every step takes the
            // on-demand path.
            string stepName = null;
            foreach (var step in plan.Steps)
            {
                if (!string.IsNullOrEmpty(container.Settings.StepName))
                {
                    if (string.IsNullOrEmpty(stepName) && step.Name == container.Settings.StepName)
                    {
                        stepName = step.Name;
                    }
                    if (string.IsNullOrEmpty(stepName))
                    {
                        // This runs before the Active check, so inactive steps before the restart
                        // point still contribute on-demand records.
                        AddOnDemandRecordDocument(plan, container, step, addExecutor);
                        continue;
                    }
                }

                // check if step is active
                if (!step.Active)
                {
                    // An inactive step leaves only a log message in the executor sequence.
                    container.Executers.Add(new MessageExecutor(new LogItem(EMessageLevel.Message, $"Step {step.Name} is not active"), container.Settings, _config, this));
                    continue;
                }

                var stepExecutionPlan = step as ExecutionPlanStep;
                if (stepExecutionPlan != null)
                {
                    // Nested plan steps are expanded inline into this same container rather than
                    // getting a container of their own.
                    AddInnerExecutionPlan(container, stepExecutionPlan, addExecutor);
                }
                else
                {
                    AddExecutionStep(plan, container, step, addExecutor);
                }
            }
            container.Executers.Add(new MessageExecutor(new LogItem(EMessageLevel.Message, string.Format(Resource.EndExecuteExecutionPlan, plan.Name, container.Settings.EndDate)), container.Settings, _config, this));
        }

        /// <summary>
        /// Expands a referenced plan's steps into the outer container and recurses through further
        /// nested plans. If the plan cannot be loaded, nothing is added. Inner steps get neither
        /// begin/end messages nor StepName filtering, and they use the container's already-adjusted
        /// settings.
        /// </summary>
        private void AddInnerExecutionPlan(ExecutionContainer container, ExecutionPlanStep planStep, Action<IExecutor> addExecutor)
        {
            ExecutionPlan innerPlan;
            if (Config.Repository.TryLoadDocument(planStep.PlanId, planStep.PlanName, out innerPlan))
            {
                foreach (var step in innerPlan.Steps)
                {
                    if (!step.Active)
                    {
                        container.Executers.Add(new MessageExecutor(new LogItem(EMessageLevel.Message, $"Step {step.Name} is not active"), container.Settings, _config, this));
                        continue;
                    }

                    var stepExecutionPlan = step as ExecutionPlanStep;
                    if (stepExecutionPlan != null)
                    {
                        AddInnerExecutionPlan(container, stepExecutionPlan, addExecutor);
                    }
                    else
                    {
                        // The inner plan, not the outer one, is passed on, so its Scheduling
                        // drives metric history dates and external-program steps.
                        AddExecutionStep(innerPlan, container, step, addExecutor);
                    }
                }
            }
        }

        /// <summary>
        /// Only event steps are considered. Records with StoreDataToDatabase set are skipped, and
        /// the runner goes through addExecutor, so it is dropped when no record qualifies.
        /// </summary>
        private void AddOnDemandRecordDocument(ExecutionPlan plan, ExecutionContainer container, ExecutionStep step, Action<IExecutor> addExecutor)
        {
            if (step is EventExecutionStep)
            {
                DataloadRunner dataloadRunner = new DataloadRunner(container.Settings,_config, this, step);
                foreach (var eventName in ((EventExecutionStep)step).Events)
                {
                    RecordDocument realEvent;
                    if (!_repository.TryLoadDocument(eventName.Id, eventName.Name, out realEvent))
                        continue;
                    DataSource dataSource = null;
                    // Connection resolution: a known ConnectionId picks that configured source,
                    // and an empty id means the record's own base connection. Any other id leaves
                    // null, which GetContainerForEventExecution treats as no override.
                    if (Config.Connections.ContainsKey(eventName.ConnectionId))
                        dataSource = Config.Connections[eventName.ConnectionId];
                    if (eventName.ConnectionId.Equals(Guid.Empty))
                        dataSource = realEvent.DBMapping.GetBaseConnection();
                    if (!realEvent.StoreDataToDatabase)
                    {
                        GetContainerForEventExecution(realEvent, container, dataSource, dataloadRunner).Document = realEvent;
                    }
                }
                addExecutor(dataloadRunner);
            }
        }

        /// <summary>
        /// Dispatches on the step's runtime type, and the first match returns. PostAggregateStep is
        /// tested before MetricExecutionStep, and its Metrics are read through a
        /// MetricExecutionStep cast. An unrecognised step type adds nothing.
        /// </summary>
        private void AddExecutionStep(ExecutionPlan plan, ExecutionContainer container, ExecutionStep step, Action<IExecutor> addExecutor)
        {
            if (step is EventExecutionStep)
            {
                DataloadRunner runner = new DataloadRunner(container.Settings, _config, this, step);
                // Records that fail to load are skipped, but the runner is still added even if no
                // task was queued.
                foreach (var eventName in ((EventExecutionStep)step).Events)
                {
                    RecordDocument realEvent;
                    if (!_repository.TryLoadDocument(eventName.Id, eventName.Name, out realEvent))
                        continue;
                    DataSource dataSource = null;
                    if (Config.Connections.ContainsKey(eventName.ConnectionId))
                        dataSource = Config.Connections[eventName.ConnectionId];
                    if (eventName.ConnectionId.Equals(Guid.Empty))
                        dataSource = realEvent.DBMapping.GetBaseConnection();
                    GetContainerForEventExecution(realEvent, container, dataSource, runner).Document = realEvent;
                }
                container.Executers.Add(runner);
                return;
            }
            if (step is QueryExecutionStep)
            {
                var exec = new QueryStepExecutor((QueryExecutionStep)step, container.Settings, _config, this);
                container.Executers.Add(exec);
                return;
            }
            if (step is CodeExecutionStep)
            {
                var exec = new CodeStepExecutor((CodeExecutionStep)step, container.Settings, _config, this);
                container.Executers.Add(exec);
                return;
            }
            if (step is RunExternalProgramStep)
            {
                var exec = new RunExternalProgramStepExecutor((RunExternalProgramStep)step, container.Settings, _config, this, plan);
                container.Executers.Add(exec);
                return;
            }
            if (step is RunFileParserJobStep)
            {
                var fileParserStep = (RunFileParserJobStep)step;
                var exec = new RunFileParserJobStepExecutor(fileParserStep, container.Settings, _config, this);
                // Each batch tuple becomes a task: Item1 is used as the task id and reference id,
                // and Item2 as the event and reference name.
                exec.Tasks.AddRange(fileParserStep.Batches.Select(reference => new global::IxbeDor.Insight.Storage.Task(reference.Item1) { EventName = reference.Item2, Reference = new ExecutionStepDocumentReference { Id = reference.Item1, Name = reference.Item2 } }));
                container.Executers.Add(exec);
                return;
            }
            if (step is RunFtpDownloaderTaskStep)
            {
                var taskStep = (RunFtpDownloaderTaskStep)step;
                var exec = new RunFtpDownloaderTaskStepExecutor(taskStep, plan, container.Settings, _config, this);
                exec.Tasks.AddRange(taskStep.Tasks.Select(reference => new global::IxbeDor.Insight.Storage.Task(reference.Item1) { EventName = reference.Item2, Reference = new ExecutionStepDocumentReference { Id = reference.Item1, Name = reference.Item2 } }));
                container.Executers.Add(exec);
                return;
            }
            if (step is TranslationTableExecutionStep)
            {
                DataloadRunner runner = new DataloadRunner(container.Settings, _config, this, step);
                // Only dynamic tables that load successfully get tasks. The runner itself is added
                // regardless.
                foreach (var translationRef in (step as TranslationTableExecutionStep).TranslationTables)
                {
                    TranslationTable table;
                    if (_repository.TryLoadDocument(translationRef.Id, translationRef.Name, out table) &&
                        table.TableKind == ETranslationTableKind.Dynamic)
                    {
                        DataSource dataSource = null;
                        if (Config.Connections.ContainsKey(translationRef.ConnectionId))
                            dataSource = Config.Connections[translationRef.ConnectionId];
                        // An empty connection id means the table's own base connection, as in
                        // the record branch.
                        if (translationRef.ConnectionId.Equals(Guid.Empty))
                            dataSource = table.DBMapping.GetBaseConnection();
                        GetContainerForEventExecution(table, container, dataSource, runner);
                    }
                }
                container.Executers.Add(runner);
                return;
            }
            if (step is PostAggregateStep)
            {
                PostAggregateExecutor exec = new PostAggregateExecutor(container.Settings, _config, this, step);
                // Metrics that cannot be loaded are skipped, and the executor is dropped by
                // addExecutor when none remain.
                foreach (var metricRef in ((MetricExecutionStep)step).Metrics)
                {
                    IIdentifiable metric;
                    if (Config.Repository.TryLoadDocument(metricRef.Id, metricRef.Name, out metric))
                    {
                        GetContainerForMetricExecution(container, metric, exec, plan.Scheduling);
                    }
                }
                addExecutor.Invoke(exec);
                return;
            }
            if (step is MetricExecutionStep)
            {
                // Metrics are split in two: ProcessMetric tasks go to simpleMetricExec and all
                // others to metricExec. metricExec is offered first, so ordinary metrics run
                // before process metrics, and an empty half is dropped.
                IExecutor metricExec = new DataloadRunner(container.Settings, _config, this, step);
                IExecutor simpleMetricExec = new DataloadRunner(container.Settings, _config, this, step);
                foreach (var metricRef in ((MetricExecutionStep)step).Metrics)
                {
                    IIdentifiable metric;
                    if (Config.Repository.TryLoadDocument(metricRef.Id, metricRef.Name, out metric))
                    {
                        GetContainerForMetricExecution(container, metric, metric is ProcessMetric ? simpleMetricExec : metricExec, plan.Scheduling);
                    }
                }
                addExecutor.Invoke(metricExec);
                addExecutor.Invoke(simpleMetricExec);
                return;
            }
            if (step is ProcessExecutionStep)
            {
                // Every loaded process becomes a task on one executor for this step, and that
                // executor is added even when empty.
                var executor = new ProcessExecutor(container.Settings, _config, this, step);
                foreach (var processRef in ((ProcessExecutionStep)step).Processes)
                {
                    IxbeDor.Insight.DataDefs.Process.Process process;
                    if (_config.Repository.TryLoadDocument(processRef.Id, processRef.Name, out process))
                    {
                        GetContainerForProcessExecution(container, process, executor);
                    }
                }
                container.Executers.Add(executor);
                return;
            }
            if (step is DataDeleteStep)
            {
                var exec = new DataDeleteExecutor((DataDeleteStep)step, container.Settings, _config, this);
                foreach (var documentReference in ((DataDeleteStep)step).Documents)
                {
                    IIdentifiable document;
                    // References whose Category is "Folder" are skipped without a load; each
                    // remaining loadable document becomes a task carrying only its id.
                    if (documentReference.Category != "Folder" && Config.Repository.TryLoadDocument(documentReference.Id, documentReference.Name, out document))
                    {
                        exec.Tasks.Add(new global::IxbeDor.Insight.Storage.Task(document.Id));
                    }
                }
                addExecutor.Invoke(exec);
            }
        }

        #endregion

        #region ExecutionPlan

        /// <summary>
        /// Creates one task for an event or dynamic table over the container's current interval and
        /// queues it on the given executor. TimeShift always comes from the document's own base
        /// connection, even when the connection is overridden below.
        /// </summary>
        private global::IxbeDor.Insight.Storage.Task GetContainerForEventExecution(IDBMappingDocument realEvent, ExecutionContainer container, DataSource connectionInfo, IExecutor eventExtractor)
        {
            DateTime eventDataStart = container.Settings.StartDate;
            DateTime eventDataEnd = container.Settings.EndDate;
            var task = new global::IxbeDor.Insight.Storage.Task(realEvent.Id);
            eventExtractor.Tasks.Add(task);
            task.TimeInterval = new Pair<DateTime, DateTime>(eventDataStart, eventDataEnd);

            DataSource dataSource = realEvent.DBMapping.GetBaseConnection();

            task.EventName = realEvent.Name;
            Guid id = Guid.Empty;
            if (dataSource != null)
            {
                task.TimeShift = dataSource.TimeShift;
                id = dataSource.Id;
            }
            task.ConnectionInfo = connectionInfo;

            task.Document = (DocumentBase)realEvent;
            // An override happens when the job settings name a Connection, which wins, or when the
            // chosen source differs from the base connection. A new DataSource copying the chosen
            // one's fields is wired into the mapping. For example, base A with step source B gives
            // a task whose ConnectionInfo is the copy of B.
            if (container.Settings.Connection != null || (connectionInfo != null && !connectionInfo.Id.Equals(id)))
            {
                DataSource dataBaseDocument = container.Settings.Connection ?? connectionInfo;
                DataSource anotherConnection = new DataSource {   Id = dataBaseDocument.Id,
                                                                  KeyQueryReturnType = dataBaseDocument.KeyQueryReturnType,
                                                                  KeyQueryType = dataBaseDocument.KeyQueryType,
                                                                  TimeShift = dataBaseDocument.TimeShift,
                                                                  Connections = dataBaseDocument.Connections
                                                              };
                // This changes the mapping of the loaded document object itself, which is also
                // stored as task.Document.
                ChangeMainConnection(((IDBMappingDocument)task.Document).DBMapping, anotherConnection);
                task.ConnectionInfo = anotherConnection;
            }
            return task;
        }
        /// <summary>
        /// This funcion just change main connection to the specific connection
        /// </summary>
        private void ChangeMainConnection(DBMapping dbMapping, DataSource info)
        {
            // Walks every root source and its joined sources recursively. Plain data sources are
            // redirected only when they referenced the base connection. Every embedded source gets
            // the new Connection, whatever it used before.
            DataSource dataSource = dbMapping.GetBaseConnection();
            foreach (var source in dbMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources))
            {
                var mappingDataSource = source as DBMappingDataSource;
                if (mappingDataSource != null && mappingDataSource.DataSource.Document.Equals(dataSource))
                {
                    mappingDataSource.DataSource.Document = info;
                }
                var mappingEmbededDataSource = source as DBMappingEmbededDataSource;
                if (mappingEmbededDataSource != null)
                {
                    mappingEmbededDataSource.Connection = info.Connection;
                }
            }
        }

        /// <summary>
        /// Runs containers one by one. A rethrown exception from any container ends the loop, so
        /// later containers never run. Exceptions other than StopExecutionException and
        /// ServerException propagate without logging or notification here.
        /// </summary>
        public void Execute(SolutionConfiguration solutionConfiguration, ConnectionInformation dataConnectionString)
        {
            foreach (var executer in _containers)
            {
                // Each container gets a fresh engine session and has its data database taken from
                // the solution configuration's DataSource document.
                _session = new EngineSession(solutionConfiguration, Config.SessionId);

                var dataConnectionInfo = (DataSource)solutionConfiguration.DataSource.Document;
                executer.DataDBInfo = dataConnectionInfo;
                executer.DataDBId = dataConnectionInfo.Id;

                ServerLoggerWrap.ClearLog(solutionConfiguration.Engine.KeepLogIndays);

                // Initialize runs outside the try, so the finally that closes the session does not
                // cover a failure here.
                _session.Initialize();
                try
                {
                    // Every container gets the same BatchId, the job's session id, so their
                    // metadata rows share one batch.
                    executer.BatchId = _settings.SessionId;

                    _statistics = new EngineStatistics(Config.Documents.Values.ToArray());
                    CreateSession(executer, dataConnectionInfo, dataConnectionString, Config.GetCurrentProject.TenantId);
                    try
                    {
                        foreach (var item in executer.Executers)
                        {
                            Guid rowId = Guid.Empty;
                            InfoContainer container = null;
                            Stopwatch stopwatch = Stopwatch.StartNew();

                            // Only executors tied to a plan step get a metadata row and begin-step
                            // log. Message executors and standalone executors without a Step are
                            // run without one.
                            if (item.Step != null)
                            {
                                container = new InfoContainer(EExecuteObject.Step, executer.ExecutionPlan.Id) {Name = item.Step.Name};
                                rowId = AddMetaDataInfo(executer, container, item.Step);
                                _logger.InfoFormat("===========Begin execute step {0} ==============", item.Step.Name);
                            }

                            try
                            {
                                item.Execute(executer);
                                stopwatch.Stop();
                                if (item.Step != null)
                                {
                                    UpdateMetadataInfSuccess(container, stopwatch.Elapsed, rowId);
                                }
                            }
                            catch (Exception e)
                            {
                                stopwatch.Stop();
                                if (item.Step != null)
                                {
                                    // The step's row is marked failed before the exception is
                                    // rethrown, which skips the remaining executors and the saving
                                    // below.
                                    UpdateMetadataInfError(e, rowId, stopwatch.Elapsed, executer, container, item.Step);
                                }
                                throw;
                            }
                        }
                        // Results are saved once, after every executor of the container has
                        // succeeded.
                        _session.Saver.SaveAll();
                        if (executer.ExecutionPlan != null && _settings.SaveValues)
                            Utils.FillData(Config, executer.ExecutionPlan.Id, executer.ExecutionPlan.Name, executer.Settings.EndDate, executer.Settings.EndDate, "Default", executer.ExecutionPlan.Scheduling.SaveLastEventTimeAsFrom);
                        var message = "Task executed." + Environment.NewLine + Statistics;
                        ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, message, EAdditionInfoType.TaskSummary)
                        {
                            AdditionInformation = ServerLoggerWrap.GetAdditionString(typeof(EngineStatistics), Statistics)
                        });
                        var times = executer.GetTimes();
                        
                        if (executer.ExecutionPlan != null && !string.IsNullOrEmpty(executer.ExecutionPlan.Name))
                            Config.BatchResultsNotificationTool?.SendInfoMessage(executer.ExecutionPlan.Name, times, Config.GetCurrentProjectName, false);

                        try
                        {
                            // The timestamp is stored as an invariant-culture string of local
                            // time. A failure here is only logged and does not fail the run.
                            GlobalServiceProvider.GetService<IDataLoad>().SetProperty("LastSuccessfulLoadTime", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Failed to update 'LastProcessedEventIndex' on closing process", ex);
                        }

                        // The data service client is optional; when it is registered it receives
                        // the per-task times.
                        if (GlobalServiceProvider.TryGetService<DataServiceClient>(out var client))
                        {
                            client.DataLoadComplete(times);
                        }
                    }
                    finally
                    {
                        // Record tables are dropped and the data-load session is ended before the
                        // engine session closes. Errors from the engine close are logged, not
                        // thrown.
                        CloseSession(executer);
                        try
                        {
                            _session.Close();
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Error closing server", e);
                        }
                    }
                }
                catch (StopExecutionException ex)
                {
                    var times = executer.GetTimes();
                    ServerLoggerWrap.AddToLog(new LogItem(
                            EMessageLevel.Warning,
                            shortDescription: ex.Message));
                    // Notification depends on the exception's NotificationType: None sends
                    // nothing, Success sends an info message, and anything else sends an error
                    // message. It happens only for containers built from a named plan.
                    if (ex.NotificationType != ENotificationType.None && executer.ExecutionPlan != null && !string.IsNullOrEmpty(executer.ExecutionPlan.Name))
                    {
                        if (ex.NotificationType == ENotificationType.Success)
                        {
                            Config.BatchResultsNotificationTool?.SendInfoMessage(executer.ExecutionPlan.Name, times, Config.GetCurrentProjectName, true);
                        }
                        else
                        {
                            Config.BatchResultsNotificationTool?.SendErrorMessage(executer.ExecutionPlan.Name, ex, Config.GetCurrentProjectName, true);
                        }
                    }

                    if (GlobalServiceProvider.TryGetService<DataServiceClient>(out var client))
                    {
                        client.DataLoadComplete(times.ToArray());
                    }

                    throw;
                }
                catch (ServerException ex)
                {
                    // The inner exception is logged when present, so a wrapped failure shows its
                    // original cause.
                    ServerLoggerWrap.AddToLog(new LogItem(
                            EMessageLevel.Error,
                            shortDescription: ex.Message,
                            exception: ex.InnerException ?? ex));
                    if (executer.ExecutionPlan != null && !string.IsNullOrEmpty(executer.ExecutionPlan.Name))
                    {
                        Config.BatchResultsNotificationTool?.SendErrorMessage(executer.ExecutionPlan.Name, ex, Config.GetCurrentProjectName);
                    }
                    throw;
                }
            }
        }
        #endregion

        #region State

        /// <summary>
        /// Starts the data-load session under the config's session id. A DirectAccessDataLoad
        /// service then has its previous data connection closed and replaced by the container's
        /// connection to the data database.
        /// </summary>
        private void CreateSession(ExecutionContainer executer, DataSource connectionInfo, ConnectionInformation dataConnectionString, string tenantId)
        {
            // Data change session
            IDataLoad client = GlobalServiceProvider.GetService<IDataLoad>();
            client.StartSession(Config.SessionId, dataConnectionString, Config, Config.Repository, connectionInfo.Id, tenantId);

            var directAccessDataLoad = client as DirectAccessDataLoad;
            if (directAccessDataLoad != null)
            {
                directAccessDataLoad.GetDataConnection()?.Close();
                directAccessDataLoad.SetDataConnection(executer.GetConnection(connectionInfo.Id, dataConnectionString, out _, false));
            }
        }

        /// <summary>
        /// Drops every record table the container created, then closes the container, then ends the
        /// data-load session.
        /// </summary>
        private void CloseSession(ExecutionContainer executer)
        {
            foreach (var item in executer.CreatedRecordTable)
            {
                GlobalServiceProvider.GetService<IDataLoad>().DropTable(item.TableName);
            }
            executer.Close();
            GlobalServiceProvider.GetService<IDataLoad>().EndSession();
        }

        #endregion

        #region Metadata

        /// <summary>
        /// Inserts one complete row in a single write, with no RowId column, so it cannot be
        /// updated later by the RowId helpers. Error is null when the container holds no error.
        /// </summary>
        public void SaveMetadataInf(Guid batchId, TimeSpan processingTime, InfoContainer container)
        {
            container.DatLoadTime = DateTime.Now;
            var columns = new List<ColumnValue>()
                              {
                                  new ColumnValue(DbType.Guid, batchId, "BatchId", false),
                                  new ColumnValue(DbType.DateTime, container.DatLoadTime, "Date", false),
                                  new ColumnValue(DbType.String, container.ObjectType, "ObjectType", false),
                                  new ColumnValue(DbType.String, container.Name, "Name", true),
                                  new ColumnValue(DbType.DateTime, container.From, "From", false),
                                  new ColumnValue(DbType.DateTime, container.To, "To", false),
                                  new ColumnValue(DbType.Int32, container.ResultCount, "Count", false),
                                  new ColumnValue(DbType.String, processingTime.ToString(), "ExecutionTime", false),
                                  new ColumnValue(DbType.DateTime, container.MinRecordTime(), "ResultFrom", false),
                                  new ColumnValue(DbType.DateTime, container.MaxRecordTime(), "ResultTo", false),
                                  new ColumnValue(DbType.Int32, container.OverwriteCount, "RowDeleted", false),
                                  new ColumnValue(DbType.DateTime, container.StartOverwriteDate, "DeleteFrom", false),
                                  new ColumnValue(DbType.DateTime, container.EndOverwriteDate, "DeleteTo", false),
                                  new ColumnValue(DbType.Boolean, container.RecordInTheFuture, "IncludeRightBorder", false)
                              };
            string errorMessage = null;
            if (container.Error != null)
                errorMessage = container.Error.Message;
            columns.Add(new ColumnValue(DbType.AnsiStringFixedLength, errorMessage, "Error", false));
            InsertMetadataInf(columns);
        }

        /// <summary>
        /// Writes a Started row and returns its RowId for the later success, failure or result
        /// updates. When restarting at this step and the settings' LogIds hold an entry for this
        /// name, the existing row is updated under the logged id instead of inserting.
        /// </summary>
        public static Guid AddMetaDataInfo(ExecutionContainer executionContainer, InfoContainer container, ExecutionStep step , Exception e = null)
        {
            var batchId = executionContainer.BatchId;
            var planName = executionContainer.ExecutionPlan == null ? "" : executionContainer.ExecutionPlan.Name;
            var columns = new List<ColumnValue>();
            var rowId = Guid.NewGuid();
            var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            container.DatLoadTime = DateTime.Now;
            columns.Add(new ColumnValue(DbType.Guid, rowId, "RowId", false));
            columns.Add(new ColumnValue(DbType.Guid, batchId, "BatchId", false));
            columns.Add(new ColumnValue(DbType.String, EDataLoadStatus.Started.ToString(), "Status", false));
            columns.Add(new ColumnValue(DbType.DateTime, container.DatLoadTime, "Date", false));
            columns.Add(new ColumnValue(DbType.String, container.ObjectType, "ObjectType", false));
            columns.Add(new ColumnValue(DbType.String, container.Name, "Name", true));
            columns.Add(new ColumnValue(DbType.String, planName, "PlaneName", false));
            columns.Add(new ColumnValue(DbType.DateTime, container.From, "From", false));
            columns.Add(new ColumnValue(DbType.DateTime, container.To, "To", false));
            columns.Add(new ColumnValue(DbType.Int32, processId, "ProcessId", false));
            if (e != null)
            {
                columns.Add(new ColumnValue(DbType.AnsiStringFixedLength, e.ToString(), "Error", false));
                columns.Add(new ColumnValue(DbType.AnsiStringFixedLength, e.Message, "ErrorMessage", false));
            }
            var name = container.Name;
            // Step rows are looked up under a prefixed name, so a step named Load is found under
            // the LogIds key "__Step__Load".
            if (container.DocumentType == EExecuteObject.Step)
            {
                name = "__Step__" + name;
            }

            Guid loggedRowId;
            if (step != null && step.Name == executionContainer.Settings.StepName && executionContainer.Settings.LogIds.TryGetValue(name, out loggedRowId))
            {
                rowId = loggedRowId;
                // columns[0] is the RowId column added first, so the reused id replaces the
                // freshly generated one in the update too.
                columns[0].Value = rowId;
                UpdateMetadataInf(columns, new ColumnValue(DbType.Guid, rowId, "RowId", false));
            }
            else
            {
                InsertMetadataInf(columns);
            }

            
            return rowId;
        }

        /// <summary>
        /// Insert failures are only logged, so callers still get their row id even if no row was
        /// written, and later updates to it fail softly as well.
        /// </summary>
        public static void InsertMetadataInf(List<ColumnValue> values)
        {
            try
            {
                GlobalServiceProvider.GetService<IDataLoad>().InsertRow("ProcessingMetadata", values);
            }
            catch (Exception e)
            {
                // Ignore error in case of error. Not all users see metadata table
                _logger.Warn("Can`t insert row to ProcessingMetadata table", e);
            }
        }

        /// <summary>
        /// Updates only the listed columns of the row matching key. Failures are logged as
        /// warnings, never thrown.
        /// </summary>
        public static void UpdateMetadataInf(List<ColumnValue> values, ColumnValue key)
        {
            try
            {
                GlobalServiceProvider.GetService<IDataLoad>().UpdateRow("ProcessingMetadata", values, key);
            }
            catch (Exception e)
            {
                // Ignore error in case of error. Not all users see metadata table
                _logger.Warn("Can`t update row to ProcessingMetadata table", e);
            }
        }

        /// <summary>
        /// With no started row (rowId empty), a new row is inserted carrying the error columns.
        /// That inserted row keeps the Started status rather than Failed.
        /// </summary>
        public static void UpdateMetadataInfError(Exception e, Guid rowId, TimeSpan span, ExecutionContainer container, InfoContainer infoContainer, ExecutionStep step)
        {
            if (rowId == Guid.Empty)
            {
                AddMetaDataInfo(container, infoContainer, step, e);
                return;
            }
            var errorMessage = e.Message;
            // Outside debug mode, a client-facing message from IErrorMessageForClientProvider
            // replaces ErrorMessage, while Error still holds the full e.ToString(). With null
            // Settings, the raw message is kept.
            if (container.Settings != null && !container.Settings.Debug)
            {
                var messageProvider = e as IErrorMessageForClientProvider;
                if (messageProvider != null)
                {
                    errorMessage = messageProvider.GetErrorMessageForClient();
                }
            }
            
            UpdateMetadataInf(new List<ColumnValue>
                              {
                                  new ColumnValue(DbType.Int32, infoContainer.OverwriteCount, "RowDeleted", false),
                                  new ColumnValue(DbType.String, EDataLoadStatus.Failed.ToString(), "Status", false),
                                  new ColumnValue(DbType.AnsiStringFixedLength, e.ToString(), "Error", false),
                                  new ColumnValue(DbType.AnsiStringFixedLength, errorMessage, "ErrorMessage", false),
                                  new ColumnValue(DbType.String, span.ToString(), "ExecutionTime", false),
                              }, new ColumnValue(DbType.Guid, rowId, "RowId", false));
        }

        /// <summary>
        /// Without dates, the result range is recorded as the full open interval from InfinityFrom
        /// to InfinityTo.
        /// </summary>
        public void UpdateMetadataInfResult(int count, Guid rowId)
        {
            UpdateMetadataInfResult(count, DateTimeInterval.InfinityFrom, DateTimeInterval.InfinityTo, rowId);
        }

        public void UpdateMetadataInfResult(int count, DateTime minDate, DateTime maxDate, Guid rowId)
        {
            UpdateMetadataInf(new List<ColumnValue>
                              {
                                  new ColumnValue(DbType.Int32, count, "Count", false),
                                  new ColumnValue(DbType.DateTime, minDate, "ResultFrom", false),
                                  new ColumnValue(DbType.DateTime, maxDate, "ResultTo", false)
                              }, new ColumnValue(DbType.Guid, rowId, "RowId", false));
        }

        /// <summary>
        /// Marks the step row Success and records its overwrite range, right-border flag and
        /// elapsed time.
        /// </summary>
        public static void UpdateMetadataInfSuccess(InfoContainer container, TimeSpan span, Guid rowId)
        {
            UpdateMetadataInf(new List<ColumnValue>
                              {
                                  new ColumnValue(DbType.Int32, container.OverwriteCount, "RowDeleted", false),
                                  new ColumnValue(DbType.String, EDataLoadStatus.Success.ToString(), "Status", false),
                                  new ColumnValue(DbType.DateTime, container.StartOverwriteDate, "DeleteFrom", false),
                                  new ColumnValue(DbType.DateTime, container.EndOverwriteDate, "DeleteTo", false),
                                  new ColumnValue(DbType.Boolean, container.RecordInTheFuture, "IncludeRightBorder", false),
                                  new ColumnValue(DbType.String, span.ToString(), "ExecutionTime", false)
                              }, new ColumnValue(DbType.Guid, rowId, "RowId", false));
        }

        /// <summary>
        /// A skipped step is stored with the Canceled status and its elapsed time.
        /// </summary>
        public void UpdateMetadataInfSkipped(InfoContainer container, TimeSpan span, Guid rowId)
        {
            UpdateMetadataInf(new List<ColumnValue>
                              {
                                  new ColumnValue(DbType.String, EDataLoadStatus.Canceled.ToString(), "Status", false),
                                  new ColumnValue(DbType.String, span.ToString(), "ExecutionTime", false)
                              }, new ColumnValue(DbType.Guid, rowId, "RowId", false));
        }

        public void UpdateMetadataInfQuery(string sql, List<SqlParam> par, Guid rowId, bool isQuery)
        {
            // Each parameter's type must map to a column kind; if GetColumnTypeKind returns null,
            // .Value throws InvalidOperationException.
            List<ParameterContainer> parameters = par.Select(parameter => new ParameterContainer(parameter.Name, parameter.Value, TypeConversion.GetColumnTypeKind(parameter.Type).Value)).ToList();
            QueryInfo queryInfo = new QueryInfo(sql, parameters, isQuery);
            // The SQL text and parameters are serialized as a DataContract XML string into the
            // row's Query column.
            DataContractSerializer dcs = new DataContractSerializer(typeof(QueryInfo));
            var stringWriter = new System.IO.StringWriter();
            dcs.WriteObject(new System.Xml.XmlTextWriter(stringWriter), queryInfo);
            ColumnValue key = new ColumnValue(DbType.Guid, rowId, "RowId", false);
            UpdateMetadataInf(new List<ColumnValue>
                              {
                                  new ColumnValue(DbType.AnsiStringFixedLength, stringWriter.ToString(), "Query", false)
                              }, key);
        }

        /// <summary>
        /// Does nothing when no IDataLoad service is registered.
        /// </summary>
        public static void StoreTimeForTask(Guid sessionId)
        {
            if (GlobalServiceProvider.TryGetService<IDataLoad>(out var dataLoad))
            {
                dataLoad.StoreTimeForTask(sessionId);
            }
        }
        #endregion
    }
}
