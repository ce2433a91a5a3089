/*
 * Holds ServerPlan objects keyed by ServerKey under a collection data contract. It can also build
 * a new plan and add it in one call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ServerPlanCollection : KeyedItemCollection<string, ServerPlan>
    {
        public ServerPlanCollection()
        {

        }

        public ServerPlanCollection(IEnumerable<ServerPlan> items)
            : base(items, null)
        {

        }

        /// <summary>
        /// Creates the ServerPlan, with a null key becoming empty, adds it under its key, and
        /// returns it so callers can keep filling its Plans.
        /// </summary>
        public ServerPlan Add(string serverKey, IEnumerable<ObjectPlan> plans = null)
        {
            var plan = new ServerPlan(serverKey, plans);
            this.Add(plan);
            return plan;
        }

        protected override string GetKeyForItem(ServerPlan item)
        {
            // The key is read straight from ServerKey, and a null item is rejected here.
            if (item == null) throw new ArgumentNullException(nameof(item));

            return item.ServerKey;
        }
    }
}
