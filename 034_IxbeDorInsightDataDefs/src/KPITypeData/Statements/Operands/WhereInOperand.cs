/*
 * An operand holding one expression and a list of candidate values, with an IsNegative flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// For searching in list of values
    /// </summary>
    [Serializable]
    [DataContract]
    public class WhereInOperand : BaseOperand
    {
        public override EOperandType OperandType
        {
            get { return EOperandType.WhereIn; }
        }

        /// <summary>
        /// Expression and Values start non-null, and their setters throw on null, so an instance
        /// built in code always has both.
        /// </summary>
        MathExpression _expression = new MathExpression();

        [DataMember]
        public MathExpression Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                _expression = value;
            }
        }

        /// <summary>
        /// The list is stored as given and not copied, so changes the caller makes later show
        /// through.
        /// </summary>
        List<MathExpression> _values = new List<MathExpression>();
        [DataMember]
        public List<MathExpression> Values
        {
            get { return _values; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                _values = value;
            }
        }

        /// <summary>
        /// Written as an XML attribute. DefaultValue(false) lets XmlSerializer leave it out when
        /// false.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [XmlAttribute]
        public bool IsNegative { get; set; }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
