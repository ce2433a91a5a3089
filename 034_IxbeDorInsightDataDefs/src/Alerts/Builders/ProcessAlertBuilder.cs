/*
 * Reports the documents a process alert depends on. Each non-null entry of its filter options'
 * ProcessFilters and SwimlaneGroups becomes a reference with the comment "FilterOptions" and part
 * type Any. A missing FilterOptions or a missing list contributes nothing, so the result may be
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Alerts.Builders
{
    internal class ProcessAlertBuilder : DocumentBuilderBase<ProcessAlertDocument>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ProcessAlertDocument document, IDocumentStorage storage, StorageContext context)
        {
            // Process filters come before swimlane groups in the result; null entries inside
            // either list are skipped rather than wrapped.
            var refs = new List<DocumentReferenceInfo>();
            if (document.FilterOptions != null)
            {
                if (document.FilterOptions.ProcessFilters != null)
                {
                    refs
                        .AddRange(document.FilterOptions.ProcessFilters
                            .Where(pfd => pfd != null).Select(pfd => GetReferenceInfo(pfd)));
                }

                if (document.FilterOptions.SwimlaneGroups != null)
                {
                    refs
                        .AddRange(document.FilterOptions.SwimlaneGroups
                            .Where(sg => sg != null).Select(sg => GetReferenceInfo(sg)));
                }
            }

            return refs;
        }

        /// <summary>
        /// Shared by both lists, whose entries are passed as their common DocumentReferenceBase
        /// type.
        /// </summary>
        private DocumentReferenceInfo GetReferenceInfo(DocumentReferenceBase reference)
        {
            return new DocumentReferenceInfo(reference) { Comment = "FilterOptions", PartType = EPartType.Any };
        }
    }
}
