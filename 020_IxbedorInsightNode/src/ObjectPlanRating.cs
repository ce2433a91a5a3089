using System;
using System.Diagnostics;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Represents <see cref="ObjectPlan"/> rating.
    /// </summary>
    [DebuggerDisplay("FilterRating = {FilterRating}, IndexRating = {IndexRating}, DimensionRating = {DimensionRating}, Frequency = {Frequency}")]
    internal sealed class ObjectPlanRating : IComparable<ObjectPlanRating>
    {
        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="ObjectPlanRating"/> type.
        /// </summary>
        /// <param name="filterRating">Filter rating.</param>
        /// <param name="dimensionRating">Dimensions count.</param>
        /// <param name="indexRating">Index rating.</param>
        /// <param name="frequency">Plan frequency.</param>
        public ObjectPlanRating(double filterRating, int dimensionRating, int indexRating, Frequency frequency)
        {
            // The dimension rating is the reciprocal of the dimension count, so smaller plans rate
            // higher. For example, 4 dimensions give 0.25 and 2 dimensions give 0.5. A count of
            // zero or less gives 0 and avoids division by zero.
            FilterRating = filterRating;
            IndexRating = indexRating;
            DimensionRating = dimensionRating > 0 ? 1d / dimensionRating : 0;
            Frequency = frequency;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets filter rating.
        /// </summary>
        public double FilterRating { get; }

        /// <summary>
        /// Gets index rating.
        /// </summary>
        public int IndexRating { get; }

        /// <summary>
        /// Gets dimensions rating.
        /// </summary>
        public double DimensionRating { get; }

        /// <summary>
        /// Gets plan frequency.
        /// </summary>
        public Frequency Frequency { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the current <see cref="ObjectPlanRating"/> with another <see cref="ObjectPlanRating"/>.
        /// </summary>
        /// <param name="other">Other <see cref="ObjectPlanRating"/> to compare.</param>
        /// <returns>A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.</returns>
        public int CompareTo(ObjectPlanRating other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The comparison is lexicographic: filter rating, then index rating, then dimension
            // rating, then frequency. A later key decides only when every earlier key ties. Larger
            // values rank better.
            int result = FilterRating.CompareTo(other.FilterRating);
            if (result == 0)
            {
                result = IndexRating.CompareTo(other.IndexRating);
                if (result == 0)
                {
                    result = DimensionRating.CompareTo(other.DimensionRating);
                    if (result == 0)
                    {
                        // Frequency breaks the tie only when all three ratings are exactly equal.
                        result = Frequency.CompareTo(other.Frequency);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
