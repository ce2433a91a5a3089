/*
 * An instance-filter operand of kind InstanceFilterPattern that holds an ordered list of math
 * expressions. Visitors reach it through Accept.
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
    [DebuggerDisplay("Pattern={Pattern}")]
    [DataContract]
    public class InstanceFilterPatternOperand : BaseOperand
    {
        /// <summary>
        /// There is no initializer, so Pattern stays null until assigned. The setter rejects null
        /// but accepts an empty list.
        /// </summary>
        private List<MathExpression> _pattern;

        [DataMember]
        public List<MathExpression> Pattern
        {
            get { return _pattern; }
            set
            {
                if(value == null)
                    throw new ArgumentNullException("value");
                _pattern = value; 
            }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterPattern; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
