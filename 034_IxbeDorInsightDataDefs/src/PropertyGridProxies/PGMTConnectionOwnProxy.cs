/*
 * Exposes two serializable ConnectionInformation values to a property grid, a main one with an
 * empty display name and an admin one. The PropertyGridProxy attribute on each names
 * PGMTConnectionProxy as that connection's proxy type.
 */
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DBCore;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    internal class PGMTConnectionOwnProxy : PGProxyBase
    {
        [DataMember]
        [DisplayName("")]
        [PropertyGridProxy(typeof(PGMTConnectionProxy))]
        [HideLevel]
        public ConnectionInformation Connection { get; set; }

        [DataMember]
        [DisplayName("Admin connection")]
        [PropertyGridProxy(typeof(PGMTConnectionProxy))]
        [HideLevel]
        public ConnectionInformation AdminConnection { get; set; }
    }
}
