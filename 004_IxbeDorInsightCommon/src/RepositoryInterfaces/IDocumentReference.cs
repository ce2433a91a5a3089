/*
 * Read-only reference to a document by id, name, type and category. The covariant generic form
 * hides Document with a T-typed version, so implementers must supply both.
 */
using System;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    public interface IDocumentReference
    {
        Guid Id { get; }
        string Name { get; }
        Type DocumentType { get; }
        string Category { get; }
        IIdentifiable Document { get; }
    }

    public interface IDocumentReference<out T> : IDocumentReference
    {
        new T Document { get; }
    }
}
