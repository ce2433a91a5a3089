/*
 * Turns query parameters into a tree of node tasks and runs it. Public entry points forward to
 * protected Core methods. CreateTaskCore picks a task by checking, in order, process filters that
 * are still unresolved, a drill-down filter with no values, and then the object type. Metric
 * queries are dispatched further on series options and metric kind. Subclasses supply the project
 * lookup, the simple task and the process filter calculation. The log writer given at construction
 * prints the task tree or parameters and scopes a stopwatch around each calculation. ProcessTask
 * only describes a process query and cannot itself be calculated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node
{
  /// <summary>
  /// Derived classes must implement GetProjectCore, CreateSimpleTaskCore and
  /// CalculateProcessFiltersAsyncCore, and may override any Create...Task method to change one
  /// branch of the dispatch.
  /// </summary>
  public abstract class NodeCalculation
  {
    #region Methods: public

    /// <summary>
    /// find is passed through unchanged; CreateProcessOnDemandMetricTask uses it to hand converted
    /// process reader parameters to the simple task.
    /// </summary>
    public INodeTask CreateSimpleTask(ObjectQueryParameters parameters, IQueryParameters find = null)
    {
      return CreateSimpleTaskCore(parameters, find);
    }

    public INodeTask CreateTask(ObjectQueryParameters parameters)
    {
      return CreateTaskCore(parameters);
    }

    public INodeTask CreateProcessTask(ProcessReaderParameters parameters)
    {
      return CreateProcessTaskCore(parameters);
    }

    public ResultTable Calculate(ObjectQueryParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
    {
      // A null task yields a null result, and nothing is logged or timed.
      INodeTask task = CreateTask(parameters);
      if (task == null)
        return null;

      // The tree text is built before the stopwatch scope opens, so formatting it is not part of
      // the timed section.
      var taskTree = task.BuildString();
      Log.Print("NodeCalculation::Calculate:{0}{1}", Environment.NewLine, taskTree);

      // The stopwatch scope is disposed when the task returns or throws.
      using (Log.StartStopwatch("NodeCalculation::Calculate"))
      {
        return task.Calculate(cancellationToken);
      }
    }

    public async Task<ResultTable> CalculateAsync(ObjectQueryParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
    {
      INodeTask task = CreateTask(parameters);
      if (task == null)
        return null;

      var taskTree = task.BuildString();
      Log.Print("NodeCalculation::CalculateAsync:{0}{1}", Environment.NewLine, taskTree);

      using (Log.StartStopwatch("NodeCalculation::CalculateAsync"))
      {
        // Awaiting inside the using block keeps the stopwatch scope open until the asynchronous
        // calculation completes; ConfigureAwait(false) does not resume on a captured context.
        return await task.CalculateAsync(cancellationToken).ConfigureAwait(false);
      }
    }

    public async Task<ProcessFilterValues> CalculateProcessFiltersAsync(ProcessReaderParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
    {
      var parametersText = parameters.ToLogString(null);
      Log.Print("NodeCalculation::CalculateProcessFiltersAsync:{0}{1}", Environment.NewLine, parametersText);

      using (Log.StartStopwatch("NodeCalculation::CalculateProcessFiltersAsync"))
      {
        return await CalculateProcessFiltersAsyncCore(parameters, cancellationToken).ConfigureAwait(false);
      }
    }

    #endregion

    #region Methods: protected

    protected abstract Project GetProjectCore(SourceId sourceId);
    protected abstract INodeTask CreateSimpleTaskCore(ObjectQueryParameters parameters, IQueryParameters find = null);
    protected abstract Task<ProcessFilterValues> CalculateProcessFiltersAsyncCore(ProcessReaderParameters parameters, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Log may be left null.
    /// </summary>
    protected NodeCalculation(LogWriter log = null)
    {
      Log = log;
    }

    protected virtual INodeTask CreateSingleObjectTask(ObjectQueryParameters parameters)
    {
      return NodeSingleObjectTask.Create(this, parameters);
    }

    protected virtual INodeTask CreateRecordTask(ObjectQueryParameters parameters)
    {
      return NodeRecordTask.Create(this, parameters);
    }

    protected virtual INodeTask CreateAutoMetricTask(ObjectQueryParameters parameters)
    {
      return NodeAutoMetricTask.Create(this, parameters);
    }

    protected virtual INodeTask CreateMultiMetricTask(ObjectQueryParameters parameters)
    {
      return NodeMultiMetricTask.Create(this, parameters);
    }

    protected virtual INodeTask CreateOnDemandMetricTask(ObjectQueryParameters parameters)
    {
      return NodeOnDemandMetricTask.Create(this, parameters);
    }

    /// <summary>
    /// Converts the query into process reader parameters for the project named by SourceId. It then
    /// builds a simple task with those parameters as find, so the subclass's simple task serves the
    /// on-demand metric.
    /// </summary>
    protected virtual INodeTask CreateProcessOnDemandMetricTask(ObjectQueryParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      Project project = GetProject(parameters.SourceId);
      ProcessReaderParameters find = parameters.AsProcessParameters(project);
      return CreateSimpleTask(parameters, find);
    }

    protected virtual INodeTask CreateDerivedMetricTask(ObjectQueryParameters parameters)
    {
      return NodeDerivedMetricTask.Create(this, parameters);
    }

    /// <summary>
    /// Requires ObjectId to name a pool in the project's MetricPools. Pools that store their data
    /// to the database are read through a simple task; other pools are computed on demand.
    /// </summary>
    protected virtual INodeTask CreateMetricPoolTask(ObjectQueryParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (!parameters.ObjectId.HasValue)
        throw new ArgumentNullException("parameters", "parameters.ObjectId == null");

      Project project = GetProject(parameters.SourceId);
      MetricPool pool = project.MetricPools[parameters.ObjectId.Value];
      if (pool.StoreDataToDatabase)
        return CreateSimpleTask(parameters);
      else
        return CreateOnDemandMetricTask(parameters);
    }

    /// <summary>
    /// The branches are tried in order, so the first match wins. A series that has both a moving
    /// average and a summary type gets the moving average task. Summary-type tasks are built only
    /// when the object is not a derived metric.
    /// </summary>
    protected virtual INodeTask CreateMetricTask(ObjectQueryParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      // Returns true only when the object is a Metric whose kind is Derived. A summary type on a
      // derived metric therefore falls through to the kind switch and ends up in
      // CreateDerivedMetricTask.
      var isRatioFunc = new Func<SourceId, ObjectId?, bool>((SourceId sourceId, ObjectId? objectId) =>
      {
        if (!objectId.HasValue || objectId.Value.ObjectType != ObjectType.Metric)
          return false;

        Project project = GetProject(sourceId);
        Metric definition = project.Metrics[objectId.Value];
        return definition.Kind() == MetricKind.Derived;
      });

      if (!parameters.ObjectId.HasValue)
        throw new ArgumentNullException("parameters", "parameters.ObjectId == null");

      // Only the first series chooses the task; First throws InvalidOperationException when
      // Serieses is empty.
      QuerySeries series = parameters.Serieses.First();
      if (!series.MovingAverage.IsNullOrEmpty())
      {
        return NodeMovingAverageTask.Create(this, parameters);
      }
      else if (series.History != null && series.History.IsExtended())
      {
        return NodeExtendedHistoryTask.Create(this, parameters);
      }
      else if (series.SummaryType != null && !isRatioFunc(parameters.SourceId, parameters.ObjectId))
      {
        return NodeSummaryTypeTask.Create(this, parameters);
      }
      else if (parameters.ObjectId.Value.ObjectType == ObjectType.Metric)
      {
        Project project = GetProject(parameters.SourceId);
        Metric definition = project.Metrics[parameters.ObjectId.Value];

        // Only ProcessOnDemand and Derived metrics are handled here; any other kind throws.
        switch (definition.Kind())
        {
          case MetricKind.ProcessOnDemand:
            return CreateProcessOnDemandMetricTask(parameters);

          case MetricKind.Derived:
            return CreateDerivedMetricTask(parameters);

          default:
            throw new InvalidOperationException(string.Format("Metric with kind \"{0}\" does not supported.", definition.Kind()));
        }
      }
      else if (parameters.ObjectId.Value.ObjectType == ObjectType.MetricPool)
      {
        // MetricPool objects go through CreateMetricPoolTask only after none of the series-based
        // branches above matched.
        return CreateMetricPoolTask(parameters);
      }
      else
      {
        throw new InvalidOperationException(string.Format("Object of type \"{0}\" is not a metric and does not supported.", parameters.ObjectId.Value.ObjectType));
      }
    }

    protected virtual INodeTask CreateProcessFilterTask(ObjectQueryParameters parameters)
    {
      return NodeProcessFilterTask.Create(this, parameters);
    }

    protected virtual INodeTask CreateDrillDownFilterTask(ObjectQueryParameters parameters)
    {
      return NodeDrillDownFilterTask.Create(this, parameters);
    }

    /// <summary>
    /// Process filter values must be resolved before anything else. If the project marks the query
    /// as depending on process reader parameters and no values have been supplied yet, a filter
    /// task is returned. A drill-down filter that has no values comes next. A query without an
    /// ObjectId becomes a multi-metric task.
    /// </summary>
    protected virtual INodeTask CreateTaskCore(ObjectQueryParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      Project project = GetProject(parameters.SourceId);
      if (parameters.HasDependedProcessReaderParameters(project) && !parameters.ProcessFilterValues.Any())
        return CreateProcessFilterTask(parameters);

      if (parameters.DrillDownFilter != null && !parameters.DrillDownFilter.HasValues)
        return CreateDrillDownFilterTask(parameters);

      if (parameters.ObjectId.HasValue)
      {
        switch (parameters.ObjectId.Value.ObjectType)
        {
          case ObjectType.Record:
            // Records queried as an auto-metric use the auto-metric task; all other record queries
            // read the records directly.
            if (parameters.IsAutoMetricQuery())
              return CreateAutoMetricTask(parameters);
            else
              return CreateRecordTask(parameters);

          case ObjectType.TranslationTable:
            return CreateSingleObjectTask(parameters);

          case ObjectType.Metric:
          case ObjectType.MetricPool:
            return CreateMetricTask(parameters);

          default:
            throw new InvalidOperationException(string.Format("Object of type \"{0}\" does not supported.", parameters.ObjectId.Value.ObjectType));
        }
      }
      else
      {
        return CreateMultiMetricTask(parameters);
      }
    }

    /// <summary>
    /// The default returns a ProcessTask, which only carries and describes the parameters;
    /// calculating it throws.
    /// </summary>
    protected virtual INodeTask CreateProcessTaskCore(ProcessReaderParameters parameters)
    {
      return ProcessTask.Create(parameters);
    }

    /// <summary>
    /// A leaf task with no children that wraps process reader parameters converted to object query
    /// parameters. UpdateChildren returns the task unchanged, both Calculate methods throw
    /// InvalidOperationException, and ToString supplies its line in the task tree.
    /// </summary>
    protected class ProcessTask : INodeTask
    {
      #region Methods: public static

      public static ProcessTask Create(ProcessReaderParameters parameters) { return new ProcessTask(ToOjectQueryParameters(parameters)); }

      #endregion

      #region Constructors

      protected ProcessTask(ObjectQueryParameters parameters)
      {
        if (parameters == null)
          throw new ArgumentNullException("parameters");

        Parameters = parameters;
        Children = NodeCalculation.EmptyTasks;
      }

      #endregion

      #region Methods: protected static

      /// <summary>
      /// Copies only the source, the object, the drill-downs and the custom id filters; every other
      /// field keeps the default of a new ObjectQueryParameters.
      /// </summary>
      protected static ObjectQueryParameters ToOjectQueryParameters(ProcessReaderParameters parameters)
      {
        if (parameters == null)
          throw new ArgumentNullException("parameters");

        var result = new ObjectQueryParameters();
        result.SourceId = parameters.SourceId;
        result.ObjectId = parameters.ObjectId;
        result.DrillDowns.Add(parameters.DrillDowns);
        result.CustomIdFilters.Add(parameters.CustomIdFilters);
        return result;
      }

      #endregion

      #region Properties: public

      public ObjectQueryParameters Parameters { get; private set; }
      public IReadOnlyList<INodeTask> Children { get; private set; }

      #endregion

      #region INodeTask impelementation

      public INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update) { return this; }
      public ResultTable Calculate(CancellationToken cancellationToken = default(CancellationToken)) { throw new InvalidOperationException(); }
      public Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken)) { throw new InvalidOperationException(); }

      /// <summary>
      /// Example: object "M", a SwimlaneGroup drill-down on "Lane" and a process filter key
      /// "Status" with values 1 and 2 give "&lt;ProcessFilter&gt; M:, DrillDowns: [SG - Lane],
      /// CustomFilters: [PFD - Status 1, 2]".
      /// </summary>
      public override string ToString()
      {
        var keyToString = new Func<DrillDownKey, string>(key =>
        {
          // Keys of other kinds map to an empty string. Such keys are dropped from the drill-down
          // list, but a process filter key of another kind still lists its values.
          switch (key.Kind)
          {
            case DrillDownKind.SwimlaneGroup:
              return string.Format("SG - {0}", key.ProcessId.Name);

            case DrillDownKind.ProcessFilterDefinition:
              return string.Format("PFD - {0}", key.ProcessFilterDefinitionId.Name);

            default:
              return string.Empty;
          }
        });

        var objectName = Parameters.ObjectId.HasValue ? Parameters.ObjectId.Value.Name : string.Empty;

        var drillDowns = Parameters.DrillDowns.Select(item => keyToString(item.Key)).Where(item => !string.IsNullOrEmpty(item)).ToList();
        var drillDowndString = drillDowns.Any() ? string.Format(", DrillDowns: [{0}]", string.Join(", ", drillDowns)) : string.Empty;

        // Only filters whose key is a process key are shown; the values of each filter are
        // comma-joined after the key text.
        var filterValues = Parameters.CustomIdFilters.Where(item => item.Key.IsProcess).Select(item => string.Format("{0} {1}", keyToString(item.Key), string.Join(", ", item.Value))).ToList();
        var filterValuesString = filterValues.Any() ? string.Format(", CustomFilters: [{0}]", string.Join(", ", filterValues)) : string.Empty;

        return string.Format("<ProcessFilter> {0}:{1}{2}", objectName, drillDowndString, filterValuesString);
      }

      #endregion
    }

    #endregion

    #region Properties: public

    /// <summary>
    /// May be null when the constructor received no writer.
    /// </summary>
    public LogWriter Log { get; private set; }

    public Project GetProject(SourceId sourceId)
    {
      return GetProjectCore(sourceId);
    }

    /// <summary>
    /// A single shared empty array, used by ProcessTask as its Children.
    /// </summary>
    private static readonly INodeTask[] s_emptyTasks = Sequence.EmptyArray<INodeTask>();
    public static INodeTask[] EmptyTasks { get { return s_emptyTasks; } }

    #endregion
  }
}
