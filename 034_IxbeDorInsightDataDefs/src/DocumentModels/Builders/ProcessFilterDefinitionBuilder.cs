/*
 * Reports what a process filter definition refers to and ties it to its process as its base
 * document. The references are its process, documents found in the advanced filter expression,
 * each listed process filter and each swimlane group. It contributes no search index entries.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class ProcessFilterDefinitionBuilder : DocumentBuilderBase<ProcessFilterDefinition>
    {
        /// <summary>
        /// As an iterator, this body runs only when the caller enumerates the result, and it yields
        /// the process reference first.
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ProcessFilterDefinition document, IDocumentStorage storage, StorageContext context)
        {
            yield return new DocumentReferenceInfo(document.Process);
            // References found by the statement visitor in the advanced expression are labelled
            // "Filter expression".
            foreach (DocumentReferenceInfo info in DocumentReferenceStatementVisitor.AcceptStatement(document.ProcessFilterOptions.AdvancedExpression, "Filter expression"))
            {
                yield return info;
            }
            // Null filter and swimlane lists are skipped, while empty lists add nothing.
            if (document.ProcessFilterOptions.ProcessFilters != null)
            {
                foreach (var processFilter in document.ProcessFilterOptions.ProcessFilters)
                {
                    yield return new DocumentReferenceInfo(processFilter);
                }
            }
            if (document.ProcessFilterOptions.SwimlaneGroups != null)
            {
                foreach (var swimlaneGroup in document.ProcessFilterOptions.SwimlaneGroups)
                {
                    yield return new DocumentReferenceInfo(swimlaneGroup);
                }
            }
        }

        /// <summary>
        /// A definition counts as related to a base document only when that document is its
        /// process, matched by id.
        /// </summary>
        protected override bool InternalIsDocumentRelatedOn(ProcessFilterDefinition typedDocument, Guid baseDocumentId)
        {
            return typedDocument.Process.Id == baseDocumentId;
        }

        public override Guid? GetBaseDocumentId(IIdentifiable second)
        {
            // The argument must be a ProcessFilterDefinition; any other type fails the cast with
            // InvalidCastException.
            return ((ProcessFilterDefinition)second).Process.Id;
        }

        protected override List<IndexObject> InternalGetIndex(ProcessFilterDefinition document, Guid projectId, string projectName)
        {
            return new List<IndexObject>();
        }
    }
}
