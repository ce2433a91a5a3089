/*
 * An instance-filter operand of kind InstanceFilterStepExists that pairs a step-number expression
 * with a count expression. Visitors handle it through Accept.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("StepNumber={StepNumber}; Count={Count}")]
    [DataContract]
    public class InstanceFilterStepExistsOperand : BaseOperand
    {
        public override EOperandType OperandType
        { get { return EOperandType.InstanceFilterStepExists; } }

        /// <summary>
        /// Both expressions start empty, so a new operand can be read without null checks.
        /// </summary>
        private MathExpression _stepNumber = new MathExpression();
        private MathExpression _count = new MathExpression();

        [DataMember]
        public MathExpression StepNumber
        {
            get { return _stepNumber; }
            set
            {
                // Assigning null throws ArgumentNullException, and Count's setter follows the same
                // rule.
                if (value == null)
                    throw new ArgumentNullException("value");
                _stepNumber = value;
            }
        }

        [DataMember]
        public MathExpression Count
        {
            get { return _count; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _count = value;
            }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
