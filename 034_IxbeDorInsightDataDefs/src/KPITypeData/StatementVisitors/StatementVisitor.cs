using System;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors
{
    /// <summary>
    /// Walks a statement and calls the given action for each field, SQL function, direct
    /// expression and operator met; actions left null are skipped.
    /// </summary>
    public class StatementVisitor : StatementVisitorBase
    {
        public Action<FieldOperand> EventOperandAction { get; set; }

        public Action<SQLFunctionOperand> SqlFunctionAction { get; set; }

        public Action<DirectExpressionOperand> DirectExpressionAction { get; set; }

        public Action<Operator> OperatorAction { get; set; }

        public override void Visit(FieldOperand eventFieldOperand)
        {
            EventOperandAction?.Invoke(eventFieldOperand);
        }

        /// <summary>
        /// The action runs before the arguments are visited.
        /// </summary>
        public override void Visit(SQLFunctionOperand sqlFunction)
        {
            SqlFunctionAction?.Invoke(sqlFunction);
            base.Visit(sqlFunction);
        }

        public override void Visit(DirectExpressionOperand operand)
        {
            DirectExpressionAction?.Invoke(operand);
        }

        public override void Visit(Operator op)
        {
            OperatorAction?.Invoke(op);
            OnOperator(op);
        }

        /// <summary>
        /// Called for every operator; does nothing by default.
        /// </summary>
        protected virtual void OnOperator(Operator op)
        {
        }
    }
}
