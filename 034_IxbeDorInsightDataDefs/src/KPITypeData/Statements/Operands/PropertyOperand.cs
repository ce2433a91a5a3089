/*
 * Names a process property by its PropertyId, which is written as an XML attribute; the operand
 * reports itself as a ProcessProperty operand and sends visitors to their overload for it.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A property of a process, referenced by its id.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PropertyOperand : BaseOperand
    {
        [DataMember]
        [XmlAttribute]
        public string PropertyId { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.ProcessProperty; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// A shallow copy is enough for PropertyId: a string can't be changed in place, so the
        /// clone and the original share no state through it.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            // Shows the display Name, not the PropertyId.
            return Name;
        }
    }
}
