/*
 * Groups the object plans assigned to one server, identified by ServerKey, and is serialized under
 * a data contract. A shared comparer treats two plans as equal when their keys and their Plans
 * collections match.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace Ixbedor.Insight.Node
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("ServerKey = {ServerKey}, Plans = {Plans.Count}")]
    public sealed class ServerPlan
    {
        /// <summary>
        /// Builds the comparer once. It combines equality of ServerKey with an unordered comparison
        /// of Plans that uses ObjectPlan.EqualityComparer.
        /// </summary>
        static ServerPlan()
        {
            EqualityComparer = Comparers.AddEqualityUnordered(
                new ComparerBuilder<ServerPlan>()
                         .AddEquality(_ => _.ServerKey, null),
                _ => _.Plans, ObjectPlan.EqualityComparer)
                                        .ToEqualityComparer();
        }

        public ServerPlan(string key, IEnumerable<ObjectPlan> items = null)
        {
            // A null key becomes the empty string, and a null items argument leaves Plans empty
            // but not null.
            this.ServerKey = key ?? string.Empty;
            this.Plans = new ObjectPlanCollection();
            if (items != null)
                foreach (var item in items)
                    this.Plans.Add(item);
        }

        public static EqualityComparer<ServerPlan> EqualityComparer { get; private set; }

        [DataMember]
        public string ServerKey { get; private set; }

        [DataMember]
        public ObjectPlanCollection Plans { get; private set; }
    }
}
