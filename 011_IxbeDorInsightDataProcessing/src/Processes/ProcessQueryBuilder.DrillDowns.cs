/*
 * Builds the query result for a process's drill-down columns. BuildDrillDownsResult gets a base
 * query and a shared context from BuildCore, inner-joins any earlier results on instance id and
 * reuses their drill-down expressions. It builds the remaining expressions from the context,
 * optionally wraps them in the custom filters and appends them as columns. The private helpers
 * turn a DrillDownKey into a typed SQL expression by its kind, reading instances, properties and
 * project definitions from the context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
  /// <summary>
  /// Provides a <see cref="ProcessValueResult"/> builder for specifies <see cref="IxbeDor.Insight.DataDefs.Process.Process"/>.
  /// </summary>
  internal sealed partial class ProcessQueryBuilder
  {
    [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
    public ProcessValueResult BuildDrillDownsResult(string tableName, bool skipInstanceId, Func<DrillDownKey, ProcessDrillDownColumn> drilldownFactory = null, params ProcessValueResult[] instances)
    {
      // Any attribute makes the call throw before any query is built, because this path produces
      // no attribute columns.
      if (Parameters.Attributes.Any())
        throw new InvalidOperationException($"Attributes ({string.Join(", ", Parameters.Attributes)}) does not supported.");

      // Item1 is the query item that receives joins and columns; Item2 is the context the
      // expression builders read and may add joins and queries to.
      var build = BuildCore(Parameters.ItemKind, null, true);
      var processQueryItem = build.Item1;
      var context = build.Item2;

      IDictionary<DrillDownKey, ITypedExpression<ISqlExpression>> drilldownResults = null;
      // With null or empty instances, drilldownResults stays null and every drill-down expression
      // is built from the context.
      if ((instances != null) && instances.Any())
      {
        drilldownResults = new Dictionary<DrillDownKey, ITypedExpression<ISqlExpression>>(instances.Length);
        var contextInstanceId = context.Instances.InstanceId.Expression;

        foreach (var instance in instances)
        {
          if (instance == null)
            throw new ArgumentException($"One of the specified {nameof(instances)} is null.", nameof(instances));

          if (instance.Metadata.ObjectId != Parameters.ObjectId)
            throw new ArgumentException($"One of the specified {nameof(instances)} (\"{instance.Metadata.ObjectId}\") does not equal current (\"{nameof(ObjectId)}\").", nameof(instances));

          if (instance.InstanceId == null)
            throw new ArgumentException($"One of the specified {nameof(instances)} does not contain an {nameof(instance.InstanceId)}.", nameof(instances));

          // An inner join on equal instance ids keeps only rows whose instance id appears in every
          // supplied result.
          var condition = instance.InstanceId.Expression.MakeEquals(contextInstanceId);
          var join = SqlJoin.Inner(instance.Table, condition);
          processQueryItem.Query.AppendJoin(join);

          foreach (var drilldown in instance.DrillDowns)
          {
            // When several instances supply the same key, the first one wins and later duplicates
            // are ignored.
            if (!drilldownResults.ContainsKey(drilldown.Key.Key))
              drilldownResults.Add(drilldown.Key.Key, drilldown.Value);
          }
        }
      }

      var factory = drilldownFactory ?? ProcessDrillDownColumn.Factory;

      // Position of the first drill-down column: with 3 query columns it is 3, or 2 when
      // skipInstanceId is set, because the instance id column is removed from the copy below.
      var startIndex = processQueryItem.Query.Columns.Count + (!skipInstanceId ? 0 : -1);

      // Snapshots taken before building projections, so joins and queries added while building
      // them can be detected afterwards.
      var instancesSqlJoins = context.Joins.ToList();
      var instancesQueries = context.Queries.ToList();

      // Only keys with IsProcess become columns. An expression taken from a joined instance is
      // preferred over building one. The Indexed position plus startIndex gives the SQL column,
      // e.g. the second process drill-down with startIndex 3 lands at 4.
      var projections = Parameters.DrillDowns
        .Where(item => item.Key.IsProcess)
        .Indexed()
        .Select(item => new { item, drillDownExpression = (drilldownResults == null ? null : drilldownResults.GetValueOrDefault(item.Key.Key, (ITypedExpression<ISqlExpression>)null)) ?? BuildProcessDrillDownExpression(context, item.Key.Key) })
        .Select(item => new { item, drillDownExpression = context.Parameters.ApplyProcessDrilldownFiltersToDrilldownValues ? ApplyFiltersToProcessDrillDownExpression(context, item.drillDownExpression) : item.drillDownExpression })
        .Select(a => new { a, index = new ExpressionIndex(a.drillDownExpression, a.item.item.Value + startIndex) })
        .Select(a => new { a, column = factory(a.a.item.item.Key.Key) })
        .Select(a => Pair.Create(a.column, a.a.index))
        .ToOrderedDictionary();

      if (context.Joins.Count > instancesSqlJoins.Count)
      {
        // сохраняем лишние присоединения так как они нужны для вычисления свойств
        processQueryItem.Query.JoinedTables.Add(context.Joins.Except(instancesSqlJoins));
        processQueryItem.Queries.Add(context.Queries.Except(instancesQueries));
      }

      // A null instance id tells ProcessValueQuery that the result carries no instance id column.
      var instanceId = !skipInstanceId ? processQueryItem.InstanceId : null;
      SqlSelect queryItemQuery;
      if (skipInstanceId)
      {
        // skip instance id
        queryItemQuery = processQueryItem.Query.MakeCopy();
        queryItemQuery.Columns.RemoveAt(processQueryItem.InstanceId.Index);
      }
      else
      {
        queryItemQuery = processQueryItem.Query;
      }

      // Properties after the removed instance id column shift down by one (instance id at 0,
      // property at 2 becomes 1); those before it keep their index.
      var properties = processQueryItem.Properties.Select(item => skipInstanceId && item.Value.Index > processQueryItem.InstanceId.Index ? Pair.Create(item.Key, item.Value.Offset(-1)) : item);

      // Appended after all existing columns, which is what the startIndex offsets assumed.
      queryItemQuery.Columns.Add(projections.Values.Expressions());

      var processValueQuery = new ProcessValueQuery(queryItemQuery, processQueryItem.Metadata, instanceId, properties, projections, processQueryItem.Queries);

      var keys = ProcessValueQueryBuilder.GetKeys(Process);

      return new ProcessValueResult(tableName, processValueQuery, keys);
    }

    private static ITypedExpression<ISqlExpression> BuildDrillDownExpression(QueryBuilderContext context, DrillDownKey key)
    {
      // Dimension and DateTime keys are handled here; any other kind is accepted only when the key
      // is a process key.
      switch (key.Kind)
      {
        case DrillDownKind.Dimension:
          return BuildDimensionDrillDownExpression(context, key.DimensionId);

        case DrillDownKind.DateTime:
          return BuildTimeDrillDownExpression(context, key.Frequency);

        default:
          if (key.IsProcess)
            return BuildProcessDrillDownExpression(context, key);

          throw DrillDownKey.UnsupportedKind(key);
      }
    }

    private static ITypedExpression<ISqlExpression> BuildTimeDrillDownExpression(QueryBuilderContext context, ETimeInterval frequency)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      // Buckets each instance by the start of the interval, in the context's calendar, that
      // contains its Changed value.
      return context.Instances.Changed.Expression.IntervalStart(frequency, context.Parameters.Calendar)
        .Typed(MetadataType.DateTime);
    }

    private static ITypedExpression<ISqlExpression> BuildDimensionDrillDownExpression(QueryBuilderContext context, string dimensionId)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      if (string.IsNullOrEmpty(dimensionId))
        throw new ArgumentNullException(nameof(dimensionId));

      // The dimension value is the instance property stored under the dimension id.
      return context.Instances.Properties[dimensionId];
    }

    private static ITypedExpression<ISqlExpression> BuildProcessDrillDownExpression(QueryBuilderContext context, DrillDownKey key)
    {
      switch (key.Kind)
      {
        case DrillDownKind.SwimlaneGroup:
          return BuildSwimlaneGroupDrillDownExpression(context, key.ProcessId);

        case DrillDownKind.ProcessFilterDefinition:
          return BuildProcessFilterDefinitionDrillDownExpression(context, key.ProcessFilterDefinitionId);

        case DrillDownKind.ProcessStep:
          return BuildProcessStepDrillDownExpression(context);

        case DrillDownKind.ProcessTransition:
          return BuildProcessTransitionDrillDownExpression(context);

        default:
          throw DrillDownKey.UnsupportedKind(key);
      }
    }

    private static ITypedExpression<ISqlExpression> ApplyFiltersToProcessDrillDownExpression(QueryBuilderContext context, ITypedExpression<ISqlExpression> expression)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));
      if (expression == null)
        throw new ArgumentNullException(nameof(expression));

      var filter = GetCustomFiltersExpression(context, context.Parameters);
      // A False filter can never pass, so the value becomes a constant NULL of the original type.
      if (filter?.Kind == ObjectExpressionKind.False)
        return ((ISqlExpression)SqlExtensions.Null).ShadowCopy().Typed(expression.Type);

      if (filter != null)
      {
        // Yields the drill-down value where the filter holds and NULL elsewhere; with no filter
        // the expression is returned unchanged.
        return SqlExtensions.IfThenElse(BuildExpression(context, filter).Math(), expression.Expression, ((ISqlExpression)SqlExtensions.Null).ShadowCopy())
          .Typed(expression.Type);
      }

      return expression;
    }

    private static ITypedExpression<ISqlExpression> BuildSwimlaneGroupDrillDownExpression(QueryBuilderContext context, ObjectId processId)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      // Maps each lane of every swimlane group under the process to a pair (step-index sequence
      // string, group id); groups with null lanes are skipped.
      var pathConstants = context.Project.SwimlaneGroups.GetAllByParent(processId)
        .Where(item => item.ProcessLanes != null)
        .SelectMany(item => item.ProcessLanes, (item, lane) => new { item, lane })
        .Select(a => new { a, path = a.lane.StepIndexes.ToSequenceString() })
        .Select(a => new KeyValuePair<ISqlExpression, ISqlExpression>(new SqlConstant(a.path), new SqlConstant(((DocumentBase)a.a.item).Id)))
        .ToArray();

      // With no lanes there is nothing to match, so every row gets a NULL group id.
      if (!pathConstants.Any())
        return ((ISqlExpression)SqlExtensions.Null).ShadowCopy().Typed(MetadataType.NullableGuid);

      // Compares the instance's full path with each lane path; a match gives that group's id and
      // anything else gives OtherSwimlaneGroupId.
      return new SqlCase(context.Instances.FullPath.Expression, OtherSwimlaneGroupId.ShadowCopy(), pathConstants)
        .Typed(MetadataType.NullableGuid)
        ;
    }

    private static ITypedExpression<ISqlExpression> BuildProcessFilterDefinitionDrillDownExpression(QueryBuilderContext context, ObjectId filterId)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      // A null filter expression means the definition imposes no condition, so every instance is
      // counted as 1.
      var filer = context.Project.ProcessFilterDefinitions[filterId].ProcessFilterOptions.ToExpression(context.Project, context.Metadata.ObjectId);
      ISqlExpression result;
      if (filer == null)
      {
        result = ((ISqlExpression)SqlExtensions.One).ShadowCopy();
      }
      else
      {
        // When the filter evaluates to a constant boolean, the column is constant 1 or 0;
        // otherwise a CASE gives 1 where the SQL form of the filter holds and 0 elsewhere.
        var value = filer.GetBooleanValue(context.ExpressionCalculatorParameters);
        if (value != null)
          result = value.Value ? ((ISqlExpression)SqlExtensions.One).ShadowCopy() : ((ISqlExpression)SqlExtensions.Zero).ShadowCopy();
        else
          result = new SqlCase(new KeyValuePair<ISqlExpression, ISqlExpression>(new SqlMathExpression(BuildExpression(context, filer)), SqlExtensions.One), (ISqlExpression)SqlExtensions.Zero);
      }

      return result.Typed(DrillDownTypes.ProcessFilterDefinition);
    }

    private static ITypedExpression<ISqlExpression> BuildProcessStepDrillDownExpression(QueryBuilderContext context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      // The step expression already held by the context is returned without wrapping.
      return context.Instances.Step;
    }
  }
}
