using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Appearance of the global filters component: its column widths and mode.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlobalFiltersAppearance : BaseComponentAppearance
    {
        public override EComponentType ComponentType
        {
            get { return EComponentType.GlobalFilters; }
        }

        [DataMember]
        public double DimensionColumn { get; set; }

        [DataMember]
        public double GroupColumn { get; set; }

        [DataMember]
        public double IdColumn { get; set; }

        [DataMember]
        public double ValueColumn { get; set; }

        /// <summary>
        /// The component shows the user's own filters only.
        /// </summary>
        [DataMember]
        public bool UserMode { get; set; }
    }
}
