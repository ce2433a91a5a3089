/*
 * Walks a tree of object expressions and carries one context value from step to step. A subclass
 * builds its result by returning an updated context from whichever hooks it overrides. Each
 * expression kind has a visiting hook, a body and a visited hook. An internal DoVisit method runs
 * these three in that order, and it skips the body and the visited hook when the visiting hook
 * clears its continue flag. Kind-specific hooks forward to a category hook (unary, binary,
 * function, process filter, metadata item or stored document) and then to the generic expression
 * hooks, so one override can cover a whole family. Composite bodies pass each child back through
 * AcceptVisitor with the latest context, and a VisitorState kept for the visitor's life stores the
 * contexts assigned to named variables.
 */
using System;


namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// TContext is both the input and the output of every hook: each method receives the context
    /// produced so far and returns the one the next step will see. With an immutable TContext,
    /// nothing changes unless some hook returns a new value. With a mutable TContext, hooks may
    /// instead change it in place and return the same reference.
    /// </summary>
    public abstract class ObjectExpressionContextualVisitor<TContext>
    {
        #region Core expressions

        /// <summary>
        /// Every visiting hook ends its forwarding chain here unless an override on the way stops
        /// it, so overriding this one method intercepts each node before its body runs. Setting
        /// continueVisiting to false makes the DoVisit method return this hook's context at once,
        /// skipping the node's body, its children and its visited hook.
        /// </summary>
        protected virtual TContext OnExpressionVisiting(ObjectExpression expression, TContext context, out bool continueVisiting)
        {
            // The default is to descend. C# requires any override to assign the out flag on every
            // path before returning.
            continueVisiting = true;
            // The context passes through untouched, so the default walk adds nothing of its own at
            // the pre-order step.
            return context;
        }

        /// <summary>
        /// Final post-order hook for every kind. It is reached only when the visiting hook let the
        /// body run, and it receives the context as it stands after the body and any children,
        /// which makes it the natural place for bottom-up results. Example with an int context: if
        /// the children moved it from 1 to 3, whatever this returns (say 3 + 1 = 4) becomes the
        /// node's result.
        /// </summary>
        protected virtual TContext OnExpressionVisited(ObjectExpression expression, TContext context)
        {
            return context;
        }

        #endregion

        #region MetadataItem-based expressions

        /// <summary>
        /// Shared visiting hook for record fields, metric dimensions, process properties and
        /// process attributes. Their own hooks forward here before reaching the generic hook, so a
        /// false flag set here stops all four kinds.
        /// </summary>
        protected virtual TContext OnMetadataItemVisiting(MetadataItemExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Visited counterpart for the same four metadata kinds. Overriding it changes their post
        /// step together and leaves every other kind alone.
        /// </summary>
        protected virtual TContext OnMetadataItemVisited(MetadataItemExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region ProcessFilter-based expressions

        /// <summary>
        /// Category hook for the six process filter kinds: missing steps, step repetition,
        /// transition between steps, pattern, swimlane groups and instance filter. None of these
        /// has a body that walks children in the base class.
        /// </summary>
        protected virtual TContext OnProcessFilterVisiting(ProcessFilterExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Post hook for the same six process filter kinds. It receives the context returned by
        /// their bodies, which in the base class is the context that entered the body, unchanged.
        /// </summary>
        protected virtual TContext OnProcessFilterVisited(ProcessFilterExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Unary-based expressions

        /// <summary>
        /// Category hook for Not, IsNull, IsNotNull, BitwiseNot, Plus and Minus. These are the
        /// kinds whose bodies walk their operand through ObjectExpressionVisitors.VisitUnary.
        /// </summary>
        protected virtual TContext OnUnaryVisiting(UnaryExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Runs after the operand has been walked, so an override here sees the context the operand
        /// produced.
        /// </summary>
        protected virtual TContext OnUnaryVisited(UnaryExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Binary-based expressions

        /// <summary>
        /// Category hook for the sixteen binary kinds: logical, comparison, arithmetic and bitwise
        /// alike. Returning false here skips both operands of any of them at once.
        /// </summary>
        protected virtual TContext OnBinaryVisiting(BinaryExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Post hook for all sixteen binary kinds. The context it receives has already passed
        /// through both operands.
        /// </summary>
        protected virtual TContext OnBinaryVisited(BinaryExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Function-based expressions

        /// <summary>
        /// Category hook for the six function kinds: database, special aggregation, the three
        /// business-date kinds and RFunction. Each of their bodies walks arguments through
        /// ObjectExpressionVisitors.VisitFunction.
        /// </summary>
        protected virtual TContext OnFunctionVisiting(FunctionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Runs after every argument has been walked, so the context here reflects the whole
        /// argument list.
        /// </summary>
        protected virtual TContext OnFunctionVisited(FunctionExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region StoredDocument-based expressions

        /// <summary>
        /// Category hook for stored constants, stored parameters and custom calendars. These three
        /// kinds go from here straight to the generic hook and never through the metadata item
        /// hooks.
        /// </summary>
        protected virtual TContext OnStoredDocumentVisiting(StoredDocumentExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Post hook for the three stored document kinds, reached only when their visiting chain
        /// left the flag true.
        /// </summary>
        protected virtual TContext OnStoredDocumentVisited(StoredDocumentExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Null

        /// <summary>
        /// Null belongs to no category, so its visiting hook forwards straight to the generic one.
        /// </summary>
        protected virtual TContext OnNullVisiting(NullExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// A Null node has no children to walk, so the body defers to VisitDefault. Overriding
        /// VisitDefault therefore changes Null together with every other leaf kind that uses it.
        /// </summary>
        protected virtual TContext VisitNull(NullExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Reached only after VisitNull has returned, with the context that VisitNull produced.
        /// </summary>
        protected virtual TContext OnNullVisited(NullExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region True

        /// <summary>
        /// The True literal, like Null, has no category and forwards directly to the generic
        /// visiting hook.
        /// </summary>
        protected virtual TContext OnTrueVisiting(TrueExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body: nothing beneath a True node is walked, and the result is whatever
        /// VisitDefault returns.
        /// </summary>
        protected virtual TContext VisitTrue(TrueExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for True. It is skipped when OnTrueVisiting, or any hook it forwards to, sets
        /// the flag to false.
        /// </summary>
        protected virtual TContext OnTrueVisited(TrueExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region False

        /// <summary>
        /// The False literal forwards directly to the generic visiting hook, the same route True
        /// takes.
        /// </summary>
        protected virtual TContext OnFalseVisiting(FalseExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for False. Override this method, rather than VisitDefault, to treat False
        /// apart from the other leaf kinds.
        /// </summary>
        protected virtual TContext VisitFalse(FalseExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for False, which receives the context returned by VisitFalse.
        /// </summary>
        protected virtual TContext OnFalseVisited(FalseExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Constant

        /// <summary>
        /// Constants have no category hook. An override here affects only ConstantExpression, not
        /// the stored constant kind, which has its own chain through the stored document hooks.
        /// </summary>
        protected virtual TContext OnConstantVisiting(ConstantExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// The base class walks nothing inside a constant, so the constant's value reaches the
        /// context only if a subclass reads it in an override.
        /// </summary>
        protected virtual TContext VisitConstant(ConstantExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for constants, reached after VisitConstant.
        /// </summary>
        protected virtual TContext OnConstantVisited(ConstantExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Direct

        /// <summary>
        /// Direct expressions forward straight to the generic visiting hook.
        /// </summary>
        protected virtual TContext OnDirectVisiting(DirectExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for direct expressions. The base class walks no sub-expressions of a
        /// DirectExpression.
        /// </summary>
        protected virtual TContext VisitDirect(DirectExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for direct expressions, reached only when the flag stayed true.
        /// </summary>
        protected virtual TContext OnDirectVisited(DirectExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region DatabaseColumn

        /// <summary>
        /// Database columns have no category hook of their own and are not routed through the
        /// metadata item hooks.
        /// </summary>
        protected virtual TContext OnDatabaseColumnVisiting(DatabaseColumnExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for database columns. A subclass that collects column references would
        /// override this method or the visiting hook.
        /// </summary>
        protected virtual TContext VisitDatabaseColumn(DatabaseColumnExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for database columns, taking the context returned by VisitDatabaseColumn.
        /// </summary>
        protected virtual TContext OnDatabaseColumnVisited(DatabaseColumnExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region ExternalParameter

        /// <summary>
        /// External parameters forward directly to the generic visiting hook. They are separate
        /// from stored parameters, which go through the stored document hooks.
        /// </summary>
        protected virtual TContext OnExternalParameterVisiting(ExternalParameterExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for external parameters, which falls through to VisitDefault.
        /// </summary>
        protected virtual TContext VisitExternalParameter(ExternalParameterExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for external parameters.
        /// </summary>
        protected virtual TContext OnExternalParameterVisited(ExternalParameterExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region StoredConstant

        /// <summary>
        /// Routes through the stored document hook rather than straight to the generic one, so an
        /// override of OnStoredDocumentVisiting sees stored constants before the generic hook does.
        /// </summary>
        protected virtual TContext OnStoredConstantVisiting(StoredConstantExpression expression, TContext context, out bool continueVisiting)
        {
            return OnStoredDocumentVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// No sub-expressions are walked. The result is whatever VisitDefault returns.
        /// </summary>
        protected virtual TContext VisitStoredConstant(StoredConstantExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook routed through OnStoredDocumentVisited, so category-level post logic also
        /// applies to stored constants.
        /// </summary>
        protected virtual TContext OnStoredConstantVisited(StoredConstantExpression expression, TContext context)
        {
            return OnStoredDocumentVisited(expression, context);
        }

        #endregion

        #region StoredParameter

        /// <summary>
        /// Stored parameters share the stored document chain with stored constants and custom
        /// calendars.
        /// </summary>
        protected virtual TContext OnStoredParameterVisiting(StoredParameterExpression expression, TContext context, out bool continueVisiting)
        {
            return OnStoredDocumentVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for stored parameters, deferring to VisitDefault.
        /// </summary>
        protected virtual TContext VisitStoredParameter(StoredParameterExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for stored parameters, forwarded to the stored document post hook.
        /// </summary>
        protected virtual TContext OnStoredParameterVisited(StoredParameterExpression expression, TContext context)
        {
            return OnStoredDocumentVisited(expression, context);
        }

        #endregion

        #region CustomCalendar

        /// <summary>
        /// Custom calendars are in the stored document category, so a false flag from
        /// OnStoredDocumentVisiting also skips them.
        /// </summary>
        protected virtual TContext OnCustomCalendarVisiting(CustomCalendarExpression expression, TContext context, out bool continueVisiting)
        {
            return OnStoredDocumentVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body: the base class descends into nothing held by a custom calendar expression.
        /// </summary>
        protected virtual TContext VisitCustomCalendar(CustomCalendarExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for custom calendars, forwarded through the stored document category.
        /// </summary>
        protected virtual TContext OnCustomCalendarVisited(CustomCalendarExpression expression, TContext context)
        {
            return OnStoredDocumentVisited(expression, context);
        }

        #endregion

        #region RecordField

        /// <summary>
        /// Record fields go through the metadata item hook, then the generic hook. An override at
        /// either level sees them.
        /// </summary>
        protected virtual TContext OnRecordFieldVisiting(RecordFieldExpression expression, TContext context, out bool continueVisiting)
        {
            return OnMetadataItemVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for record fields, returning VisitDefault's result.
        /// </summary>
        protected virtual TContext VisitRecordField(RecordFieldExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for record fields, forwarded to OnMetadataItemVisited.
        /// </summary>
        protected virtual TContext OnRecordFieldVisited(RecordFieldExpression expression, TContext context)
        {
            return OnMetadataItemVisited(expression, context);
        }

        #endregion

        #region MetricDimension

        /// <summary>
        /// Metric dimensions join the metadata item chain, like record fields.
        /// </summary>
        protected virtual TContext OnMetricDimensionVisiting(MetricDimensionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnMetadataItemVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for metric dimensions. Nothing beneath them is walked by the base class.
        /// </summary>
        protected virtual TContext VisitMetricDimension(MetricDimensionExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for metric dimensions.
        /// </summary>
        protected virtual TContext OnMetricDimensionVisited(MetricDimensionExpression expression, TContext context)
        {
            return OnMetadataItemVisited(expression, context);
        }

        #endregion

        #region ProcessProperty

        /// <summary>
        /// Process properties are in the metadata item category, not the process filter category,
        /// despite the shared prefix.
        /// </summary>
        protected virtual TContext OnProcessPropertyVisiting(ProcessPropertyExpression expression, TContext context, out bool continueVisiting)
        {
            return OnMetadataItemVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for process properties, deferring to VisitDefault.
        /// </summary>
        protected virtual TContext VisitProcessProperty(ProcessPropertyExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for process properties, forwarded to the metadata item post hook.
        /// </summary>
        protected virtual TContext OnProcessPropertyVisited(ProcessPropertyExpression expression, TContext context)
        {
            return OnMetadataItemVisited(expression, context);
        }

        #endregion

        #region ProcessAttribute

        /// <summary>
        /// Process attributes also route through the metadata item hooks, not the process filter
        /// hooks.
        /// </summary>
        protected virtual TContext OnProcessAttributeVisiting(ProcessAttributeExpression expression, TContext context, out bool continueVisiting)
        {
            return OnMetadataItemVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for process attributes.
        /// </summary>
        protected virtual TContext VisitProcessAttribute(ProcessAttributeExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for process attributes.
        /// </summary>
        protected virtual TContext OnProcessAttributeVisited(ProcessAttributeExpression expression, TContext context)
        {
            return OnMetadataItemVisited(expression, context);
        }

        #endregion

        #region KnownVariable

        /// <summary>
        /// The variable hooks belong to no category. The bodies for both variable kinds sit near
        /// the end of the class, and unlike the other leaf-like kinds they do not use VisitDefault.
        /// </summary>
        protected virtual TContext OnNewVariableVisiting(NewVariableExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Post hook for a new variable. It receives the context that VisitNewVariable both stored
        /// and returned.
        /// </summary>
        protected virtual TContext OnNewVariableVisited(NewVariableExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        /// <summary>
        /// Visiting hook for a reference to a variable. Returning false skips the State lookup in
        /// VisitKnownVariable, so the context from this hook is returned instead.
        /// </summary>
        protected virtual TContext OnKnownVariableVisiting(KnownVariableExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Post hook for a variable reference. Its input is the context fetched from State, not the
        /// context that entered the node.
        /// </summary>
        protected virtual TContext OnKnownVariableVisited(KnownVariableExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region MetricInDerivedMetric

        /// <summary>
        /// Forwards directly to the generic hook, not to the function or metadata categories. Its
        /// body is a leaf through VisitDefault, so the base class walks nothing inside the
        /// referenced metric.
        /// </summary>
        protected virtual TContext OnMetricInDerivedMetricVisiting(MetricInDerivedMetricExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for metric references inside a derived metric. Override this method to descend
        /// into them.
        /// </summary>
        protected virtual TContext VisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for metric references inside a derived metric.
        /// </summary>
        protected virtual TContext OnMetricInDerivedMetricVisited(MetricInDerivedMetricExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region ProcessFilterMissingSteps

        /// <summary>
        /// First of the process filter kinds. Its visiting hook forwards to
        /// OnProcessFilterVisiting, then to the generic hook.
        /// </summary>
        protected virtual TContext OnProcessFilterMissingStepsVisiting(ProcessFilterMissingStepsExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// The base body walks no sub-expressions of a process filter. A subclass that needs them
        /// must override this method.
        /// </summary>
        protected virtual TContext VisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook forwarded to the process filter category.
        /// </summary>
        protected virtual TContext OnProcessFilterMissingStepsVisited(ProcessFilterMissingStepsExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region ProcessFilterStepRepetition

        /// <summary>
        /// Step repetition filters share the process filter chain.
        /// </summary>
        protected virtual TContext OnProcessFilterStepRepetitionVisiting(ProcessFilterStepRepetitionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for step repetition filters, deferring to VisitDefault.
        /// </summary>
        protected virtual TContext VisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for step repetition filters.
        /// </summary>
        protected virtual TContext OnProcessFilterStepRepetitionVisited(ProcessFilterStepRepetitionExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region ProcessFilterTransitionBetweenSteps

        /// <summary>
        /// Transition filters share the process filter chain, so an override of the category hook
        /// sees them too.
        /// </summary>
        protected virtual TContext OnProcessFilterTransitionBetweenStepsVisiting(ProcessFilterTransitionBetweenStepsExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for transition filters. No sub-expressions are walked here.
        /// </summary>
        protected virtual TContext VisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for transition filters.
        /// </summary>
        protected virtual TContext OnProcessFilterTransitionBetweenStepsVisited(ProcessFilterTransitionBetweenStepsExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region ProcessFilterPattern

        /// <summary>
        /// Pattern filters also forward to the process filter category hook.
        /// </summary>
        protected virtual TContext OnProcessFilterPatternVisiting(ProcessFilterPatternExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for pattern filters.
        /// </summary>
        protected virtual TContext VisitProcessFilterPattern(ProcessFilterPatternExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for pattern filters.
        /// </summary>
        protected virtual TContext OnProcessFilterPatternVisited(ProcessFilterPatternExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region SwimlaneGroups

        /// <summary>
        /// Swimlane groups are grouped with the process filter kinds, so they share that category's
        /// hooks.
        /// </summary>
        protected virtual TContext OnSwimlaneGroupsVisiting(SwimlaneGroupsExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for swimlane groups, returning VisitDefault's result.
        /// </summary>
        protected virtual TContext VisitSwimlaneGroups(SwimlaneGroupsExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for swimlane groups, forwarded to OnProcessFilterVisited.
        /// </summary>
        protected virtual TContext OnSwimlaneGroupsVisited(SwimlaneGroupsExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region InstanceFilter

        /// <summary>
        /// Instance filters are the sixth kind routed through OnProcessFilterVisiting.
        /// </summary>
        protected virtual TContext OnInstanceFilterVisiting(InstanceFilterExpression expression, TContext context, out bool continueVisiting)
        {
            return OnProcessFilterVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Leaf body for instance filters. The base class descends into nothing under them.
        /// </summary>
        protected virtual TContext VisitInstanceFilter(InstanceFilterExpression expression, TContext context)
        {
            return VisitDefault(expression, context);
        }

        /// <summary>
        /// Post hook for instance filters.
        /// </summary>
        protected virtual TContext OnInstanceFilterVisited(InstanceFilterExpression expression, TContext context)
        {
            return OnProcessFilterVisited(expression, context);
        }

        #endregion

        #region DatabaseFunction

        /// <summary>
        /// Database functions go through the function category hook before the generic hook.
        /// </summary>
        protected virtual TContext OnDatabaseFunctionVisiting(DatabaseFunctionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Starts from the incoming context and lets VisitFunction call the lambda once per
        /// argument it yields. Each call replaces the captured ctx with what that argument's
        /// AcceptVisitor returned, so arguments are chained in the order the helper chooses. With
        /// arguments a and b and a starting context c0, a turns c0 into c1, b turns c1 into c2, and
        /// c2 is returned. If the lambda is never called, c0 comes back.
        /// </summary>
        protected virtual TContext VisitDatabaseFunction(DatabaseFunctionExpression expression, TContext context)
        {
            // ctx is the running context shared with the lambda. It is read only after the helper
            // returns, because the lambda writes it during the call.
            var ctx = context;
            // Passing this, not a new visitor, makes each argument use the same overrides and the
            // same State.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for database functions. Its input already reflects every argument.
        /// </summary>
        protected virtual TContext OnDatabaseFunctionVisited(DatabaseFunctionExpression expression, TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region SpecialAggregationFunction

        /// <summary>
        /// Special aggregation functions use the function category chain.
        /// </summary>
        protected virtual TContext OnSpecialAggregationFunctionVisiting(
            SpecialAggregationFunctionExpression expression,
            TContext context,
            out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Threads the context through the arguments that VisitFunction yields, each receiving the
        /// previous argument's result, exactly as the database function body does.
        /// </summary>
        protected virtual TContext VisitSpecialAggregationFunction(
            SpecialAggregationFunctionExpression expression,
            TContext context)
        {
            // Local running context, updated by the lambda on each callback.
            var ctx = context;
            // Each argument is dispatched through its own AcceptVisitor, so nested kinds reach
            // their own hooks with the current context.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for special aggregation functions.
        /// </summary>
        protected virtual TContext OnSpecialAggregationFunctionVisited(
            SpecialAggregationFunctionExpression expression,
            TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region DateDiffBusinessFunction

        /// <summary>
        /// Business date difference functions use the function category chain.
        /// </summary>
        protected virtual TContext OnDateDiffBusinessFunctionVisiting(
            DateDiffBusinessFunctionExpression expression,
            TContext context,
            out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Arguments are walked one after another with the context chained between them. The helper
        /// decides which parts count as arguments.
        /// </summary>
        protected virtual TContext VisitDateDiffBusinessFunction(DateDiffBusinessFunctionExpression expression, TContext context)
        {
            // Holds the context as it evolves across arguments.
            var ctx = context;
            // If an argument's visit stops early through a false flag, its returned context still
            // becomes ctx for the next argument.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for business date difference functions.
        /// </summary>
        protected virtual TContext OnDateDiffBusinessFunctionVisited(DateDiffBusinessFunctionExpression expression, TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region DateAddBusinessFunction

        /// <summary>
        /// Business date addition functions forward to the function category hook.
        /// </summary>
        protected virtual TContext OnDateAddBusinessFunctionVisiting(DateAddBusinessFunctionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Same argument-chaining body as the other function kinds. An empty argument list returns
        /// the input context unchanged.
        /// </summary>
        protected virtual TContext VisitDateAddBusinessFunction(DateAddBusinessFunctionExpression expression, TContext context)
        {
            // Running context captured by the lambda below.
            var ctx = context;
            // Each callback overwrites ctx, so only the last argument's result survives to the
            // return.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for business date addition functions.
        /// </summary>
        protected virtual TContext OnDateAddBusinessFunctionVisited(DateAddBusinessFunctionExpression expression, TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region IsBusinessDateFunction

        /// <summary>
        /// The business date test function uses the function category chain.
        /// </summary>
        protected virtual TContext OnIsBusinessDateFunctionVisiting(
            IsBusinessDateFunctionExpression expression,
            TContext context,
            out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks the function's arguments through VisitFunction, feeding each the context left by
        /// the previous one.
        /// </summary>
        protected virtual TContext VisitIsBusinessDateFunction(IsBusinessDateFunctionExpression expression, TContext context)
        {
            // Starting point for the chain of argument visits.
            var ctx = context;
            // The lambda is the only writer of ctx while the helper runs.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for the business date test function.
        /// </summary>
        protected virtual TContext OnIsBusinessDateFunctionVisited(IsBusinessDateFunctionExpression expression, TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region RFunction

        /// <summary>
        /// RFunction expressions forward to the function category hook like the other five function
        /// kinds.
        /// </summary>
        protected virtual TContext OnRFunctionVisiting(RFunctionExpression expression, TContext context, out bool continueVisiting)
        {
            return OnFunctionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Argument walk identical in shape to the other function bodies. Override it to treat
        /// RFunction arguments differently.
        /// </summary>
        protected virtual TContext VisitRFunction(RFunctionExpression expression, TContext context)
        {
            // Running context for the argument chain.
            var ctx = context;
            // Arguments are visited with this visitor, so RFunction arguments reach the same hooks
            // as any other expression.
            ObjectExpressionVisitors.VisitFunction(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for RFunction expressions.
        /// </summary>
        protected virtual TContext OnRFunctionVisited(RFunctionExpression expression, TContext context)
        {
            return OnFunctionVisited(expression, context);
        }

        #endregion

        #region Like

        /// <summary>
        /// Like, Between, Case and In forward straight to the generic hook. They belong to no
        /// category, yet their bodies do walk children.
        /// </summary>
        protected virtual TContext OnLikeVisiting(LikeExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Uses the same running-context pattern as the function bodies, but
        /// ObjectExpressionVisitors.VisitLike supplies the children, so it decides which parts of
        /// the Like are visited and in what order.
        /// </summary>
        protected virtual TContext VisitLike(LikeExpression expression, TContext context)
        {
            // Context carried from one part of the Like to the next.
            var ctx = context;
            ObjectExpressionVisitors.VisitLike(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Like, reached after its parts have been walked.
        /// </summary>
        protected virtual TContext OnLikeVisited(LikeExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Between

        /// <summary>
        /// Between has no category hook, so an override of OnBinaryVisiting does not see it.
        /// </summary>
        protected virtual TContext OnBetweenVisiting(BetweenExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Children come from ObjectExpressionVisitors.VisitBetween, and the context is chained
        /// through them in the order that helper invokes the callback.
        /// </summary>
        protected virtual TContext VisitBetween(BetweenExpression expression, TContext context)
        {
            // Running context, overwritten by each child's result.
            var ctx = context;
            ObjectExpressionVisitors.VisitBetween(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Between, with the context left by its last visited child.
        /// </summary>
        protected virtual TContext OnBetweenVisited(BetweenExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Case

        /// <summary>
        /// Case expressions forward directly to the generic hook. Returning false there skips every
        /// branch.
        /// </summary>
        protected virtual TContext OnCaseVisiting(CaseExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// ObjectExpressionVisitors.VisitCase decides which parts of the Case are yielded. Each
        /// yielded part receives the context produced by the part before it.
        /// </summary>
        protected virtual TContext VisitCase(CaseExpression expression, TContext context)
        {
            // Start of the chain through the Case parts.
            var ctx = context;
            ObjectExpressionVisitors.VisitCase(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Case, reached only when its parts were walked.
        /// </summary>
        protected virtual TContext OnCaseVisited(CaseExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region In

        /// <summary>
        /// In expressions forward straight to the generic hook.
        /// </summary>
        protected virtual TContext OnInVisiting(InExpression expression, TContext context, out bool continueVisiting)
        {
            return OnExpressionVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks what ObjectExpressionVisitors.VisitIn yields, chaining the context. If the helper
        /// yields nothing, the input context is returned.
        /// </summary>
        protected virtual TContext VisitIn(InExpression expression, TContext context)
        {
            // Running context updated by each yielded child.
            var ctx = context;
            ObjectExpressionVisitors.VisitIn(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for In.
        /// </summary>
        protected virtual TContext OnInVisited(InExpression expression, TContext context)
        {
            return OnExpressionVisited(expression, context);
        }

        #endregion

        #region Not

        /// <summary>
        /// Not is a unary kind, so its visiting chain passes through OnUnaryVisiting.
        /// </summary>
        protected virtual TContext OnNotVisiting(NotExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// The single operand comes from VisitUnary. The returned context is the operand's result,
        /// or the input if the helper never calls back.
        /// </summary>
        protected virtual TContext VisitNot(NotExpression expression, TContext context)
        {
            // Captured by the lambda so the operand's result can be returned.
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Not, forwarded to the unary category.
        /// </summary>
        protected virtual TContext OnNotVisited(NotExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region IsNull

        /// <summary>
        /// IsNull is a unary kind, separate from the Null literal, which has its own leaf chain.
        /// </summary>
        protected virtual TContext OnIsNullVisiting(IsNullExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks the tested operand with the incoming context and returns what that walk produced.
        /// </summary>
        protected virtual TContext VisitIsNull(IsNullExpression expression, TContext context)
        {
            // Running context for the operand walk.
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for IsNull.
        /// </summary>
        protected virtual TContext OnIsNullVisited(IsNullExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region IsNotNull

        /// <summary>
        /// IsNotNull shares the unary category with IsNull.
        /// </summary>
        protected virtual TContext OnIsNotNullVisiting(IsNotNullExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Same operand walk as IsNull. Only the node type differs.
        /// </summary>
        protected virtual TContext VisitIsNotNull(IsNotNullExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for IsNotNull.
        /// </summary>
        protected virtual TContext OnIsNotNullVisited(IsNotNullExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region BitwiseNot

        /// <summary>
        /// Bitwise not is grouped with the unary kinds, not with the bitwise binary kinds.
        /// </summary>
        protected virtual TContext OnBitwiseNotVisiting(BitwiseNotExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// The operand is walked through VisitUnary with the context chained through it.
        /// </summary>
        protected virtual TContext VisitBitwiseNot(BitwiseNotExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for bitwise not.
        /// </summary>
        protected virtual TContext OnBitwiseNotVisited(BitwiseNotExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region Plus

        /// <summary>
        /// Plus here is the unary kind; addition is AddExpression in the binary category.
        /// </summary>
        protected virtual TContext OnPlusVisiting(PlusExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks the single operand and returns its resulting context.
        /// </summary>
        protected virtual TContext VisitPlus(PlusExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for unary plus.
        /// </summary>
        protected virtual TContext OnPlusVisited(PlusExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region Minus

        /// <summary>
        /// Minus is the unary kind; subtraction is SubtractExpression in the binary category.
        /// </summary>
        protected virtual TContext OnMinusVisiting(MinusExpression expression, TContext context, out bool continueVisiting)
        {
            return OnUnaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks the single operand of a unary minus, chaining the context.
        /// </summary>
        protected virtual TContext VisitMinus(MinusExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitUnary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for unary minus.
        /// </summary>
        protected virtual TContext OnMinusVisited(MinusExpression expression, TContext context)
        {
            return OnUnaryVisited(expression, context);
        }

        #endregion

        #region And

        /// <summary>
        /// And goes through OnBinaryVisiting before the generic hook.
        /// </summary>
        protected virtual TContext OnAndVisiting(AndExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// VisitBinary yields the two operands, and the second receives the first one's result.
        /// Trace with an int context where a subclass adds one in OnExpressionVisiting: the And
        /// node turns 0 into 1 before this body runs. Then, if each operand's AcceptVisitor routes
        /// through the same hooks, the first operand leaves 2, the second leaves 3, and 3 is
        /// returned.
        /// </summary>
        protected virtual TContext VisitAnd(AndExpression expression, TContext context)
        {
            // The captured running context makes the chaining between operands possible.
            var ctx = context;
            // Because ctx is reassigned inside the lambda, a later operand always sees the earlier
            // operand's result, never the original context.
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for And, forwarded to the binary category.
        /// </summary>
        protected virtual TContext OnAndVisited(AndExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Or

        /// <summary>
        /// Or uses the binary category chain, like And.
        /// </summary>
        protected virtual TContext OnOrVisiting(OrExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Same two-operand chaining as And. The base class treats logical operators no differently
        /// from arithmetic ones.
        /// </summary>
        protected virtual TContext VisitOr(OrExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Or.
        /// </summary>
        protected virtual TContext OnOrVisited(OrExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Equal

        /// <summary>
        /// Equality comparisons go through the binary category hook.
        /// </summary>
        protected virtual TContext OnEqualVisiting(EqualExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Chains the context through both sides of the comparison, in the order VisitBinary yields
        /// them.
        /// </summary>
        protected virtual TContext VisitEqual(EqualExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Equal.
        /// </summary>
        protected virtual TContext OnEqualVisited(EqualExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region NotEqual

        /// <summary>
        /// Inequality comparisons use the binary category chain.
        /// </summary>
        protected virtual TContext OnNotEqualVisiting(NotEqualExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining, identical to the Equal body.
        /// </summary>
        protected virtual TContext VisitNotEqual(NotEqualExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for NotEqual.
        /// </summary>
        protected virtual TContext OnNotEqualVisited(NotEqualExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region LessThan

        /// <summary>
        /// Less-than comparisons go through OnBinaryVisiting.
        /// </summary>
        protected virtual TContext OnLessThanVisiting(LessThanExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks both operands, passing the first one's result to the second.
        /// </summary>
        protected virtual TContext VisitLessThan(LessThanExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for LessThan.
        /// </summary>
        protected virtual TContext OnLessThanVisited(LessThanExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region LessThanOrEqual

        /// <summary>
        /// Less-than-or-equal comparisons share the binary chain.
        /// </summary>
        protected virtual TContext OnLessThanOrEqualVisiting(LessThanOrEqualExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Both operands are walked with the context chained between them.
        /// </summary>
        protected virtual TContext VisitLessThanOrEqual(LessThanOrEqualExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for LessThanOrEqual.
        /// </summary>
        protected virtual TContext OnLessThanOrEqualVisited(LessThanOrEqualExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region GreaterThan

        /// <summary>
        /// Greater-than comparisons use the binary category hook.
        /// </summary>
        protected virtual TContext OnGreaterThanVisiting(GreaterThanExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining through VisitBinary.
        /// </summary>
        protected virtual TContext VisitGreaterThan(GreaterThanExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for GreaterThan.
        /// </summary>
        protected virtual TContext OnGreaterThanVisited(GreaterThanExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region GreaterThanOrEqual

        /// <summary>
        /// Greater-than-or-equal comparisons use the binary chain.
        /// </summary>
        protected virtual TContext OnGreaterThanOrEqualVisiting(GreaterThanOrEqualExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks both operands with the running context.
        /// </summary>
        protected virtual TContext VisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for GreaterThanOrEqual.
        /// </summary>
        protected virtual TContext OnGreaterThanOrEqualVisited(GreaterThanOrEqualExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Add

        /// <summary>
        /// Addition is a binary kind, separate from unary Plus.
        /// </summary>
        protected virtual TContext OnAddVisiting(AddExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Chains the context through the two addends.
        /// </summary>
        protected virtual TContext VisitAdd(AddExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Add.
        /// </summary>
        protected virtual TContext OnAddVisited(AddExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Subtract

        /// <summary>
        /// Subtraction is a binary kind, separate from unary Minus.
        /// </summary>
        protected virtual TContext OnSubtractVisiting(SubtractExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Walks minuend and subtrahend in the order VisitBinary yields them.
        /// </summary>
        protected virtual TContext VisitSubtract(SubtractExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Subtract.
        /// </summary>
        protected virtual TContext OnSubtractVisited(SubtractExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Multiply

        /// <summary>
        /// Multiplication uses the binary category chain.
        /// </summary>
        protected virtual TContext OnMultiplyVisiting(MultiplyExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining for multiplication.
        /// </summary>
        protected virtual TContext VisitMultiply(MultiplyExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Multiply.
        /// </summary>
        protected virtual TContext OnMultiplyVisited(MultiplyExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Divide

        /// <summary>
        /// Division uses the binary category chain. The base walk never evaluates the operands, so
        /// a zero divisor is just another child node here.
        /// </summary>
        protected virtual TContext OnDivideVisiting(DivideExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Chains the context through dividend and divisor.
        /// </summary>
        protected virtual TContext VisitDivide(DivideExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Divide.
        /// </summary>
        protected virtual TContext OnDivideVisited(DivideExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region Modulo

        /// <summary>
        /// Modulo uses the binary category chain.
        /// </summary>
        protected virtual TContext OnModuloVisiting(ModuloExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining for modulo.
        /// </summary>
        protected virtual TContext VisitModulo(ModuloExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for Modulo.
        /// </summary>
        protected virtual TContext OnModuloVisited(ModuloExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region BitwiseAnd

        /// <summary>
        /// Bitwise and is a binary kind, kept apart from logical And only by its node type.
        /// </summary>
        protected virtual TContext OnBitwiseAndVisiting(BitwiseAndExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Chains the context through both operands.
        /// </summary>
        protected virtual TContext VisitBitwiseAnd(BitwiseAndExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for BitwiseAnd.
        /// </summary>
        protected virtual TContext OnBitwiseAndVisited(BitwiseAndExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region BitwiseOr

        /// <summary>
        /// Bitwise or uses the binary category chain.
        /// </summary>
        protected virtual TContext OnBitwiseOrVisiting(BitwiseOrExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining for bitwise or.
        /// </summary>
        protected virtual TContext VisitBitwiseOr(BitwiseOrExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for BitwiseOr.
        /// </summary>
        protected virtual TContext OnBitwiseOrVisited(BitwiseOrExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        #region BitwiseXor

        /// <summary>
        /// Bitwise xor uses the binary category chain.
        /// </summary>
        protected virtual TContext OnBitwiseXorVisiting(BitwiseXorExpression expression, TContext context, out bool continueVisiting)
        {
            return OnBinaryVisiting(expression, context, out continueVisiting);
        }

        /// <summary>
        /// Two-operand chaining for bitwise xor.
        /// </summary>
        protected virtual TContext VisitBitwiseXor(BitwiseXorExpression expression, TContext context)
        {
            var ctx = context;
            ObjectExpressionVisitors.VisitBinary(expression, item => ctx = item.AcceptVisitor(this, ctx));

            return ctx;
        }

        /// <summary>
        /// Post hook for BitwiseXor.
        /// </summary>
        protected virtual TContext OnBitwiseXorVisited(BitwiseXorExpression expression, TContext context)
        {
            return OnBinaryVisited(expression, context);
        }

        #endregion

        /// <summary>
        /// Drives one node: the visiting hook first, then the body and the visited hook only when
        /// the flag stayed true. When the flag is false, the context returned by the visiting hook
        /// is the result, so a hook can both stop descent and still record something. These DoVisit
        /// methods are internal, so only code in the same assembly can start them.
        /// </summary>
        internal TContext DoVisitNull(NullExpression expression, TContext context)
        {
            // The visiting hook's context, not the caller's, feeds the body, so changes made
            // before descent are kept.
            var ctx = OnNullVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitNull(expression, ctx);
                // The visited hook's return value is the node's final result, so an override here
                // can replace what the body produced.
                return OnNullVisited(expression, ctx);
            }

            // Reached only when the flag is false. The body and the post hook are both skipped.
            return ctx;
        }

        /// <summary>
        /// Same three-step order for True. A visiting override can stop here without VisitTrue ever
        /// running.
        /// </summary>
        internal TContext DoVisitTrue(TrueExpression expression, TContext context)
        {
            var ctx = OnTrueVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitTrue(expression, ctx);
                return OnTrueVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Same three-step order for False.
        /// </summary>
        internal TContext DoVisitFalse(FalseExpression expression, TContext context)
        {
            var ctx = OnFalseVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitFalse(expression, ctx);
                return OnFalseVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a constant node. Stopping in OnConstantVisiting or in the generic hook returns
        /// that hook's context directly.
        /// </summary>
        internal TContext DoVisitConstant(ConstantExpression expression, TContext context)
        {
            var ctx = OnConstantVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitConstant(expression, ctx);
                return OnConstantVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Same order for direct expressions.
        /// </summary>
        internal TContext DoVisitDirect(DirectExpression expression, TContext context)
        {
            var ctx = OnDirectVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitDirect(expression, ctx);
                return OnDirectVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a database column through its visiting, body and visited steps.
        /// </summary>
        internal TContext DoVisitDatabaseColumn(DatabaseColumnExpression expression, TContext context)
        {
            var ctx = OnDatabaseColumnVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitDatabaseColumn(expression, ctx);
                return OnDatabaseColumnVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an external parameter node.
        /// </summary>
        internal TContext DoVisitExternalParameter(ExternalParameterExpression expression, TContext context)
        {
            var ctx = OnExternalParameterVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitExternalParameter(expression, ctx);
                return OnExternalParameterVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// The flag checked here comes through the stored document chain, so a false set in
        /// OnStoredDocumentVisiting stops stored constants too.
        /// </summary>
        internal TContext DoVisitStoredConstant(StoredConstantExpression expression, TContext context)
        {
            var ctx = OnStoredConstantVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitStoredConstant(expression, ctx);
                return OnStoredConstantVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a stored parameter. Its flag can be cleared at the kind, stored document or
        /// generic level.
        /// </summary>
        internal TContext DoVisitStoredParameter(StoredParameterExpression expression, TContext context)
        {
            var ctx = OnStoredParameterVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitStoredParameter(expression, ctx);
                return OnStoredParameterVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a custom calendar through the stored document chain.
        /// </summary>
        internal TContext DoVisitCustomCalendar(CustomCalendarExpression expression, TContext context)
        {
            var ctx = OnCustomCalendarVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitCustomCalendar(expression, ctx);
                return OnCustomCalendarVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a record field. Its flag passes through the metadata item hook.
        /// </summary>
        internal TContext DoVisitRecordField(RecordFieldExpression expression, TContext context)
        {
            var ctx = OnRecordFieldVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitRecordField(expression, ctx);
                return OnRecordFieldVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a metric dimension through the metadata item chain.
        /// </summary>
        internal TContext DoVisitMetricDimension(MetricDimensionExpression expression, TContext context)
        {
            var ctx = OnMetricDimensionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitMetricDimension(expression, ctx);
                return OnMetricDimensionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a process property through the metadata item chain.
        /// </summary>
        internal TContext DoVisitProcessProperty(ProcessPropertyExpression expression, TContext context)
        {
            var ctx = OnProcessPropertyVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessProperty(expression, ctx);
                return OnProcessPropertyVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a process attribute through the metadata item chain.
        /// </summary>
        internal TContext DoVisitProcessAttribute(ProcessAttributeExpression expression, TContext context)
        {
            var ctx = OnProcessAttributeVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessAttribute(expression, ctx);
                return OnProcessAttributeVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// When the visiting hook stops, VisitNewVariable never runs, so nothing is stored in State
        /// under the name, and a later lookup of that name gets whatever State already held.
        /// </summary>
        internal TContext DoVisitNewVariable(NewVariableExpression expression, TContext context)
        {
            var ctx = OnNewVariableVisiting(expression, context, out var result);

            if (result)
            {
                // The inner expression is walked and its result recorded in State during this
                // call, before OnNewVariableVisited runs.
                ctx = VisitNewVariable(expression, ctx);
                return OnNewVariableVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// The body's result comes from State.GetKnownVariable, not from the incoming context, so
        /// the visited hook receives the stored variable's context.
        /// </summary>
        internal TContext DoVisitKnownVariable(KnownVariableExpression expression, TContext context)
        {
            var ctx = OnKnownVariableVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitKnownVariable(expression, ctx);
                return OnKnownVariableVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a metric reference inside a derived metric. Its flag comes from the generic hook
        /// directly.
        /// </summary>
        internal TContext DoVisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression, TContext context)
        {
            var ctx = OnMetricInDerivedMetricVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitMetricInDerivedMetric(expression, ctx);
                return OnMetricInDerivedMetricVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a missing-steps filter. The flag can be cleared at the process filter level.
        /// </summary>
        internal TContext DoVisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression, TContext context)
        {
            var ctx = OnProcessFilterMissingStepsVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessFilterMissingSteps(expression, ctx);
                return OnProcessFilterMissingStepsVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a step repetition filter through the process filter chain.
        /// </summary>
        internal TContext DoVisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression, TContext context)
        {
            var ctx = OnProcessFilterStepRepetitionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessFilterStepRepetition(expression, ctx);
                return OnProcessFilterStepRepetitionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a transition filter through the process filter chain.
        /// </summary>
        internal TContext DoVisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression, TContext context)
        {
            var ctx = OnProcessFilterTransitionBetweenStepsVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessFilterTransitionBetweenSteps(expression, ctx);
                return OnProcessFilterTransitionBetweenStepsVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a pattern filter through the process filter chain.
        /// </summary>
        internal TContext DoVisitProcessFilterPattern(ProcessFilterPatternExpression expression, TContext context)
        {
            var ctx = OnProcessFilterPatternVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitProcessFilterPattern(expression, ctx);
                return OnProcessFilterPatternVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a swimlane groups node through the process filter chain.
        /// </summary>
        internal TContext DoVisitSwimlaneGroups(SwimlaneGroupsExpression expression, TContext context)
        {
            var ctx = OnSwimlaneGroupsVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitSwimlaneGroups(expression, ctx);
                return OnSwimlaneGroupsVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an instance filter through the process filter chain.
        /// </summary>
        internal TContext DoVisitInstanceFilter(InstanceFilterExpression expression, TContext context)
        {
            var ctx = OnInstanceFilterVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitInstanceFilter(expression, ctx);
                return OnInstanceFilterVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a database function. When the flag stays true, every argument is walked before
        /// OnDatabaseFunctionVisited sees the context.
        /// </summary>
        internal TContext DoVisitDatabaseFunction(DatabaseFunctionExpression expression, TContext context)
        {
            var ctx = OnDatabaseFunctionVisiting(
                expression,
                context,
                out var result);

            if (result)
            {
                ctx = VisitDatabaseFunction(expression, ctx);
                return OnDatabaseFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a special aggregation function. A false flag from the function category hook
        /// skips all its arguments.
        /// </summary>
        internal TContext DoVisitSpecialAggregationFunction(
            SpecialAggregationFunctionExpression expression,
            TContext context)
        {
            var ctx = OnSpecialAggregationFunctionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitSpecialAggregationFunction(expression, ctx);
                return OnSpecialAggregationFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a business date difference function through the function chain.
        /// </summary>
        internal TContext DoVisitDateDiffBusinessFunction(DateDiffBusinessFunctionExpression expression, TContext context)
        {
            var ctx = OnDateDiffBusinessFunctionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitDateDiffBusinessFunction(expression, ctx);
                return OnDateDiffBusinessFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a business date addition function through the function chain.
        /// </summary>
        internal TContext DoVisitDateAddBusinessFunction(DateAddBusinessFunctionExpression expression, TContext context)
        {
            var ctx = OnDateAddBusinessFunctionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitDateAddBusinessFunction(expression, ctx);
                return OnDateAddBusinessFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives the business date test function through the function chain.
        /// </summary>
        internal TContext DoVisitIsBusinessDateFunction(IsBusinessDateFunctionExpression expression, TContext context)
        {
            var ctx = OnIsBusinessDateFunctionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitIsBusinessDateFunction(expression, ctx);
                return OnIsBusinessDateFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an RFunction expression. Its arguments are walked only when the flag stays true.
        /// </summary>
        internal TContext DoVisitRFunction(RFunctionExpression expression, TContext context)
        {
            var ctx = OnRFunctionVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitRFunction(expression, ctx);
                return OnRFunctionVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Like node. Its parts are walked inside VisitLike, between the two hooks.
        /// </summary>
        internal TContext DoVisitLike(LikeExpression expression, TContext context)
        {
            var ctx = OnLikeVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitLike(expression, ctx);
                return OnLikeVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Between node, with its children walked between the two hooks.
        /// </summary>
        internal TContext DoVisitBetween(BetweenExpression expression, TContext context)
        {
            var ctx = OnBetweenVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitBetween(expression, ctx);
                return OnBetweenVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Case node. A false flag skips every branch in one step.
        /// </summary>
        internal TContext DoVisitCase(CaseExpression expression, TContext context)
        {
            var ctx = OnCaseVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitCase(expression, ctx);
                return OnCaseVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an In node.
        /// </summary>
        internal TContext DoVisitIn(InExpression expression, TContext context)
        {
            var ctx = OnInVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitIn(expression, ctx);
                return OnInVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Not node. The operand is visited only when the unary and generic visiting hooks
        /// let it through.
        /// </summary>
        internal TContext DoVisitNot(NotExpression expression, TContext context)
        {
            var ctx = OnNotVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitNot(expression, ctx);
                return OnNotVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an IsNull node through the unary chain.
        /// </summary>
        internal TContext DoVisitIsNull(IsNullExpression expression, TContext context)
        {
            var ctx = OnIsNullVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitIsNull(expression, ctx);
                return OnIsNullVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an IsNotNull node through the unary chain.
        /// </summary>
        internal TContext DoVisitIsNotNull(IsNotNullExpression expression, TContext context)
        {
            var ctx = OnIsNotNullVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitIsNotNull(expression, ctx);
                return OnIsNotNullVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a bitwise not node through the unary chain.
        /// </summary>
        internal TContext DoVisitBitwiseNot(BitwiseNotExpression expression, TContext context)
        {
            var ctx = OnBitwiseNotVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitBitwiseNot(expression, ctx);
                return OnBitwiseNotVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a unary plus node.
        /// </summary>
        internal TContext DoVisitPlus(PlusExpression expression, TContext context)
        {
            var ctx = OnPlusVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitPlus(expression, ctx);
                return OnPlusVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a unary minus node.
        /// </summary>
        internal TContext DoVisitMinus(MinusExpression expression, TContext context)
        {
            var ctx = OnMinusVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitMinus(expression, ctx);
                return OnMinusVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// With the default hooks, the context passes unchanged into VisitAnd, through both
        /// operands and out through OnAndVisited. If OnAndVisiting sets the flag to false, its own
        /// context is returned and neither operand is visited.
        /// </summary>
        internal TContext DoVisitAnd(AndExpression expression, TContext context)
        {
            var ctx = OnAndVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitAnd(expression, ctx);
                return OnAndVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an Or node, following the same binary pattern as And.
        /// </summary>
        internal TContext DoVisitOr(OrExpression expression, TContext context)
        {
            var ctx = OnOrVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitOr(expression, ctx);
                return OnOrVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an Equal node.
        /// </summary>
        internal TContext DoVisitEqual(EqualExpression expression, TContext context)
        {
            var ctx = OnEqualVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitEqual(expression, ctx);
                return OnEqualVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a NotEqual node.
        /// </summary>
        internal TContext DoVisitNotEqual(NotEqualExpression expression, TContext context)
        {
            var ctx = OnNotEqualVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitNotEqual(expression, ctx);
                return OnNotEqualVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a LessThan node.
        /// </summary>
        internal TContext DoVisitLessThan(LessThanExpression expression, TContext context)
        {
            var ctx = OnLessThanVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitLessThan(expression, ctx);
                return OnLessThanVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a LessThanOrEqual node.
        /// </summary>
        internal TContext DoVisitLessThanOrEqual(LessThanOrEqualExpression expression, TContext context)
        {
            var ctx = OnLessThanOrEqualVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitLessThanOrEqual(expression, ctx);
                return OnLessThanOrEqualVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a GreaterThan node.
        /// </summary>
        internal TContext DoVisitGreaterThan(GreaterThanExpression expression, TContext context)
        {
            var ctx = OnGreaterThanVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitGreaterThan(expression, ctx);
                return OnGreaterThanVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a GreaterThanOrEqual node.
        /// </summary>
        internal TContext DoVisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression, TContext context)
        {
            var ctx = OnGreaterThanOrEqualVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitGreaterThanOrEqual(expression, ctx);
                return OnGreaterThanOrEqualVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives an Add node. Both addends are walked only when the flag stays true.
        /// </summary>
        internal TContext DoVisitAdd(AddExpression expression, TContext context)
        {
            var ctx = OnAddVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitAdd(expression, ctx);
                return OnAddVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Subtract node.
        /// </summary>
        internal TContext DoVisitSubtract(SubtractExpression expression, TContext context)
        {
            var ctx = OnSubtractVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitSubtract(expression, ctx);
                return OnSubtractVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Multiply node.
        /// </summary>
        internal TContext DoVisitMultiply(MultiplyExpression expression, TContext context)
        {
            var ctx = OnMultiplyVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitMultiply(expression, ctx);
                return OnMultiplyVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Divide node.
        /// </summary>
        internal TContext DoVisitDivide(DivideExpression expression, TContext context)
        {
            var ctx = OnDivideVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitDivide(expression, ctx);
                return OnDivideVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a Modulo node.
        /// </summary>
        internal TContext DoVisitModulo(ModuloExpression expression, TContext context)
        {
            var ctx = OnModuloVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitModulo(expression, ctx);
                return OnModuloVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a BitwiseAnd node.
        /// </summary>
        internal TContext DoVisitBitwiseAnd(BitwiseAndExpression expression, TContext context)
        {
            var ctx = OnBitwiseAndVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitBitwiseAnd(expression, ctx);
                return OnBitwiseAndVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a BitwiseOr node.
        /// </summary>
        internal TContext DoVisitBitwiseOr(BitwiseOrExpression expression, TContext context)
        {
            var ctx = OnBitwiseOrVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitBitwiseOr(expression, ctx);
                return OnBitwiseOrVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Drives a BitwiseXor node, the last of the binary kinds.
        /// </summary>
        internal TContext DoVisitBitwiseXor(BitwiseXorExpression expression, TContext context)
        {
            var ctx = OnBitwiseXorVisiting(expression, context, out var result);

            if (result)
            {
                ctx = VisitBitwiseXor(expression, ctx);
                return OnBitwiseXorVisited(expression, ctx);
            }

            return ctx;
        }

        /// <summary>
        /// Builds a fresh VisitorState from the optional parameters, so each visitor made this way
        /// starts with its own variable store. A null parameters value is passed on to VisitorState
        /// as it is.
        /// </summary>
        protected ObjectExpressionContextualVisitor(Parameters parameters = null)
            : this(new VisitorState(parameters))
        {
        }

        /// <summary>
        /// Lets several visitors share one state object, so variables stored during one walk can be
        /// looked up by another. A null state is rejected at construction instead of at the first
        /// variable access.
        /// </summary>
        protected ObjectExpressionContextualVisitor(VisitorState state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));
            this.State = state;
        }

        /// <summary>
        /// Get-only and assigned once in the constructor. Nothing in this class replaces or clears
        /// it between Visit calls, so it lasts as long as the visitor.
        /// </summary>
        protected VisitorState State { get; }

        /// <summary>
        /// Public entry point. After the null check it hands control to the expression's
        /// AcceptVisitor together with this visitor and the starting context. A null context is not
        /// checked here.
        /// </summary>
        public TContext Visit(ObjectExpression expression, TContext context)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            return expression.AcceptVisitor(this, context);
        }

        /// <summary>
        /// Body shared by each kind that has no children to walk in the base class: literals,
        /// columns, parameters, metadata items, stored documents, process filters and metric
        /// references. It returns the context untouched, so those kinds contribute only through
        /// their hooks unless this method or their own body is overridden.
        /// </summary>
        protected virtual TContext VisitDefault(ObjectExpression expression, TContext context)
        {
            return context;
        }

        /// <summary>
        /// Walks the assigned expression with the incoming context, records the resulting context
        /// under the variable's name in State, and returns that same context. Example with an int
        /// context of 2: if the inner walk yields 5, State maps the name to 5, and 5 goes on to
        /// OnNewVariableVisited.
        /// </summary>
        protected virtual TContext VisitNewVariable(NewVariableExpression expression, TContext context)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));

            // This goes through the public Visit, so a null inner expression throws
            // ArgumentNullException here, part-way through the outer walk.
            var result = Visit(expression.Expression, context);
            // The value stored is the context after the inner walk, not the one from before it.
            State.SetKnownVariable(expression.Name, result);

            return result;
        }

        /// <summary>
        /// Ignores the incoming context entirely: the result is whatever State returns for the
        /// name, given the expression as well. What happens for a name that was never stored is
        /// decided by GetKnownVariable.
        /// </summary>
        protected virtual TContext VisitKnownVariable(KnownVariableExpression expression, TContext context)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            return State.GetKnownVariable(expression.Name, expression);
        }

        /// <summary>
        /// Adds nothing to VisitorParameters&lt;TContext&gt;. Being nested in the generic class, it
        /// carries this visitor's TContext, and it is the type the first constructor accepts.
        /// </summary>
        public class Parameters : VisitorParameters<TContext>
        {
            public Parameters()
            {
            }
        }

        /// <summary>
        /// Protected, so only subclasses can name it, build it or pass it in. It forwards the
        /// optional parameters to ObjectExpressionVisitorState&lt;TContext&gt;, which supplies the
        /// SetKnownVariable and GetKnownVariable calls used by the variable bodies.
        /// </summary>
        protected class VisitorState : ObjectExpressionVisitorState<TContext>
        {
            public VisitorState(Parameters parameters = null)
                : base(parameters)
            {
            }
        }
    }
}
