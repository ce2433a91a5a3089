/*
 * Holds a CASE expression as an ordered list of when/then pairs and an optional default statement.
 * The initial values and setters keep the case list and the default non-null, so Defined,
 * Representation and Clone use them without null checks. Each step keeps the order of Cases, which
 * matters because the first case that holds gives the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A case expression: the first case whose condition holds gives the value; when none holds
    /// the default statement does (if used).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ConditionalOperand : BaseOperand
    {
        private List<ConditionalCase> _cases = new List<ConditionalCase>();
        private BaseStatement _defaultStatement = new MathExpression();

        [DataMember]
        [XmlArray]
        public List<ConditionalCase> Cases
        {
            get { return _cases; }
            set { _cases = value ?? new List<ConditionalCase>(); }
        }

        [DataMember]
        public bool UseDefault { get; set; }

        [DataMember]
        public BaseStatement DefaultStatement
        {
            get { return _defaultStatement; }
            // Null is replaced by a new empty expression rather than stored.
            set { _defaultStatement = value ?? new MathExpression(); }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.Conditional; }
        }

        [XmlIgnore]
        public override bool Defined
        {
            get
            {
                // Each case needs both parts defined; the default counts only when UseDefault is
                // set. With no cases and no default in use, the operand is defined.
                return _cases.All(item => item.WhenStatement.Defined && item.ThenStatement.Defined)
                       && (!UseDefault || _defaultStatement.Defined);
            }
        }

        [XmlIgnore]
        public override string Representation
        {
            get
            {
                // E.g. one case "a.x > 1" then "1" with default "0" gives "CASE WHEN a.x > 1 THEN
                // 1 ELSE 0 END"; with no cases and no default it reads "CASE END".
                var builder = new StringBuilder("CASE");
                foreach (var item in _cases)
                {
                    builder.AppendFormat(" WHEN {0} THEN {1}", item.WhenStatement.Representation, item.ThenStatement.Representation);
                }
                if (UseDefault)
                {
                    builder.AppendFormat(" ELSE {0}", _defaultStatement.Representation);
                }
                builder.Append(" END");
                return builder.ToString();
            }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            var result = (ConditionalOperand)MemberwiseClone();
            // New case objects with cloned statements, so the copy shares no case or statement
            // with the original; the default is cloned even when UseDefault is off.
            result._cases = _cases.Select(item => new ConditionalCase
            {
                WhenStatement = (MathExpression)item.WhenStatement.Clone(),
                ThenStatement = (BaseStatement)item.ThenStatement.Clone()
            }).ToList();
            result._defaultStatement = (BaseStatement)_defaultStatement.Clone();
            return result;
        }

        public override string ToString()
        {
            return Representation;
        }
    }
}
