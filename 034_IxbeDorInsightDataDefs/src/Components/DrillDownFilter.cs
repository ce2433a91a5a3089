using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Limits a drill-down to its first values (by count), optionally ordered by a series.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DrillDownFilter
    {
        [DataMember, XmlAttribute]
        public string DrillDownId { get; set; }

        [DataMember, XmlAttribute]
        public EDrillDownFillType DrillDownType { get; set; }

        [DataMember, XmlAttribute]
        public Guid FilterBySeriesId { get; set; }

        [DataMember, XmlAttribute]
        public int ValuesCount { get; set; }
    }
}
