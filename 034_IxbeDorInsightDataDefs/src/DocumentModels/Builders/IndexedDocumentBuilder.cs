/*
 * Builds the search index for a document from its name alone. The result is one index entry that
 * carries the project, the document's id and name, and the category that the access info gives for
 * the document's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace  IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class IndexedDocumentBuilder : EmptyDocumentBuilder
    {
        public override List<IndexObject> GetIndex(DocumentBase document, Guid projectId, string projectName)
        {
            var index = new HashSet<string>();
            // The HashSet drops duplicate terms, so each distinct term yields exactly one entry.
            Action<string> addToIndex = s => { if (!index.Contains(s)) index.Add(s); };
            addToIndex(document.Name);
            return index.Select(s =>
                new IndexObject(projectId, projectName, document.Id, document.Name, s, DocumentHandler.GetAccessInfo(document.GetType()).Category)).ToList();
        }
    }
}
