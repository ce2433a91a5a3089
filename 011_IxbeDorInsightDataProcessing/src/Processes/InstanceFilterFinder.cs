/*
 * Collects the instance filters that a process expression reaches, either directly or through the
 * definitions of other filters, and maps each one to the expression that defines it. The public
 * FindAll creates one mutable dictionary and a visitor. Each visited instance filter looks up its
 * definition, records it, and starts a fresh visitor on the definition's expression with the same
 * dictionary, so nested filters are followed to any depth. The dictionary also serves as the
 * visited set, which stops repeated work and cycles. The caller gets it back wrapped as read-only.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class InstanceFilterFinder
        : ObjectExpressionContextualVisitor<IDictionary<InstanceFilterExpression, ObjectExpression>>
    {
      //================================================================

      private InstanceFilterFinder(Parameters parameters)
          : base(new VisitorState(parameters))
      {
      }

      //================================================================

      private VisitorState State => (VisitorState)base.State;

      //================================================================

      public static IReadOnlyDictionary<InstanceFilterExpression, ObjectExpression> FindAll(
          ObjectExpression expression,
          Project project,
          ProcessReaderParameters parameters)
      {
        // Project and the reader parameters are passed to the state constructor through
        // Parameters; that constructor rejects a null QueryParameters with ArgumentException.
        var initParams = new Parameters
        {
            Project = project,
            QueryParameters = parameters,
        };

        // Every nested visit shares this one dictionary; it starts empty and only grows.
        var context = new Dictionary<InstanceFilterExpression, ObjectExpression>();

        return FindAll(
            expression,
            initParams,
            context
        ).AsReadOnly();
      }

      //================================================================

      private static IDictionary<InstanceFilterExpression, ObjectExpression> FindAll(
          ObjectExpression expression,
          Parameters parameters,
          IDictionary<InstanceFilterExpression, ObjectExpression> context)
      {
        // Each call builds a new visitor, so a definition's expression is walked with state built
        // from the parameters passed here.
        var finder = new InstanceFilterFinder(parameters);
        return finder.Visit(expression, context);
      }

      //================================================================

      protected override IDictionary<InstanceFilterExpression, ObjectExpression> VisitInstanceFilter(
          InstanceFilterExpression expression,
          IDictionary<InstanceFilterExpression, ObjectExpression> context)
      {
        if (expression == null)
          throw new ArgumentNullException(nameof(expression));

        if (context == null)
          throw new ArgumentNullException(nameof(context));

        // If the filter is already recorded, returning early stops a filter that refers back to
        // itself, directly or through others, from recursing forever.
        if (context.ContainsKey(expression))
          return context;

        // Definitions supplied in the reader parameters take precedence. Only when none is
        // registered for the filter's ObjectId is one built from the stored document.
        var definition = State.GetQueryProcessFilterDefinition(expression);
        if (definition.Expression != null)
        {
          // The entry is added before the recursive walk, so a cycle back to this filter hits the
          // ContainsKey check above. A definition without an expression is never recorded, so
          // meeting the same filter again repeats the lookup.
          context.Add(expression, definition.Expression);
          var definitionParameters = State.CreateParameters();

          context = FindAll(definition.Expression, definitionParameters, context);
        }

        return context;
      }

      //================================================================

      private sealed class VisitorState
          : ObjectExpressionContextualVisitor<IDictionary<InstanceFilterExpression, ObjectExpression>>.VisitorState
      {
        //================================================================

        public VisitorState(Parameters parameters)
            : base(parameters)
        {
          if (parameters == null)
            throw new ArgumentNullException(nameof(parameters));

          if (parameters.QueryParameters == null)
            throw new ArgumentException($"{nameof(parameters.QueryParameters)} == null", nameof(parameters));

          QueryParameters = parameters.QueryParameters;
        }

        //================================================================

        public ProcessReaderParameters QueryParameters { get; }

        //================================================================

        public QueryProcessFilterDefinition GetQueryProcessFilterDefinition(InstanceFilterExpression expression)
        {
          // The lookup key is the filter's ObjectId. Create receives the document fetched for that
          // id together with the state's Project.
          return QueryParameters.ProcessFilterDefinitions.GetItemOrDefault(expression.ObjectId)
              ?? QueryProcessFilterDefinition.Create(GetDocument<ProcessFilterDefinition>(expression.ObjectId, expression), Project);
        }

        //================================================================

        public Parameters CreateParameters()
        {
          var parameters = new Parameters
          {
              QueryParameters = QueryParameters,
          };

          // CopyFrom carries over the base contextual state of this visitor. QueryParameters is
          // set explicitly because it belongs only to this finder.
          parameters.CopyFrom<ObjectExpression>(this);
          return parameters;
        }
      }

      //================================================================

      private class Parameters
          : ObjectExpressionContextualVisitor<IDictionary<InstanceFilterExpression, ObjectExpression>>.Parameters
      {
        //================================================================

        public ProcessReaderParameters QueryParameters { get; set; }
      }
    }
}
