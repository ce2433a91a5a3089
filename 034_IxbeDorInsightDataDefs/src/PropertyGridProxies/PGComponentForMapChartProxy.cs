/*
 * Exposes only a BaseComponentAppearance value to a property grid, under the display name
 * "Appearance" and tagged with HideLevel.
 */
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGComponentForMapChartProxy : PGProxyBase
    {
        [DisplayName("Appearance")]
        [HideLevel]
        public BaseComponentAppearance Appearance { get; set; }
    }
}
