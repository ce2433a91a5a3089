/*
 * Gathers into a set the instance filters reachable from a process expression, following filter
 * definitions into their nested expressions. The caller constructs the finder with Parameters and
 * supplies the set. Each visited filter is added, its definition is fetched, and a new finder with
 * copied state walks the definition's expression into the same set. Recursion always follows
 * filters whose ProcessId matches the queried process's ObjectId, but follows filters of other
 * processes only when IsExpandOtherProcesses is set.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class OtherInstanceFilterFinder
        : ObjectExpressionContextualVisitor<ISet<InstanceFilterExpression>>
    {
      //================================================================

      public OtherInstanceFilterFinder(Parameters parameters)
          : base(new VisitorState(parameters))
      {
      }

      //================================================================

      private VisitorState State => (VisitorState)base.State;

      //================================================================

      protected override ISet<InstanceFilterExpression> VisitInstanceFilter(
          InstanceFilterExpression expression,
          ISet<InstanceFilterExpression> context)
      {
        if (expression == null)
          throw new ArgumentNullException(nameof(expression));

        if (context == null)
          throw new ArgumentNullException(nameof(context));

        // Add returns false for a filter already seen, which ends the walk there and prevents
        // endless recursion through filters that reference each other. A filter stays in the set
        // even when its definition has no expression.
        if (context.Add(expression) == false)
          return context;

        var subProcessFilterExpression = State.GetQueryProcessFilterDefinition(expression).Expression;
        if (subProcessFilterExpression != null)
        {
          if (expression.ProcessId != State.QueryParameters.ObjectId)
          {
            context.Add(expression);
          }

          // Example: with IsExpandOtherProcesses false, a filter belonging to another process is
          // recorded, but its definition is not walked, so filters nested inside it are not
          // collected.
          if (expression.ProcessId == State.QueryParameters.ObjectId || State.IsExpandOtherProcesses)
          {
            var parameters = new Parameters
            {
                QueryParameters = State.QueryParameters,
                IsExpandOtherProcesses = State.IsExpandOtherProcesses,
            };

            // CopyTo moves the base visitor state into the new parameters; the two values specific
            // to this finder are set just above.
            State.CopyTo(parameters);

            var otherInstanceFilterFinder = new OtherInstanceFilterFinder(parameters);
            context = otherInstanceFilterFinder.Visit(subProcessFilterExpression, context);
          }
        }

        return context;
      }

      //================================================================

      public class Parameters
          : ObjectExpressionContextualVisitor<ISet<InstanceFilterExpression>>.Parameters
      {
        //================================================================

        public ProcessReaderParameters QueryParameters { get; set; }

        /// <summary>
        /// When false, the definitions of filters owned by processes other than the queried one are
        /// not descended into.
        /// </summary>
        public bool IsExpandOtherProcesses { get; set; }
      }

      //================================================================

      private class VisitorState
          : ObjectExpressionContextualVisitor<ISet<InstanceFilterExpression>>.VisitorState
      {

        //================================================================

        public VisitorState(Parameters parameters)
            : base(parameters)
        {
          if (parameters == null)
            throw new ArgumentNullException(nameof(parameters));

          if (parameters.QueryParameters == null)
            throw new ArgumentException($"{nameof(parameters)}.{nameof(parameters.QueryParameters)} == null", nameof(parameters));

          QueryParameters = parameters.QueryParameters;
          IsExpandOtherProcesses = parameters.IsExpandOtherProcesses;
        }

        //================================================================

        public ProcessReaderParameters QueryParameters { get; }

        public bool IsExpandOtherProcesses { get; }

        //================================================================

        public QueryProcessFilterDefinition GetQueryProcessFilterDefinition(InstanceFilterExpression expression)
        {
          // Definitions registered in the reader parameters under the filter's ObjectId win.
          // Otherwise one is created from the stored document and the state's Project.
          return QueryParameters.ProcessFilterDefinitions.GetItemOrDefault(expression.ObjectId)
              ?? QueryProcessFilterDefinition.Create(GetDocument<ProcessFilterDefinition>(expression.ObjectId, expression), Project);
        }
      }
    }
}
