/*
 * Settings for the period driver component: the constructor turns HideNoSelection on, and
 * IsSimpleMode is fixed at true.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class PeriodDriverAppearance : DriverAppearance
    {
        public PeriodDriverAppearance()
        {
            HideNoSelection = true;
        }

        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            get { return EComponentType.PeriodDriver; }
        }

        public override bool IsSimpleMode
        {
            get { return true; }
            // The setter ignores the value passed and stores true in the base, so the stored value
            // agrees with the getter's constant.
            set { base.IsSimpleMode = true; }
        }
    }
}
