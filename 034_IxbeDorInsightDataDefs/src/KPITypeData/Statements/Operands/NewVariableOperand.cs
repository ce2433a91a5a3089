using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A variable defined by an earlier statement of the same expression, read by its name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NewVariableOperand : BaseOperand
    {

        public override EOperandType OperandType
        {
            get { return EOperandType.NewVariable; }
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
