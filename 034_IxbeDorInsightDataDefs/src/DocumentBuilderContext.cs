/*
 * Tracks per-build state for document builders: which documents already had a builder applied, a
 * settable dictionary keyed by Guid with Pair<DateTime, string> values, and a lazily loaded
 * SolutionConfiguration. Callers check NeedApplyBuilder, then call MarkBuildDocument, so a
 * document is built once per context.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs
{

    public class DocumentBuilderContext
    {
        /// <summary>
        /// Membership follows the document type's own Equals and GetHashCode, not its Id.
        /// </summary>
        private readonly HashSet<IIdentifiable> _markedDocuments = new HashSet<IIdentifiable>();
        private System.Collections.Generic.Dictionary<System.Guid, Pair<DateTime, string>> _changedDate;
        private Lazy<SolutionConfiguration> _deploy;

        public DocumentBuilderContext(Lazy<SolutionConfiguration> deploy)
        {
            _deploy = deploy;
        }

        public System.Collections.Generic.Dictionary<System.Guid, Pair<DateTime, string>> ChangedDate
        {
            get => _changedDate;
            set => _changedDate = value;
        }

        public void MarkBuildDocument(IIdentifiable document)
        {
            _markedDocuments.Add(document);
        }

        public bool NeedApplyBuilder(IIdentifiable document)
        {
            return !_markedDocuments.Contains(document);
        }

        public Lazy<SolutionConfiguration> Deploy => _deploy;
    }
}
