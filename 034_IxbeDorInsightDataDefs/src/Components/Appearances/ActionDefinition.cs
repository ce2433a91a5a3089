using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// What a component does on one of its events: drill down, set a filter on a driver group,
    /// open a view ...
    /// </summary>
    [DataContract]
    [Serializable]
    public class ActionDefinition
    {
        [DataMember]
        public EActionType ActionType { get; set; }

        [DataMember]
        public EEventType EventType { get; set; }

        /// <summary>
        /// Which interval (first, last ...) the action selects by default.
        /// </summary>
        [DataMember]
        public EDefaultIntervalType DefaultIntervalType { get; set; }

        /// <summary>
        /// Name of the driver group the action filters.
        /// </summary>
        [DataMember]
        public string DriverGroup { get; set; }

        [DataMember]
        public bool IsScopedByDimension { get; set; }

        [DataMember]
        public string SpecialDimension { get; set; }

        [DataMember]
        public bool UseCurrentDimension { get; set; }

        /// <summary>
        /// The filter group of the action's driver group as seen from the component's parent (a
        /// local group is distinct per parent).
        /// </summary>
        public FilterGroup GetDriverGroup(Guid parentId, IEnumerable<IDriverGroup> driverGroups)
        {
            return FilterGroupHelper.GetFilterGroup(DriverGroup, parentId, driverGroups);
        }
    }
}
