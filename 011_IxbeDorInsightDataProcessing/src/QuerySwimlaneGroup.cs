using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using static IxbeDor.Insight.Common.Comparers;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    ///   Represents the query swimlane group.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class QuerySwimlaneGroup : QueryProcessItem
    {
        /// <summary>
        ///   Gets the class paths.
        /// </summary>
        [DataMember(Name = "Paths")]
        private readonly ItemCollection<string> paths;

        /// <summary>
        ///   Initializes a new instance of the <see cref="QuerySwimlaneGroup"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="paths">The lanes.</param>
        public QuerySwimlaneGroup(ObjectId objectId, ObjectId processId, IEnumerable<string> paths)
            : base(objectId, processId)
        {
            // The incoming sequence is enumerated once, right here, and copied into a private
            // collection, so a lazy query passed in is run only once and later changes to its
            // source do not reach Paths.
            this.paths = new ItemCollection<string> { paths };
        }

        /// <summary>
        ///   Gets a comparer that considers identifiers when comparing <see cref="IQueryProcessItem"/> instances.
        /// </summary>
        /// <value>
        ///   A comparer that considers identifiers when comparing <see cref="IQueryProcessItem"/> instances.
        /// </value>
        public static new IEqualityComparer<QuerySwimlaneGroup> ByObjectIdEqualityComparer => QueryProcessItem.ByObjectIdEqualityComparer;

        /// <summary>
        ///   Gets the class paths of the lanes.
        /// </summary>
        /// <value>
        ///   The class paths of the lanes.
        /// </value>
        public IReadOnlyList<string> Paths => paths;

        /// <summary>
        ///   Creates the query swimlane group from the specified swimlane group.
        /// </summary>
        /// <param name="swimlaneGroup">The swimlane group.</param>
        /// <returns>
        ///   The new instance of the <see cref="QuerySwimlaneGroup"/> class.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="swimlaneGroup"/> is <see langword="null"/>.</exception>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static QuerySwimlaneGroup Create(SwimlaneGroup swimlaneGroup)
        {
            if (swimlaneGroup == null) throw new ArgumentNullException(nameof(swimlaneGroup));
            // Process is dereferenced below without its own check, so only a null lane list is
            // reported as an argument error here.
            if (swimlaneGroup.ProcessLanes == null) throw new ArgumentException("ProcessLanes == null", nameof(swimlaneGroup));

            // A lane with no step indexes becomes the path of an empty sequence instead of
            // failing, so every lane yields exactly one path and the order of Paths follows the
            // order of the lanes.
            var paths = swimlaneGroup.ProcessLanes.Select(lane => (lane.StepIndexes ?? Enumerable.Empty<int>()).ToSequenceString());

            // The select above stays lazy until the constructor copies it, so the lane conversion
            // runs only once, inside this call.
            return new QuerySwimlaneGroup(swimlaneGroup.ObjectId(), swimlaneGroup.Process.ObjectId(), paths);
        }

        /// <summary>
        ///   Logs the specified item data to the specified log builder.
        /// </summary>
        /// <param name="builder">The log builder.</param>
        /// <returns>
        ///   The log builder; or <see langword="null"/> when <paramref name="builder"/> is <see langword="null"/>.
        /// </returns>
        protected override LogBuilder LogCore(LogBuilder<ProcessReaderParametersLogContext> builder) =>
            builder?.Collection("Paths", Paths, null, false);
    }
}
