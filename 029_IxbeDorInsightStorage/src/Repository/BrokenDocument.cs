using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.Storage.Repository
{
    /// <summary>
    /// Stands in the cache for a stored document that could not be deserialized, so the load goes
    /// on and the document is read again from its container when asked for.
    /// </summary>
    public class BrokenDocument : IIdentifiable
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid ParentId { get; set; }

        public string OwnerId { get; set; }

        public string DocumentDescription { get; set; }
    }
}
