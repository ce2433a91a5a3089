/*
 * Exposes one YAxis value to a property grid as the "Second Y axis", in the "Chart appearance"
 * category and "Y axes" local group.
 */
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs.Components.Appearances.Chart;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGCombineSecondYAxis : PGProxyBase
    {
        [ResourceName]
        [DisplayName("Second Y axis")]
        [LocalGroupName("Y axes")]
        [Category("Chart appearance")]
        public YAxis YAxis { get; set; }
    }
}
