using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Chart
{
    /// <summary>
    /// The category (horizontal) axis of a chart.
    /// </summary>
    [DataContract]
    [Serializable]
    public class XAxis : AxisBase
    {
        /// <summary>
        /// Number of points shown at once (0: all).
        /// </summary>
        [DataMember]
        public int VisibleDataPoints { get; set; }
    }
}
