using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Grid appearance of a metric grid.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MetricGridAppearance : GridAppearance
    {
        public override EComponentType ComponentType
        {
            get { return EComponentType.MetricGrid; }
        }

        /// <summary>
        /// Subtotal rows are left out of the grid.
        /// </summary>
        [DataMember]
        public bool HideSubtotals { get; set; }
    }
}
