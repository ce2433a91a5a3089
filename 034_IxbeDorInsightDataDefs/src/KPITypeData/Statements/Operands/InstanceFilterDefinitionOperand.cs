/*
 * An operand that points to a process filter definition document. It reports its operand type and
 * sends visitors to their overload for this class.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("PFD={ProcessFilterDefinition.Name} ({ProcessFilterDefinition.Id})")]
    [DataContract]
    public class InstanceFilterDefinitionOperand : BaseOperand
    {
        /// <summary>
        /// Null is refused on set. The field is still null until the first assignment, though, so a
        /// new instance returns null here.
        /// </summary>
        private DocumentReference<ProcessFilterDefinition> _processFilterDefinition;
        [DataMember]
        public DocumentReference<ProcessFilterDefinition> ProcessFilterDefinition
        {
            get { return _processFilterDefinition; }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(value));
                }

                _processFilterDefinition = value;
            }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterDefinition; }
        }

        /// <summary>
        /// Double dispatch: the compiler picks the visitor overload for this exact type.
        /// </summary>
        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
