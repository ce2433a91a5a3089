/*
 * An instance-filter operand of kind InstanceFilterMissingSteps that holds a list of step-number
 * expressions. Visitors reach it through Accept, which dispatches to their overload for this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("Steps count={StepNumbers?.Count}")]
    [DataContract]
    public class InstanceFilterMissingStepsOperand : BaseOperand
    {
        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterMissingSteps; }
        }

        /// <summary>
        /// The list starts empty. The setter throws ArgumentNullException on null but accepts an
        /// empty list.
        /// </summary>
        private List<MathExpression> _stepNumbers = new List<MathExpression>();

        [DataMember]
        public List<MathExpression> StepNumbers
        {
            get { return _stepNumbers; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _stepNumbers = value;
            }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
