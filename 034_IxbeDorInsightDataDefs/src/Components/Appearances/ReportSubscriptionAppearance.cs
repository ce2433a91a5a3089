/*
 * Appearance for the report subscription component that adds no settings and reports
 * ReportSelfSubscription as its component type.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
	[DataContract]
    public class ReportSubscriptionAppearance : BaseComponentAppearance
	{
        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            get { return EComponentType.ReportSelfSubscription; }
        }
    }
}
