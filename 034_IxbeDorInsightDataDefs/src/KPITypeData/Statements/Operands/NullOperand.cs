/*
 * An operand that stands for NULL in a statement and lets a visitor handle it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("NULL")]
    [DataContract]
    public class NullOperand : BaseOperand
    {
        /// <summary>
        /// The type is fixed, so it is left out of XML output.
        /// </summary>
        [XmlIgnore]
        public override EOperandType OperandType
        {
            get { return EOperandType.Null; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
