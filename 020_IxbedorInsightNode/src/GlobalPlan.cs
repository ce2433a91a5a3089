/*
 * Holds the plans of all servers as one serializable object, starting with an empty server
 * collection.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;

namespace Ixbedor.Insight.Node {
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("Servers = {" + nameof(Servers) + ".Count}")]
    [JsonIncludeType]
    public sealed class GlobalPlan {
        static GlobalPlan() {
            // Built once for the type: two global plans are equal when they hold equal server
            // plans, in any order, as judged by ServerPlan.EqualityComparer.
            EqualityComparer = new ComparerBuilder<GlobalPlan>()
                .AddEqualityUnordered(_ => _.Servers, ServerPlan.EqualityComparer).ToEqualityComparer();
        }

        public GlobalPlan() {
            Servers = new ServerPlanCollection();
        }

        [DataMember]
        public ServerPlanCollection Servers { get; private set; }

        public static EqualityComparer<GlobalPlan> EqualityComparer { get; private set; }
    }
}
