using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    /// <summary>
    /// Describes a tree of menu action items. Its read-only Children list holds further instances
    /// of this same type, and its PropertyGridProxy attribute names this type again, so nesting can
    /// repeat to any depth.
    /// </summary>
    internal class PGMenuActionItemProxy : PGProxyBase
    {
        [DisplayName("Child items")]
        [Description("Allows you to see the list of all components in Viewer")]
        [DataMember]
        [ReadOnly(true)]
        [PropertyGridProxy(typeof(PGMenuActionItemProxy))]
        public List<PGMenuActionItemProxy> Children { get; set; }
    }
}
