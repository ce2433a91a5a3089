/*
 * Turns a process's bottleneck definitions into condition indices on chart steps. The constructor
 * groups the bottlenecks that measure an object by their ObjectId. CreateReaderParameters builds a
 * query with one series per object, drilled down by step index and optionally by the trellis key.
 * The caller runs that query and passes its ResultTable to ApplyBottlenecks, which reads the
 * values back per trellis and step and writes the index of the first satisfied condition onto each
 * step. Bottlenecks without an ObjectId are judged on the step's instance count, so they need no
 * query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing.Processes
{
  public sealed class ProcessBottlenecksCalculation
  {
    #region Constructors

    public ProcessBottlenecksCalculation(ProcessReaderParameters parameters, Project project, bool hasTotal)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (project == null)
        throw new ArgumentNullException("project");

      this.Parameters = parameters;
      this.Project = project;
      // Maps each ObjectId to the ascending steps whose bottleneck measures it, leaving out
      // bottlenecks without one. E.g. {3: A, 1: A, 5: none} gives {A: [1, 3]}.
      this.StepsByObjectId = GetStepsByObjectId(this.Parameters);
      this.HasBottlenecks = this.Parameters.Bottlenecks.Any();
      this.HasSeries = this.StepsByObjectId.Any();
      // These are positions in a result row's DrillDowns and match the order
      // CreateReaderParameters adds them: step index first, then the trellis key second only when
      // a trellis drill-down is set.
      this.StepIndex = 0;
      this.TrellisKeyIndex = this.Parameters.TrellisChartDrillDownKey.HasValue ? 1 : -1;
      this.HasTotal = hasTotal;
    }

    #endregion Constructors

    #region Properties

    public ProcessReaderParameters Parameters { get; }
    public Project Project { get; }
    private IReadOnlyDictionary<ObjectId, IReadOnlyCollection<int>> StepsByObjectId { get; }
    public bool HasBottlenecks { get; }
    public bool HasSeries { get; }
    private int StepIndex { get; }
    private int TrellisKeyIndex { get; }
    private bool HasTotal { get; }

    #endregion Properties

    #region Private members

    /// <summary>
    /// Key for the total trellis. Rows with a single drill-down are filed under it, and the last,
    /// null-keyed trellis is looked up by it, which keeps totals apart from a trellis whose own key
    /// is null.
    /// </summary>
    private static readonly object TotalTrellisKey = new object();

    #endregion Private members

    #region Static methods

    private static IReadOnlyDictionary<ObjectId, IReadOnlyCollection<int>> GetStepsByObjectId(ProcessReaderParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      return parameters.Bottlenecks.Where(item => item.Value.ObjectId.HasValue).GroupBy(item => item.Value.ObjectId.Value, item => item.Key).ToDictionary(item => item.Key, item => item.OrderBy(x => x).ToList().AsReadOnlyCollection()).AsReadOnly();
    }
    #endregion Static methods

    #region Public methods

    #region Create Reader Parameters

    public ReaderParameters CreateReaderParameters()
    {
      // With no object-based bottleneck there is nothing to query, and ApplyBottlenecks then uses
      // instance counts only.
      if (!this.StepsByObjectId.Any())
        return null;
      var calculateSubTotals = false;
      DrillDownCollection drillDowns = new DrillDownCollection();
      drillDowns.Add(new ColumnScopeDrillDown("StepIndex"));

      if (this.Parameters.TrellisChartDrillDownKey.HasValue)
      {
        ColumnDrillDown drillDown = this.Parameters.TrellisChartDrillDownKey.Value.ToColumnDrillDown();
        drillDowns.Add(drillDown);
        // Subtotals yield rows that carry only the step drill-down, which GetValues files under
        // TotalTrellisKey.
        calculateSubTotals = this.HasTotal;
      }

      // Builds one aggregation per ObjectId, filtered to that object's steps. The order of this
      // list fixes the value column positions that GetValues reads back, since both enumerate
      // StepsByObjectId.
      IEnumerable<ColumnAggregation> series =
        from item in this.StepsByObjectId
        let aggregation = new ColumnAggregation(item.Key, item.Key.Name)
        {
          Filters = new Dictionary<DrillDownKey, IReadOnlyList<FilterValue>>(1)
          {
            [DrillDownKey.Dimension("StepIndex")] = new[] { FilterValue.In(from x in item.Value select (object) x) }
          }.AsReadOnly()
        }
        select aggregation;

      return new ReaderParameters(this.Parameters.SourceId, this.Parameters.Calendar)
      {
        CustomCalendar = this.Parameters.CustomCalendar,
        ComponentName = this.Parameters.ComponentName,
        Locale = this.Parameters.Locale,
        IsLoggingEnabled = this.Parameters.IsLoggingEnabled,
        EmptyDimensionValue =  null,
        TimeInterval = this.Parameters.TimeInterval.ToInterval(),
        AllowNullsInDimensionValues = Project.ConfigurationSettings.AllowNullsInDimensionValues,
        UseFullJoinForResults = true,
        ProcessFilters = this.Parameters.ProcessFilters.Select(item => item.Clone()).ToList().AsReadOnly(),
        CommonFilters = Pair.ChangeValueType(this.Parameters.DimensionIdFilters, (IList<FilterValue>) null).ToDictionary().AsReadOnly(),
        UserFilters = this.Parameters.UserFilters.AsReadOnly(),
        ParameterValues = this.Parameters.ParameterValues.AsReadOnly(),
        DrillDowns = drillDowns.AsReadOnly(),
        Series = series.ToList().AsReadOnly(),
        CalculateSubTotals = calculateSubTotals
      };
    }

    #endregion Create Reader Parameters

    #region Apply Bottlenecks

    public TrellisProcessChartData ApplyBottlenecks(TrellisProcessChartData data, ResultTable result = null, LogWriter log = null)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      if (data.TrellisData == null)
        return data;

      using (log.StartStopwatch("Applying Bottlenecks"))
      {
        var values = this.GetValues(result);

        int totalIndex = data.TrellisData.Count - 1;
        for (var trellisIndex = 0; trellisIndex < data.TrellisData.Count; trellisIndex++)
        {
          var trellis = data.TrellisData[trellisIndex];
          // E.g. with 3 trellises and HasTotal set, index 2 with a null key reads the subtotal
          // values, while any other trellis uses its own key.
          object key = this.HasTotal && trellisIndex == totalIndex && trellis.Key == null ? TotalTrellisKey : trellis.Key;

          // A missing result or trellis falls back to an empty map, so object-based bottlenecks
          // give no condition while count-based ones are still evaluated.
          var trellisValues = (values != null ? values[key].FirstOrDefault() : null) ?? Sequence.EmptyReadOnlyDictionary<int, double>();
          foreach (var step in trellis.Value.StepsData)
            step.ConditionIndex = this.GetConditionIndex(step.Index, trellisValues, step.InstancesCount, log);
        }
      }
      return data;
    }

    private ILookup<object, ReadOnlyDictionary<int, double>> GetValues(ResultTable result)
    {
      if (result == null)
        return null;

      var columns = this.StepsByObjectId.Indexed().ToDictionary(item => item.Key.Key, item => item.Value);
      var stepColumns = Parameters.Bottlenecks.
        Where(bottleneck => bottleneck.Value.ObjectId.HasValue).Select(bottleneck => new { bottleneck, column = columns[bottleneck.Value.ObjectId.Value] }).
        Select(a => Pair.Create(a.bottleneck.Key, a.column)).
        ToDictionary();

      // Skips rows with a null step or value and files each step-value pair under the trellis key,
      // or under TotalTrellisKey for rows with a single drill-down. A step repeated under one key
      // makes ToDictionary throw, so each key ends up holding exactly one map.
      return (from row in result.Rows
              let stepCell = row.DrillDowns[this.StepIndex].Value
              where stepCell != null
              let step = Convert.ToInt32(stepCell)
              let column = stepColumns[step]
              let valuesCell = row.Values[column].Value
              where valuesCell != null
              let value = Convert.ToDouble(valuesCell)
              let parentKey = row.DrillDowns.Count == 2 ? row.DrillDowns[this.TrellisKeyIndex].Value : TotalTrellisKey
              select new {key = parentKey, pair = Pair.Create(step, value)}).
        GroupBy(a => a.key, a => a.pair).
        Select(group => Pair.Create(group.Key, group.ToDictionary().AsReadOnly())).
        ToLookup(item => item.Key, item => item.Value);
    }

    private int? GetConditionIndex(int step, ReadOnlyDictionary<int, double> values, int instanceCount, LogWriter log = null)
    {
      if (values == null)
        throw new ArgumentNullException("values");

      ProcessBottleneck bottleneck;
      if (!this.Parameters.Bottlenecks.TryGetValue(step, out bottleneck) || bottleneck == null)
        return null;

      double value;
      // Object-based bottlenecks need a measured value, and without one the step gets no condition
      // rather than being judged on zero.
      if (bottleneck.ObjectId.HasValue)
      {
        if (!values.TryGetValue(step, out value))
          return null;
      }
      else
        value = instanceCount;

      // The first satisfied condition wins. E.g. with conditions [> 10, > 5] and value 7, index 0
      // fails and index 1 matches, so 1 is returned.
      int? conditionIndex = (
        from condition in bottleneck.Conditions.Indexed()
        where condition.Key.IsSatisfy(value, this.Parameters.SourceId.DeployDatabaseType)
        select new int?(condition.Value)).
        FirstOrDefault();

      const string message =
        "Step {0, 6}: Value = {1:F}, Condition #{2} ({3})";
      const string nullConditionMessage = "Step {0, 6}: Value = {1:F}, No conditions found.";

      log.Print(conditionIndex != null ? message : nullConditionMessage, step, value, conditionIndex, conditionIndex != null ? bottleneck.Conditions[conditionIndex.Value] : (FilterValue) null);
      return conditionIndex;
    }

    #endregion Apply Bottlenecks

    #endregion Public methods
  }
}
