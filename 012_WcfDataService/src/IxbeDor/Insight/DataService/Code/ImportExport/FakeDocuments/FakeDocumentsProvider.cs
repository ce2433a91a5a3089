/*
 * Composite provider that fans each import and export call out to the fake document providers,
 * which are registered by category. The constructor registers the test session provider and then
 * the all-test-cases provider; each picks a real or an empty implementation based on the user and
 * the database. Load and save calls route descriptors and containers by category. The Replace and
 * AfterImport calls let every registered provider edit the same shared lists in turn.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataService.Code.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    public class FakeDocumentsProvider : IFakeDocumentProvider
    {
        /// <summary>
        /// Keyed by each provider's DocumentCategory and filled only in the constructor.
        /// </summary>
        Dictionary<String, IFakeDocumentProvider> _registerProviders = new Dictionary<string, IFakeDocumentProvider>();

        public FakeDocumentsProvider(IDocumentStorage project, User user)
        {
            TestSessionDocumentsProvider.Register(project, user, _registerProviders);
            AllTestCasesDocumentProvider.Register(project, user, _registerProviders);
        }

        /// <summary>
        /// The composite has no category of its own, so reading this property always throws.
        /// </summary>
        public String DocumentCategory => throw new NotSupportedException();

        public DocumentDescriptor[] LoadDescriptors(IDocumentStorage project)
        {
            return _registerProviders.Values.SelectMany(p => p.LoadDescriptors(project)).ToArray();
        }

        public Dictionary<Guid, List<Guid>> GetRefrences(IDocumentStorage project)
        {
            // Merges the reference maps of all providers; ToDictionary throws if two providers
            // report the same document id.
            return _registerProviders.Values.SelectMany(p => p.GetRefrences(project)).ToDictionary(d => d.Key, d => d.Value);
        }

        public DocumentContainer[] LoadContainers(IDocumentStorage project, DocumentDescriptor[] descriptors, DocumentDescriptor[] allDescriptors, HashSet<Guid> additionDocumentIds)
        {
            var containers = new List<DocumentContainer>();
            foreach (var pr in _registerProviders.Values)
                containers.AddRange(pr.LoadContainers(project, descriptors.Where(d => d.Category == pr.DocumentCategory).ToArray(), allDescriptors, additionDocumentIds));
            return containers.ToArray();
        }

        public void SaveContainers(IDocumentStorage project, DocumentContainer[] documentContainers)
        {
            // Containers are grouped by descriptor category; groups whose category has no
            // registered provider are dropped without error.
            var groups = documentContainers.GroupBy(d => d.Descriptor.Category).ToDictionary(g => g.Key);
            foreach (var c in groups.Keys)
                if (_registerProviders.TryGetValue(c, out var p))
                    p.SaveContainers(project, groups[c].ToArray());
        }

        public bool IsFakeDocument(DocumentDescriptor descr)
        {
            // A descriptor counts as fake when its category has a registered provider, whether
            // real or empty.
            return _registerProviders.ContainsKey(descr.Category);
        }

        public void ReplaceExportDescritors(IDocumentStorage project, List<DocumentDescriptor> documents)
        {
            // All providers edit the same list one after another, so each sees the changes made by
            // those called before it.
            _registerProviders.Values.ForEach(pr => pr.ReplaceExportDescritors(project, documents));
        }

        public void ReplaceImportDescritors(IDocumentStorage project, List<ExportDocument> documents)
        {
            _registerProviders.Values.ForEach(pr => pr.ReplaceImportDescritors(project, documents));
        }

        public void ReplaceDescritors(List<DocumentDescriptor> documents, List<ExportDocument> allDocuments)
        {
            _registerProviders.Values.ForEach(pr => pr.ReplaceDescritors(documents, allDocuments));
        }

        public void AfterImport(WebServiceProvider serviceProvider, ComponentToken token)
        {
            _registerProviders.Values.ForEach(pr => pr.AfterImport(serviceProvider, token));

        }

    }
}
