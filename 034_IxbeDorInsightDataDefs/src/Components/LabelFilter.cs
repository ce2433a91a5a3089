using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// A label placeholder showing the filter values of one dimension.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LabelFilter
    {
        [DataMember]
        public string DimensionName { get; set; }

        /// <summary>
        /// Text shown when the dimension is not filtered.
        /// </summary>
        [DataMember]
        public string NoFilterText { get; set; }
    }
}
