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
        public NewVariableOperand()
        {
        }

        public NewVariableOperand(string name, Guid variableId)
        {
            Name = name;
            VariableId = variableId;
        }

        /// <summary>
        /// Identifies the variable; KnownVariable operands reading it carry the same id.
        /// </summary>
        [DataMember]
        public Guid VariableId { get; set; }

        /// <summary>
        /// The statement whose value the variable takes.
        /// </summary>
        [DataMember]
        public BaseStatement DeterminantStatement { get; set; }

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
            var clone = (NewVariableOperand)MemberwiseClone();
            if (DeterminantStatement != null)
            {
                clone.DeterminantStatement = (BaseStatement)DeterminantStatement.Clone();
            }
            return clone;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
