using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// The value of another metric, referenced by its id.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AnotherKPIOperand : BaseOperand
    {
        [DataMember]
        [XmlAttribute]
        public Guid Id { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.AnotherKPI; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
