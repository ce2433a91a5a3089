/*
 * Exposes one YAxis value to a property grid as the "First Y axis", in the "Chart appearance"
 * category and "Y axes" local group.
 */
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs.Components.Appearances.Chart;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGCombineYAxis :PGProxyBase
    {
        [ResourceName]
        [DisplayName("First Y axis")]
        [LocalGroupName("Y axes")]
        [Category("Chart appearance")]
        public YAxis YAxis { get; set; }
    }
}
