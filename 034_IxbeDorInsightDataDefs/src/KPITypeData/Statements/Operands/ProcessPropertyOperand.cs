/*
 * An operand that names a process property by id. It carries an ApplyTT flag, can be cloned and
 * accepts visitors.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [System.Serializable]
    [DataContract]
    public class ProcessPropertyOperand : BaseOperand
    {
        /// <summary>
        /// The initialiser and DefaultValue agree on true, so XmlSerializer leaves the flag out
        /// when it is true, and a reader that skips it still ends up with true.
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
        /// Returns the id, which is null until PropertyId is set.
        /// </summary>
        public override string ToString()
        {
            return PropertyId;
        }

        /// <summary>
        /// A fixed value with no setter and no DataMember, so it is never serialized.
        /// </summary>
        public EPropertyType PropertyType
        {
            get { return EPropertyType.ProcessProperty; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.ProcessProperty; }
        }

        /// <summary>
        /// PropertyId and ApplyTT are copied, so the clone matches the source.
        /// </summary>
        public override object Clone()
        {
            return new ProcessPropertyOperand
            {
                PropertyId = PropertyId,
                ApplyTT = ApplyTT
            };
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
