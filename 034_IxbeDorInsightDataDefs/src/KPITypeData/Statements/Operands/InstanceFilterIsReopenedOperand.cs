/*
 * An instance-filter operand of kind InstanceFilterIsReopened that carries no data. It only
 * reports its operand type and hands itself to the visitor's overload for this class.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("IsReopened()")]
    [DataContract]
    public class InstanceFilterIsReopenedOperand : BaseOperand
    {
        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterIsReopened; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
