using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors
{
    /// <summary>
    /// Default implementation of IStatementVisitor, see <see cref="IStatementVisitor"/>
    /// </summary>
    public abstract class StatementVisitorBase : IStatementVisitor
    {
        /// <summary>
        /// If Accept is not overridden, calls Accept of given metric expression
        /// </summary>
        /// <param name="statement"> Calculator</param>
        public virtual void Visit(BaseStatement statement)
        {
            // A null statement is skipped silently rather than treated as an error.
            if (statement != null)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Visit each operand and each operator of the expression
        /// </summary>
        /// <param name="mathExpression">Given math expression</param>
        public virtual void Visit(MathExpression mathExpression)
        {
            // Operands and operators are visited in expression order; elements of any other type
            // are skipped.
            foreach (BaseExpressionElement expressionElement in mathExpression.ExpressionElements)
            {
                if(expressionElement is BaseOperand)
                {
                    Visit((BaseOperand) expressionElement);
                }
                else if(expressionElement is Operator)
                {
                    Visit((Operator) expressionElement);
                }
            }
        }

        /// <summary>
        /// Calls Accept of given operand's statement
        /// </summary>
        /// <param name="operand">Given operand</param>
        public virtual void Visit(BaseOperand operand)
        {
            if (operand != null)
            {
                operand.Accept(this);
            }
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="op">Given operator</param>
        public virtual void Visit(Operator op)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="constant">Given constant</param>
        public virtual void Visit(Constant constant)
        {
        }

        /// <summary>
        /// Does nothing by default; derived visitors override it to react to stored constants.
        /// </summary>
        public virtual void Visit(StoredConstant constant)
        {
            
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="eventFieldOperand">Given event field operand</param>
        public virtual void Visit(FieldOperand eventFieldOperand)
        {
        }

        /// <summary>
        /// Visit argument statements in given SQL function operand
        /// </summary>
        /// <param name="sqlFunction">Given SQL function operand</param>
        public virtual void Visit(SQLFunctionOperand sqlFunction)
        {
            // Unlike Visit(BaseStatement), a null argument statement here throws
            // NullReferenceException.
            foreach (BaseStatement statement in sqlFunction.ArgumentsStatements)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="customQueryParameter">Given parameter operand</param>
        public virtual void Visit(CustomQueryParameterOperand customQueryParameter)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="anotherMetricOperand">Given metric operand</param>
        public virtual void Visit(AnotherKPIOperand anotherMetricOperand)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="knownVariable">Given known variable operand</param>
        public virtual void Visit(KnownVariable knownVariable)
        {
        }

        /// <summary>
        /// Visit determinant statement
        /// </summary>
        /// <param name="newVariableOperand">Given new variable operand</param>
        public virtual void Visit(NewVariableOperand newVariableOperand)
        {
            // Assumes the determinant statement is set; a null one throws.
            newVariableOperand.DeterminantStatement.Accept(this);
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        /// <param name="processPropertyOperand">Given process property operand</param>
        public virtual void Visit(PropertyOperand processPropertyOperand)
        {
        }

        /// <summary>
        /// Visit argument statements in given function operand
        /// </summary>
        /// <param name="functionOperand">Given function operand</param>
        public virtual void Visit([NotNull] ExpressionFunctionOperand functionOperand)
        {
            // Both function operand kinds share VisitFunctionOperand, so argument traversal stays
            // the same for each.
            if (functionOperand == null) throw new System.ArgumentNullException("functionOperand");
            VisitFunctionOperand(functionOperand);
        }

        /// <summary>
        /// Visit argument statements in given function operand
        /// </summary>
        /// <param name="functionOperand">Given function operand</param>
        public virtual void Visit([NotNull] SpecialAggregationFunctionOperand functionOperand)
        {
            if (functionOperand == null) throw new System.ArgumentNullException("functionOperand");
            VisitFunctionOperand(functionOperand);
        }

        public virtual void Visit(CalendarOperand calendarOperand)
        {
            
        }

        private void VisitFunctionOperand(FunctionOperand functionOperand)
        {
            foreach (BaseStatement statement in functionOperand.ArgumentsStatements)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Visit each when and then statement in given conditional operand and default statement if it's used
        /// </summary>
        /// <param name="conditionalOperand">Given conditional operand</param>
        public virtual void Visit(ConditionalOperand conditionalOperand)
        {
            // For each case the when statement is visited before its then statement, so visitors
            // see them in source order.
            foreach (ConditionalCase conditionalCase in conditionalOperand.Cases)
            {
                conditionalCase.WhenStatement.Accept(this);
                conditionalCase.ThenStatement.Accept(this);
            }

            // The default statement is visited only when UseDefault is set, so an unused default
            // adds no references.
            if (conditionalOperand.UseDefault)
            {
                conditionalOperand.DefaultStatement.Accept(this);
            }
        }

        /// <summary>
        /// Visits DateDiffBusinessFunctionOperand 
        /// </summary>
        /// <param name="operand">Given operand</param>
        public virtual void Visit(DateDiffBusinessFunctionOperand operand)
        {
            // Arguments are visited in order, as for the other function operands.
            foreach (BaseStatement statement in operand.ArgumentsStatements)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public virtual void Visit(DirectExpressionOperand operand)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public virtual void Visit(ProcessPropertyOperand operand)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public virtual void Visit(RFunctionOperand operand)
        {
        }

        /// <summary>
        /// Visits the argument statements in order.
        /// </summary>
        public virtual void Visit(DateAddBusinessFunctionOperand operand)
        {
            foreach (BaseStatement statement in operand.ArgumentsStatements)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Visits the argument statements in order.
        /// </summary>
        public virtual void Visit(IsBusinessDateFunctionOperand operand)
        {
            foreach (BaseStatement statement in operand.ArgumentsStatements)
            {
                statement.Accept(this);
            }
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public virtual void Visit(NullOperand operand)
        {
        }

        /// <summary>
        /// Visits the tested expression, then each listed value.
        /// </summary>
        public virtual void Visit(WhereInOperand operand)
        {
            operand.Expression.Accept(this);
            foreach (MathExpression value in operand.Values)
            {
                value.Accept(this);
            }
        }

        /// <summary>
        /// Instance filter operands: do nothing.
        /// </summary>
        public virtual void Visit(InstanceFilterIsReopenedOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterMissingStepsOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterStepExistsOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterTransitionBetweenStepsOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterPatternOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterDefinitionOperand operand)
        {
        }

        public virtual void Visit(InstanceFilterSwimlaneGroupsOperand operand)
        {
        }
            /// <summary>
        /// The exception a visitor throws for an element it can't handle.
        /// </summary>
        public static System.Exception NotSupported(BaseExpressionElement element)
        {
            return new System.NotSupportedException(string.Format("{0} is not supported here.", element == null ? "null" : element.GetType().Name));
        }

        /// <summary>
        /// A copy of the conditional in which a default that is itself only a conditional is
        /// merged into the cases (so "if a then x else (if b then y else z)" gives two cases and
        /// default z).
        /// </summary>
        public static ConditionalOperand Flatten(ConditionalOperand operand)
        {
            var result = new ConditionalOperand { UseDefault = operand.UseDefault, DefaultStatement = operand.DefaultStatement };
            result.Cases.AddRange(operand.Cases);
            while (result.UseDefault && result.DefaultStatement is MathExpression expression &&
                   expression.ExpressionElements.Count == 1 && expression.ExpressionElements[0] is ConditionalOperand nested)
            {
                result.Cases.AddRange(nested.Cases);
                result.UseDefault = nested.UseDefault;
                result.DefaultStatement = nested.DefaultStatement;
            }
            return result;
        }
    }
}
