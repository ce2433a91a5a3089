/*
 * Marks a call of a named expression function. It adds its operand kind, visitor dispatch and a
 * copy that shares neither argument list with the original.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A call of a predefined expression function (math, string and date functions of the
    /// metric language).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExpressionFunctionOperand : FunctionOperand
    {
        public ExpressionFunctionOperand()
        {
        }

        public ExpressionFunctionOperand(string name, IEnumerable<string> arguments)
            : base(name, arguments)
        {
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.ExpressionFunction; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            var clone = (ExpressionFunctionOperand)MemberwiseClone();
            clone.Arguments = new List<string>(Arguments);
            // ConvertAll keeps count and order, so names and statements stay aligned by index in
            // the copy; each statement is cloned, and a null one stays null.
            clone.ArgumentsStatements = ArgumentsStatements.ConvertAll(statement => (Interfaces.BaseStatement)statement?.Clone());
            return clone;
        }
    }
}
