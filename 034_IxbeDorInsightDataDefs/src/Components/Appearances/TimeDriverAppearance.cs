using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for time driver component.
    /// </summary>
    [DataContract]
    public class TimeDriverAppearance : DriverAppearance
    {
        /// <summary>
        /// Gets component type as driver
        /// </summary>
        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            // The override pins the type to TimeDriver whatever the base driver appearance would
            // report.
            get
            {
                // This is the only member the class adds; everything else, including serialized
                // state, comes from DriverAppearance.
                return EComponentType.TimeDriver;
            }
        }


    }
}
