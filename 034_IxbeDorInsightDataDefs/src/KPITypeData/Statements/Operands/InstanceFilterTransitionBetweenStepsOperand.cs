/*
 * An instance-filter operand of kind InstanceFilterTransitionBetweenSteps that describes a move
 * from one step expression to another. It carries a duration and a comparison mode for checking
 * that duration. Visitors handle it through Accept.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("From={From}; To={To}; Duration={Duration}")]
    [DataContract]
    public class InstanceFilterTransitionBetweenStepsOperand : BaseOperand
    {
        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterTransitionBetweenSteps; }
        }

        /// <summary>
        /// All three parts start as empty expressions, and their setters reject null with
        /// ArgumentNullException.
        /// </summary>
        private MathExpression _from = new MathExpression();
        private MathExpression _to = new MathExpression();
        private DateTimeDurationExpression _duration = new DateTimeDurationExpression();

        [DataMember]
        public MathExpression From
        {
            get { return _from; }
            set 
            {
                if(value == null)
                    throw new ArgumentNullException("value");
                _from = value; 
            }
        }

        [DataMember]
        public MathExpression To
        {
            get { return _to; }
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _to = value; 
            }
        }

        [DataMember]
        public DateTimeDurationExpression Duration
        {
            get { return _duration; }
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _duration = value; 
            }
        }

        /// <summary>
        /// DefaultValue only makes XmlSerializer omit the attribute when the value equals AtLeast.
        /// It does not set the property, which starts at the enum's zero value. A missing attribute
        /// on read leaves the property at whatever value it already holds.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        [DefaultValue(FilterTransitionBetweenComparison.AtLeast)]
        public FilterTransitionBetweenComparison Comparison { get; set; }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
