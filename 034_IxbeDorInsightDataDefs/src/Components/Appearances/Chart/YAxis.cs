using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Chart
{
    /// <summary>
    /// The value (vertical) axis of a chart.
    /// </summary>
    [DataContract]
    [Serializable]
    public class YAxis : AxisBase
    {
        [DataMember]
        public bool IsInverse { get; set; }

        [DataMember]
        public bool IsLogarithmic { get; set; }
    }
}
