/*
 * Read-only Guid, name and category that identify a document.
 */
using System;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    public interface IDocumentIdentificator
    {
        Guid Id { get; }
        string Name { get; }
        string Category { get; }
    }
}
