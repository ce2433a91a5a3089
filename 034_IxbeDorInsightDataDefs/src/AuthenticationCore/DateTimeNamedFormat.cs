using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A .NET date pattern under a name users pick (e.g. "Full"), belonging to one DateTimeFormat.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "DateTimeNamedFormat")]
    [DataContract]
    [Serializable]
    public class DateTimeNamedFormat : InsightObject
    {
        public DateTimeNamedFormat()
        {
        }

        public DateTimeNamedFormat(Guid id, string name, string format, bool withTime)
            : base(id, name)
        {
            Format = format;
            WithTime = withTime;
        }

        /// <summary>
        /// Id of the DateTimeFormat the pattern belongs to.
        /// </summary>
        [DataMember]
        public Guid DateTimeFormatId { get; set; }

        [DataMember]
        public string Format { get; set; }

        /// <summary>
        /// True when the pattern shows the time of day too.
        /// </summary>
        [DataMember]
        public bool WithTime { get; set; }
    }
}
