/*
 * Reports the server a task depends on as its single reference, labelled as the source FTP site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class TaskBuilder : DocumentBuilderBase<TaskDS>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TaskDS document, IDocumentStorage storage)
        {
            // All server descriptors are loaded into a dictionary keyed by Id when the iterator is
            // first enumerated; ToDictionary throws if two descriptors share an Id.
            Lazy<Dictionary<Guid, DocumentDescriptor>> serversLazy = new Lazy<Dictionary<Guid, DocumentDescriptor>>(() => storage.LoadDescriptors<ServerDS>().ToDictionary(d => d.Id));
            // A task whose server id matches no stored server yields no reference at all.
            if (serversLazy.Value.ContainsKey(document.ServerId))
            {
                DocumentDescriptor ftpSite = serversLazy.Value[document.ServerId];
                DocumentReference<ServerDS> reference = new DocumentReference<ServerDS>(ftpSite);
                yield return new DocumentReferenceInfo(reference)
                {
                    DocumentPart = $"Source FTP Site",
                    IsEasy = true,
                };
            }
        }
    }
}
