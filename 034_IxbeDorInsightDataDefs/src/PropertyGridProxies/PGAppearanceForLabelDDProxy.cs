/*
 * Exposes one string, the style name, to a property grid, tagged with a combo editor over text
 * styles.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGAppearanceForLabelDDProxy : PGProxyBase
    {
        [DisplayName("Style name")]
        [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
        public string ComponentStyleName { get; set; }
    }
}
