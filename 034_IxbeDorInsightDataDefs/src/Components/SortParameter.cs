using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// How a drill-down's values are ordered: by a series' values, or by the values themselves
    /// (their ids, or their translations).
    /// </summary>
    [DataContract]
    [Serializable]
    public class SortParameter
    {
        [DataMember, XmlAttribute]
        public EOrderByDirection Direction { get; set; }

        /// <summary>
        /// Series whose values give the order; empty to order by the values themselves.
        /// </summary>
        [DataMember, XmlAttribute]
        public Guid SeriesId { get; set; }

        [DataMember, XmlAttribute]
        public bool SortByTranslation { get; set; }
    }
}
