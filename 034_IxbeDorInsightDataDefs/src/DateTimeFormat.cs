using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A named date and time format users choose; one of them is the default (kept in the
    /// dashboard settings, IsDefault is worked out from them on load).
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DateTimeFormat", DocumentBuilder = typeof(DateTimeFormatBuilder))]
    public class DateTimeFormat : InsightObject
    {
        /// <summary>
        /// .NET format string of dates and times.
        /// </summary>
        [DataMember]
        public string Format { get; set; }

        [DataMember]
        public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Monday;

        [DataMember]
        public bool IsDefault { get; set; }

        public string FormatDateTime(DateTime value)
        {
            return string.IsNullOrEmpty(Format) ? value.ToString() : value.ToString(Format);
        }
    }
}
