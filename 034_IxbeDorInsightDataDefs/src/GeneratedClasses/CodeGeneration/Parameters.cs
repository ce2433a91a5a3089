using System;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
    /// <summary>
    /// What BaseCodeGenerator turns into code at one step: a statement, or an operand of the
    /// enclosing statement. IsExpression is set for operands met inside a statement (their value
    /// is converted to the operand's type); UseOperand wraps event field values as Operand (as
    /// in conditions) and is handed down to nested operands.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// A top-level statement.
        /// </summary>
        public Parameters(BaseStatement statement)
            : this(statement, true)
        {
        }

        public Parameters(BaseStatement statement, bool useOperand)
        {
            Statement = statement;
            UseOperand = useOperand;
        }

        /// <summary>
        /// A statement nested in the parent's operand (a case, a default, a variable).
        /// </summary>
        public Parameters(Parameters parent, BaseStatement statement)
            : this(parent, statement, parent != null && parent.UseOperand)
        {
        }

        public Parameters(Parameters parent, BaseStatement statement, bool useOperand)
        {
            Parent = parent;
            Statement = statement;
            UseOperand = useOperand;
        }

        /// <summary>
        /// An operand of the parent's statement.
        /// </summary>
        public Parameters(Parameters parent, BaseOperand operand, bool useOperand)
        {
            Parent = parent;
            Statement = parent?.Statement;
            Operand = operand;
            UseOperand = useOperand;
            IsExpression = true;
        }

        public Parameters Parent { get; private set; }

        public BaseStatement Statement { get; private set; }

        public BaseOperand Operand { get; private set; }

        public bool UseOperand { get; private set; }

        public bool IsExpression { get; private set; }
    }
}
