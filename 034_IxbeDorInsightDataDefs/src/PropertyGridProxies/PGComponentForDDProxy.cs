/*
 * Property-grid proxy exposing a component's data definition and appearance under display names;
 * both are marked HideLevel, and the appearance carries a PropertyGridProxy attribute naming
 * PGAppearanceForLabelDDProxy.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    public class PGComponentForDDProxy : PGProxyBase
    {
        [DisplayName("Data binding")]
        [HideLevel]
        public BaseDataDefinition DataDefinition { get; set; }

        [DisplayName("Appearance")]
        [HideLevel]
        [PropertyGridProxy(typeof(PGAppearanceForLabelDDProxy))]
        public BaseComponentAppearance Appearance { get; set; }
    }
}
