/*
 * Stores a business calendar as its id plus the operand's Name and exposes the pair as a reference
 * object that is rebuilt on every read. Only CalendarId carries DataMember here; the Calendar
 * property is excluded from both serializers.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A reference to a business calendar, used as argument of the business date functions.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CalendarOperand : BaseOperand
    {
        [DataMember]
        public Guid CalendarId { get; set; }

        /// <summary>
        /// The calendar as a reference (CalendarId and the operand's Name).
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public InsightObjectReference<CalendarObject> Calendar
        {
            // A new reference is built on each read, so edits to the returned object do not reach
            // the operand; assign Calendar again to change it.
            get { return new InsightObjectReference<CalendarObject>(CalendarId, Name); }
            set
            {
                // A null reference clears the id to Guid.Empty and the name to null.
                CalendarId = value == null ? Guid.Empty : value.Id;
                Name = value == null ? null : value.Name;
            }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.Calendar; }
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
