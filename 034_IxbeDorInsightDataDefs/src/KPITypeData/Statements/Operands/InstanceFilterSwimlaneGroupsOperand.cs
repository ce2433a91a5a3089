/*
 * An instance-filter operand of kind InstanceFilterSwimlaneGroups that holds an array of
 * references to swimlane group documents. Visitors handle it through Accept.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("SGs count={SwimlaneGroups.Length}")]
    [DataContract]
    public class InstanceFilterSwimlaneGroupsOperand : BaseOperand
    {
        /// <summary>
        /// There is no initializer, so the array stays null until assigned. The setter throws
        /// ArgumentNullException on null but accepts an empty array.
        /// </summary>
        private DocumentReference<SwimlaneGroup>[] _swimlaneGroups;

        [DataMember]
        public DocumentReference<SwimlaneGroup>[] SwimlaneGroups
        {
            get { return _swimlaneGroups; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _swimlaneGroups = value; 
            }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.InstanceFilterSwimlaneGroups; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
