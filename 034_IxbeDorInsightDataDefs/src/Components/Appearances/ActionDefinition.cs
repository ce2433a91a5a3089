using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// One action of a component: what happens on a click and which dimension and driver group it
    /// acts on.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ActionDefinition
    {
        /// <summary>
        /// Kind of the action; flags may be combined.
        /// </summary>
        [DataMember]
        public EActionType ActionType { get; set; }

        /// <summary>
        /// A select-by-dimension action restricted to one dimension.
        /// </summary>
        [DataMember]
        public bool IsScopedByDimension { get; set; }

        /// <summary>
        /// The action uses the component's current dimension instead of SpecialDimension.
        /// </summary>
        [DataMember]
        public bool UseCurrentDimension { get; set; }

        [DataMember]
        public string SpecialDimension { get; set; }

        /// <summary>
        /// Interval preselected when SpecialDimension is a time dimension.
        /// </summary>
        [DataMember]
        public EDefaultIntervalType DefaultIntervalType { get; set; }

        [DataMember]
        public string DriverGroup { get; set; }
    }
}
