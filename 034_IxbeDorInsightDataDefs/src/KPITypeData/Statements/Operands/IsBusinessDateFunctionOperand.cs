/*
 * Describes a non-aggregate special-function operand of kind IsBusinessDateFunction, whose variant
 * is held in an IsBusinessDateFunctionType value.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DataContract]
    public class IsBusinessDateFunctionOperand : SpecialFunctionOperandBase
    {
        [DataMember]
        public IsBusinessDateFunctionType Type { get; set; }

        protected override bool IsAggregateCore
        {
            get { return false; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.IsBusinessDateFunction; }
        }

        /// <summary>
        /// Double dispatch resolves this call to the visitor's overload for this concrete class.
        /// </summary>
        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
