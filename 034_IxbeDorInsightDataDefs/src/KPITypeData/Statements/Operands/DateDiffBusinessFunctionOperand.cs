/*
 * Marks a business date-difference call: a special function operand that is never an aggregate and
 * carries the business function type to use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// Number of business intervals (days, hours...) between two dates by a business calendar.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DateDiffBusinessFunctionOperand : SpecialFunctionOperandBase
    {
        public DateDiffBusinessFunctionOperand()
        {
        }

        /// <summary>
        /// Name and argument names are passed to the base as given; this class adds only Type.
        /// </summary>
        public DateDiffBusinessFunctionOperand(string name, IEnumerable<string> arguments)
            : base(name, arguments)
        {
        }

        [DataMember]
        public DateDiffBusinessFunctionType Type { get; set; }

        protected override bool IsAggregateCore
        {
            get { return false; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.DateDiffBusinessFunction; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
