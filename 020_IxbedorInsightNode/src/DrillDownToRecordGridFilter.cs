/*
 * Turns the data filter of the metric chosen for drill-down into a predicate over result rows.
 * Build looks up that metric and, for standard on-demand or saved kinds, takes the filter of the
 * first root source of its mapping. DataFilter compiles that statement into an expression tree
 * whose field operands read row cells through CreateAccessor. CreateAccessor matches a field id to
 * a series name or a drill-down dimension by its position in the query parameters. Build returns
 * null when there is nothing to filter by.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node
{
   public static class DrillDownToRecordGridFilter
   {
      [CanBeNull]
      public static Func<ResultRow, bool> Build([NotNull] ObjectQueryParameters parameters, [NotNull] Project project)
      {
         if (parameters == null) throw new ArgumentNullException("parameters");
         if (project == null) throw new ArgumentNullException("project");

         // Without a metric to drill into there is no filter.
         if (!parameters.MetricIdForDrillDownToRecords.HasValue)
         {
            return null;
         }

         Metric kpi = project.Metrics[parameters.MetricIdForDrillDownToRecords.Value];
         var filters = new List<Func<ResultRow, bool>>();

         // Other metric kinds add no filter, so Build returns null for them.
         switch (kpi.Kind())
         {
            case MetricKind.StandardOnDemand:
            case MetricKind.StandardSaved:
               var analyticKpi = (StandardMetric)kpi;

               DataSource dataSource = (DataSource)project.SolutionConfiguration.DataSource.Document;
               // Only the filter of the first root source is used.
               BaseStatement dataFilter = analyticKpi.DBMapping.RootSources[0].DataFilter;
               if (dataFilter.IsNullOrEmpty() == false)
               {
                  Func<ResultRow, bool> f = DataFilter(parameters, project, dataFilter);
                  filters.Add(f);
               }

               // no need for TimePeriodCondition because counting is still there

               // no need for COE condition because it is counted in Time drilldown
               break;
         }

         if (filters.Count == 0)
         {
            return null;
         }

         if (filters.Count == 1)
         {
            return filters.Single();
         }

         // A row passes only if every filter accepts it, and All stops at the first false.
         return item => filters.All(f => f(item));
      }

      [CanBeNull]
      static Func<ResultRow, object> CreateAccessor([NotNull] string name, [NotNull] ObjectQueryParameters parameters)
      {
         if (parameters == null) throw new ArgumentNullException("parameters");

         // Series names are searched before drill-down dimension ids, so a name found in both
         // reads the series cell. The returned closure keeps the found index, so rows must hold
         // their values and drill-downs in the same order as these parameters.
         int seriesIdx = parameters.Serieses.IndexOf(item => item.Name == name);

         if (seriesIdx >= 0)
         {
            return row => row.Values[seriesIdx].Value;
         }

         int drillDownIdx = parameters.DrillDowns.IndexOf(item => item.Key.DimensionId == name);

         if (drillDownIdx >= 0)
         {
            return row => row.DrillDowns[drillDownIdx].Value;
         }

         // Null tells DataFilter that no row holds this field.
         return null;
      }

      [NotNull]
      static Func<ResultRow, bool> DataFilter([NotNull] ObjectQueryParameters parameters, [NotNull] Project project, [NotNull] BaseStatement dataFilter)
      {
         if (parameters == null) throw new ArgumentNullException("parameters");
         if (project == null) throw new ArgumentNullException("project");
         if (dataFilter == null) throw new ArgumentNullException("dataFilter");

         var rowType = typeof(ResultRow);
         ParameterExpression rowParameter = Expression.Parameter(rowType, "row");
         Func<FieldOperand, Expression> getAccessor = fieldOperand =>
            {
               Func<ResultRow, object> accessor = CreateAccessor(fieldOperand.FieldId, parameters);
               if (accessor == null)
               {
                  // The field is not present in the result rows, so it reads as the type's default value.
                  return Expression.Default(fieldOperand.ValueType.GetRuntimeType(false));
               }
               // The accessor delegate is called through its target object and method, so the
               // compiled filter runs the same closure on the row parameter.
               var call = Expression.Call(Expression.Constant(accessor.Target), accessor.Method, rowParameter);
               Type type = fieldOperand.ValueType.GetRuntimeType(false);
               // The object cell value is converted to the operand's runtime type, for example
               // unboxing a stored int for an Int32 operand.
               return Expression.Convert(call, type);
            };

         // The visitor builds the filter body and asks getAccessor for every field operand. The
         // body is then wrapped in a lambda over rowParameter and compiled on each call to
         // DataFilter.
         Expression dataFilterExpression = StatementExpressionVisitor.VisitStatement(project, null, dataFilter, getAccessor, null, parameters.Calendar);
         var lambda = Expression.Lambda<Func<ResultRow, bool>>(dataFilterExpression, rowParameter);
         return lambda.Compile();
      }
   }
}
