using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A variable the calculation engine provides (e.g. the current moment), read by its name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class KnownVariable : BaseOperand
    {
        public KnownVariable()
        {
        }

        public KnownVariable(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Reads the variable a NewVariableOperand with the same id defines.
        /// </summary>
        public KnownVariable(string name, Guid variableId, ETypeKind valueType)
        {
            Name = name;
            VariableId = variableId;
            ValueType = valueType;
        }

        [DataMember]
        public Guid VariableId { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.KnownVariable; }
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
