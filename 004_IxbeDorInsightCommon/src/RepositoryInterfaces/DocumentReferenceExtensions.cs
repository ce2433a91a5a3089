using System;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Null-safe reads of document references.
    /// </summary>
    public static class DocumentReferenceExtensions
    {
        /// <summary>
        /// The referenced document's id; Guid.Empty for no reference.
        /// </summary>
        public static Guid Id(this IDocumentReference reference)
        {
            return reference == null ? Guid.Empty : reference.Id;
        }
    }
}
