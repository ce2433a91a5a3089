/*
 * Carries one serializable string of additional connection parameters; PGMTConnectionOwnProxy
 * names this type as the proxy for both of its connections.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGMTConnectionProxy : PGProxyBase
    {
        [DataMember]
        [DisplayName("Additional string")]
        [Description("This setting is the string of additional connection parameters.")]
        public string AdditionalString { get; set; }
    }
}
