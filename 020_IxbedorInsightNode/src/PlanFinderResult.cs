using System;
using System.Diagnostics;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Schema for search plan result.
    /// </summary>
    [DebuggerDisplay("ServerKey = {ServerKey}, ObjectPlanKey = {ObjectPlanKey}")]
    public sealed class PlanFinderResult
    {
        /// <summary>
        /// A successful result has empty FailureDetails, and its ratings default to zero.
        /// </summary>
        internal PlanFinderResult(PlanFinderPlan plan, double filterRating = 0, int dimensionRating = 0)
            : this(plan, filterRating, dimensionRating, string.Empty)
        {
        }

        /// <summary>
        /// A failure uses -1 for both ratings, so it compares below any success that has
        /// non-negative ratings.
        /// </summary>
        internal PlanFinderResult(PlanFinderPlan plan, string failureDetails)
            : this(plan, -1, -1, failureDetails)
        {
        }

        /// <summary>
        /// dimensionRating is passed to ObjectPlanRating in its index-rating position. The plan's
        /// dimension count goes in the dimension position. For example, dimensionRating 2 on a plan
        /// with 4 dimensions gives IndexRating 2 and DimensionRating 0.25.
        /// </summary>
        private PlanFinderResult(
            PlanFinderPlan plan, double filterRating, int dimensionRating, string failureDetails)
        {
            if (plan == null)
            {
                throw new ArgumentNullException("plan");
            }

            ServerKey = plan.ServerKey;
            var objectPlan = plan.ObjectPlan;
            // plan.ObjectPlan is not null-checked here, because the PlanFinderPlan constructor
            // already guarantees it is not null.
            ObjectPlanKey = objectPlan.Key;
            ObjectSource = new ObjectSource(objectPlan.SourceId, objectPlan.ObjectId);
            Rating = new ObjectPlanRating(
                filterRating, objectPlan.Dimensions.Count, dimensionRating, objectPlan.Frequency);
            FailureDetails = failureDetails;
        }

        #region Properties

        /// <summary>
        /// Gets server key.
        /// </summary>
        public string ServerKey { get; }

        /// <summary>
        /// Gets object key.
        /// </summary>
        public string ObjectPlanKey { get; }

        /// <summary>
        /// Gets source.
        /// </summary>
        internal ObjectSource ObjectSource { get; }

        /// <summary>
        /// Gets result rating, the biggest values are the best.
        /// </summary>
        internal ObjectPlanRating Rating { get; }

        /// <summary>
        /// Gets failure details.
        /// </summary>
        internal string FailureDetails { get; }

        #endregion
    }
}
