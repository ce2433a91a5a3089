using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Interfaces
{
    /// <summary>
    /// Lets a caller check whether an item is fully defined before it is used.
    /// </summary>
    public interface IDefinable
    {
        /// <summary>
        /// True once the object has all it needs to be used.
        /// </summary>
        bool Defined { get; }
    }
}

namespace IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors
{
    /// <summary>
    /// Defines the visitor pattern for an expression evaluation.
    /// </summary>
    public interface IStatementVisitor
    {
        /// <summary>
        /// Visits the corresponding expression.
        /// </summary>
        /// <param name="statement">Expression to visit.</param>
        void Visit(Interfaces.BaseStatement statement);

        /// <summary>
        /// Visits the corresponding mathematical expression and its childs.
        /// </summary>
        /// <param name="mathExpression">Mathematical expression to visit.</param>
        void Visit(MathExpression mathExpression);

        /// <summary>
        /// Visits the corresponding operand.
        /// </summary>
        /// <param name="operand">Operand to visit.</param>
        void Visit(Interfaces.BaseOperand operand);

        /// <summary>
        /// Visits the corresponding operator.
        /// </summary>
        /// <param name="op">Operator to visit.</param>
        void Visit(Operator op);

        /// <summary>
        /// Visits the corresponding constant.
        /// </summary>
        /// <param name="constant">Constant to visit.</param>
        void Visit(Statements.Operands.Constant constant);
        /// <summary>
        /// Separate overload, so stored constants can be handled apart from inline constants.
        /// </summary>
        void Visit(Statements.Operands.StoredConstant constant);
        /// <summary>
        /// Visits the corresponding event field.
        /// </summary>
        /// <param name="eventFieldOperand">Event field to visit.</param>
        void Visit(Statements.Operands.FieldOperand eventFieldOperand);

        /// <summary>
        /// Visits the corresponding SQL function.
        /// </summary>
        /// <param name="sqlFunction">SQL function to visit.</param>
        void Visit(Statements.Operands.SQLFunctionOperand sqlFunction);

        /// <summary>
        /// Visits the corresponding custom query parameter.
        /// </summary>
        /// <param name="customQueryParameter">Custom query parameter to visit.</param>
        void Visit(Statements.Operands.CustomQueryParameterOperand customQueryParameter);

        /// <summary>
        /// Overload resolution picks the most specific overload for the static type, so a call made
        /// with a BaseOperand reaches the general overload rather than this one.
        /// </summary>
        void Visit(Statements.Operands.AnotherKPIOperand anotherMetricOperand);

        /// <summary>
        /// Variable that was already introduced earlier in the expression.
        /// </summary>
        void Visit(Statements.Operands.KnownVariable knownVariable);

        /// <summary>
        /// Variable introduced by this expression.
        /// </summary>
        void Visit(Statements.Operands.NewVariableOperand newVariableOperand);

        /// <summary>
        /// Process property operand; the parameter name reflects its process use.
        /// </summary>
        void Visit(Statements.Operands.PropertyOperand processPropertyOperand);

        /// <summary>
        /// Function called inside an expression.
        /// </summary>
        void Visit(Statements.Operands.ExpressionFunctionOperand functionOperand);

        /// <summary>
        /// Aggregation function that needs handling of its own.
        /// </summary>
        void Visit(Statements.Operands.SpecialAggregationFunctionOperand functionOperand);

        /// <summary>
        /// Calendar operand.
        /// </summary>
        void Visit(Statements.Operands.CalendarOperand calendarOperand);

        /// <summary>
        /// Operand whose value depends on a condition.
        /// </summary>
        void Visit(Statements.Operands.ConditionalOperand conditionalOperand);

		/// <summary>
		/// Date difference counted in business time.
		/// </summary>
		void Visit(Statements.Operands.DateDiffBusinessFunctionOperand operand);

        /// <summary>
        /// Operands whose Accept hands their own type to the visitor.
        /// </summary>
        void Visit(Statements.Operands.DirectExpressionOperand operand);
        void Visit(Statements.Operands.ProcessPropertyOperand operand);
        void Visit(Statements.Operands.RFunctionOperand operand);
        void Visit(Statements.Operands.DateAddBusinessFunctionOperand operand);
        void Visit(Statements.Operands.IsBusinessDateFunctionOperand operand);
        void Visit(Statements.Operands.NullOperand operand);
        void Visit(Statements.Operands.WhereInOperand operand);
        void Visit(Statements.Operands.InstanceFilterIsReopenedOperand operand);
        void Visit(Statements.Operands.InstanceFilterMissingStepsOperand operand);
        void Visit(Statements.Operands.InstanceFilterStepExistsOperand operand);
        void Visit(Statements.Operands.InstanceFilterTransitionBetweenStepsOperand operand);
        void Visit(Statements.Operands.InstanceFilterPatternOperand operand);
        void Visit(Statements.Operands.InstanceFilterDefinitionOperand operand);
        void Visit(Statements.Operands.InstanceFilterSwimlaneGroupsOperand operand);
    }
}
