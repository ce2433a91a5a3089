/*
 * Holds a list of object plans, either empty or filled from an existing sequence whose items are
 * added one by one in enumeration order.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixbedor.Insight.Node
{
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ObjectPlanCollection : ItemCollection<ObjectPlan>
    {
        #region Construction

        public ObjectPlanCollection()
        {

        }

        /// <summary>
        /// A null sequence throws before anything is added; each item goes through the base Add, so
        /// any rules that Add enforces also apply here.
        /// </summary>
        public ObjectPlanCollection(IEnumerable<ObjectPlan> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (var item in items)
            {
                Add(item);
            }
        }

        #endregion
    }
}
