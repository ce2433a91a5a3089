/*
 * Settings for coloring swimlane transitions: which transition time figure to color by (average by
 * default), the time unit (seconds by default), and a list of painting conditions.
 */
namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Process;

    using System.Collections.Generic;
    using System.Runtime.Serialization;
    
    [DataContract]    
    public class SwimlaneTransitionColoring
    {
        [DataMember]
        public ETransitionTimeData ColoringTime { get; set; } = ETransitionTimeData.Average;

        [DataMember]
        public ETimeType ColoringMeasure { get; set; } = ETimeType.Seconds;

        /// <summary>
        /// The list starts empty and cannot be replaced from outside, so callers add to it. The
        /// private setter still lets the data contract serializer assign it.
        /// </summary>
        [DataMember]
        public List<CellPaintingItem> TransitionPaintConditions { get; private set; } = new List<CellPaintingItem>();
    }
}
