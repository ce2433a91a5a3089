/*
 * Represents a duration as two math expressions, an interval type and an interval count, shown in
 * the debugger as "type x count".
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DebuggerDisplay("{IntervalType} x {IntervalCount}")]
    [DataContract]
    public class DateTimeDurationExpression
    {
        /// <summary>
        /// Both parts start as empty MathExpression instances, so a new object can be read without
        /// null checks.
        /// </summary>
        private MathExpression _intervalType = new MathExpression();
        private MathExpression _intervalCount = new MathExpression();

        [DataMember]
        public MathExpression IntervalType
        {
            get { return _intervalType; }
            set
            {
                // Assigning null throws ArgumentNullException, and the same rule applies to
                // IntervalCount.
                if(value == null)
                    throw new ArgumentNullException("value");
                _intervalType = value; 
            }
        }

        [DataMember]
        public MathExpression IntervalCount
        {
            get { return _intervalCount; }
            set
            {
                if(value == null)
                    throw new ArgumentNullException("value");
                _intervalCount = value;
            }
        }
    }
}
