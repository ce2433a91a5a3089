using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
    /// <summary>
    /// Represents a document that can be scheduled
    /// </summary>
    public interface IScheduling: IIdentifiable, IDocumentMarker
    {
        /// <summary>
        /// Scheduling data
        /// </summary>
        Scheduling Scheduling { get; set; }
    }
}
