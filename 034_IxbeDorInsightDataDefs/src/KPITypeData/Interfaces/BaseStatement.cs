using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Interfaces
{
    /// <summary>
    /// A statement of a metric or field expression: a math expression, a case statement or an
    /// aggregation function. It knows its kind, the type of its value and the variable it defines.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(Statements.MathExpression))]
    [KnownType(typeof(Statements.CaseStatement))]
    [KnownType(typeof(Statements.ProcessesFunction))]
    [KnownType(typeof(Statements.ProcessStatesFunction))]
    [XmlInclude(typeof(Statements.MathExpression))]
    [XmlInclude(typeof(Statements.CaseStatement))]
    [XmlInclude(typeof(Statements.ProcessesFunction))]
    [XmlInclude(typeof(Statements.ProcessStatesFunction))]
    public abstract class BaseStatement : BaseExpressionElement, IDefinable
    {
        [XmlIgnore]
        public abstract EStatementType StatementType { get; }

        /// <summary>
        /// Type of the statement's value.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public virtual ETypeKind ValueType { get; set; }

        /// <summary>
        /// Name of the variable the statement assigns; empty when it assigns none.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public virtual string DefinedVariable { get; set; } = string.Empty;

        [XmlIgnore]
        public virtual bool Defined
        {
            get { return true; }
        }

        public abstract void Accept(IStatementVisitor visitor);
    }
}
