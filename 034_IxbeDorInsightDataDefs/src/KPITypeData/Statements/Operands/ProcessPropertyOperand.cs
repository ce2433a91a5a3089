using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// Operand that reads a process property identified by PropertyId.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class ProcessPropertyOperand : BaseOperand
    {
        /// <summary>
        /// Defaults to true on construction, matching the declared default value.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        public bool ApplyTT { get; set; } = true;

        protected string _propertyId;
        [DataMember]
        public string PropertyId
        {
            get { return _propertyId; }
            set
            {
                _propertyId = value;
            }
        }

        /// <summary>
        /// Returns the property id, which may be null.
        /// </summary>
        public override string ToString()
        {
            return PropertyId;
        }

        public EPropertyType PropertyType
        {
            get { return EPropertyType.ProcessProperty; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.ProcessProperty; }
        }

        /// <summary>
        /// Only PropertyId is copied, so the clone always has ApplyTT set to true whatever the
        /// source holds.
        /// </summary>
        public override object Clone()
        {
            return new ProcessPropertyOperand
            {
                PropertyId = PropertyId
            };
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
