using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A field of a mapped table, named by the table alias and the field id.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldOperand : BaseOperand
    {
        /// <summary>
        /// Id under which the event time of a row is read.
        /// </summary>
        public const string EventTimeFieldId = "moment";

        /// <summary>
        /// Compares operands by table alias and field id (ordinal, ignoring case).
        /// </summary>
        public static readonly IEqualityComparer<FieldOperand> TableFieldComparer = new TableFieldEqualityComparer();

        public FieldOperand()
        {
        }

        public FieldOperand(string fieldId)
        {
            FieldId = fieldId;
        }

        public FieldOperand(string fieldId, ETypeKind valueType)
        {
            FieldId = fieldId;
            ValueType = valueType;
        }

        [DataMember]
        [XmlAttribute]
        public string FieldId { get; set; }

        [DataMember]
        [XmlAttribute]
        public string TableAlias { get; set; }

        /// <summary>
        /// Name of the event (table) the field belongs to: its alias in the mapping.
        /// </summary>
        [XmlIgnore]
        public string EventName
        {
            get { return TableAlias; }
        }

        [XmlIgnore]
        public bool IsEventTime
        {
            get { return string.Equals(FieldId, EventTimeFieldId, StringComparison.OrdinalIgnoreCase); }
        }

        public override string Name
        {
            get { return FieldId; }
            set { FieldId = value; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.EventField; }
        }

        private string _representation;

        /// <summary>
        /// The alias and field id ("s.Region"), unless a caller set its own text (029 ChangesNode
        /// writes it when it renames a field). The base's Representation reads ToString, which
        /// returns this.
        /// </summary>
        [XmlIgnore]
        public new string Representation
        {
            get { return _representation ?? (string.IsNullOrEmpty(TableAlias) ? FieldId : TableAlias + "." + FieldId); }
            set { _representation = value; }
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
            return Representation;
        }

        private sealed class TableFieldEqualityComparer : IEqualityComparer<FieldOperand>
        {
            public bool Equals(FieldOperand x, FieldOperand y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return string.Equals(x.TableAlias, y.TableAlias, StringComparison.OrdinalIgnoreCase)
                       && string.Equals(x.FieldId, y.FieldId, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(FieldOperand obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.TableAlias ?? string.Empty) ^
                       StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FieldId ?? string.Empty);
            }
        }
    }
}
