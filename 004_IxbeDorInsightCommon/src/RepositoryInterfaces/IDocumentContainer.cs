/*
 * Holds a document descriptor, its raw bytes and its reference list, with change and new flags.
 * References can be set through the property or through SetReferences, and IsDataChanged is
 * read-only.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    public interface IDocumentContainer
    {
        DocumentDescriptor Descriptor { get; set; }
        byte[] Data { get; set; }
        List<DocumentReference> References { get; set; }
        bool IsDataChanged { get; }
        bool IsNew { get; set; }

        // make identifiable (in case !IsNew)
        Guid Id { get; set; }
        String Name { get; set; }

        void SetReferences( List<DocumentReference> list );
    }
}
