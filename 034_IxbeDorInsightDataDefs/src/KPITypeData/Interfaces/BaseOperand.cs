/*
 * Base for the operands of KPI statement expressions. Each KnownType/XmlInclude pair registers one
 * operand subclass with both DataContract and XmlSerializer, so members typed as BaseOperand can
 * carry these subclasses through either serializer. Subclasses report their kind through
 * OperandType and take part in statement walks through Accept.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Interfaces
{
    [Serializable]
    [KnownType(typeof(Statements.Operands.DateDiffBusinessFunctionOperand))]
    [XmlInclude(typeof(Statements.Operands.DateDiffBusinessFunctionOperand))]
    [DataContract]
    [KnownType(typeof(Statements.Operands.AnotherKPIOperand))]
    [XmlInclude(typeof(Statements.Operands.AnotherKPIOperand))]
    [KnownType(typeof(Statements.Operands.CalendarOperand))]
    [XmlInclude(typeof(Statements.Operands.CalendarOperand))]
    [KnownType(typeof(Statements.Operands.ConditionalOperand))]
    [XmlInclude(typeof(Statements.Operands.ConditionalOperand))]
    [KnownType(typeof(Statements.Operands.SQLFunctionOperand))]
    [XmlInclude(typeof(Statements.Operands.SQLFunctionOperand))]
    [KnownType(typeof(Statements.Operands.StoredConstant))]
    [XmlInclude(typeof(Statements.Operands.StoredConstant))]
    [KnownType(typeof(Statements.Operands.ExpressionFunctionOperand))]
    [XmlInclude(typeof(Statements.Operands.ExpressionFunctionOperand))]
    public abstract class BaseOperand : BaseExpressionElement
    {
        [DataMember]
        public virtual ETypeKind ValueType { get; set; }

        /// <summary>
        /// Fixed by each subclass, so it is not serialized.
        /// </summary>
        [XmlIgnore]
        public abstract EOperandType OperandType { get; }

        [DataMember]
        public virtual string Name { get; set; }

        /// <summary>
        /// Each subclass hands itself to the matching visitor method.
        /// </summary>
        public abstract void Accept(IStatementVisitor visitor);

        /// <summary>
        /// True unless a subclass overrides it; XmlIgnore keeps it out of XML.
        /// </summary>
        [XmlIgnore]
        public virtual Boolean Defined { get { return true; } }

        /// <summary>
        /// Not virtual, so every operand reports true.
        /// </summary>
        [XmlIgnore]
        public bool IsOperand { get { return true; } }
    }
}
