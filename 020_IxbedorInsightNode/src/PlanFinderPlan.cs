using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Schema for search plan.
    /// </summary>
    [DebuggerDisplay("ServerKey = {ServerKey}, ObjectPlan = {ObjectPlan.Key}")]
    internal sealed class PlanFinderPlan
    {
        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="PlanFinderPlan"/> type.
        /// </summary>
        /// <param name="serverKey">Server key.</param>
        /// <param name="objectPlan">Object plan.</param>
        /// <param name="linkedProcesses">Linked processes.</param>
        public PlanFinderPlan(
            string serverKey,
            ObjectPlan objectPlan,
            IEnumerable<ObjectId> linkedProcesses = null)
        {
            // An empty server key is also rejected, though it is reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(serverKey))
            {
                throw new ArgumentNullException("serverKey");
            }

            if (objectPlan == null)
            {
                throw new ArgumentNullException("objectPlan");
            }

            ServerKey = serverKey;
            ObjectPlan = objectPlan;
            // A missing linked-process list becomes an empty set, so LinkedProcesses is never null
            // and Contains can always be called on it.
            LinkedProcesses = linkedProcesses != null
                ? linkedProcesses.ToHashSet().AsReadOnly()
                : Sequence.EmptyReadOnlyHashSet<ObjectId>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets server key.
        /// </summary>
        public string ServerKey { get; }

        /// <summary>
        /// Gets object plan.
        /// </summary>
        public ObjectPlan ObjectPlan { get; }

        /// <summary>
        /// Gets linked processes IDs.
        /// </summary>
        public ReadOnlyHashSet<ObjectId> LinkedProcesses { get; }

        #endregion
    }
}
