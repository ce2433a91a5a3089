/*
 * Describes a swimlane group as dependent on its process. It reports the process as its only
 * reference, counts as related only to that process's id, and uses that id as its base document
 * id. It adds no search index entries.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class SwimlaneGroupBuilder : DocumentBuilderBase<SwimlaneGroup>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(SwimlaneGroup document, IDocumentStorage storage,
            StorageContext context)
        {
            yield return new DocumentReferenceInfo(document.Process);
        }

        protected override bool InternalIsDocumentRelatedOn(SwimlaneGroup typedDocument, Guid baseDocumentId)
        {
            return typedDocument.Process.Id == baseDocumentId;
        }

        public override Guid? GetBaseDocumentId(IIdentifiable second)
        {
            // The argument must be a SwimlaneGroup; other types fail the cast.
            return ((SwimlaneGroup)second).Process.Id;
        }

        protected override List<IndexObject> InternalGetIndex(SwimlaneGroup document,
            Guid projectId, string projectName)
        {
            return new List<IndexObject>();
        }
    }
}
