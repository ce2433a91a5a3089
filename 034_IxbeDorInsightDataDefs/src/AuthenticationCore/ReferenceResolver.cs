/*
 * Records which stored documents exported objects depend on, and maps those references back to
 * local documents when objects are imported. Export uses the first Create overload: FillReferences
 * lets each object's builder call AddReference or AddReferences, which record the document's id,
 * name and category. AddReferencesToExport then copies those records into the export data. Import
 * uses the second Create overload, seeded with the import's records and the ids of the objects
 * being imported. UpdateReferences then has the builder rewrite each id through GetReferenceId or
 * GetDocumentId, and resolves the owner project through a per-resolver cache.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public sealed class ReferenceResolver
    {
        private const string ProjectDefinitionCategory = "ProjectDefinition";

        private ReferenceResolver(IDocumentStorage storage, IEnumerable<ExportDocumentIdentificator> referencedDocuments = null, IEnumerable<Guid> importedObjectId = null, InsightObjectReference<ProjectDefinition> importProjectReference = null)
        {
            Storage = storage ?? throw new ArgumentNullException(nameof(storage));
            // Grouping by Id keeps only the first entry for an id that occurs more than once, so
            // ToDictionary cannot fail on duplicate keys.
            ReferencedDocuments = referencedDocuments?.GroupBy(item => item.Id).ToDictionary(item => item.Key, item => item.First()) ?? new Dictionary<Guid, ExportDocumentIdentificator>();
            ImportedObjectIds = importedObjectId.ToReadOnlyHashSet();
            ImportedProject = importProjectReference;
        }

        /// <summary>
        /// Caches project references built by GetProjectReference, keyed by the project id as it
        /// appears in the imported data, so each id is looked up in storage at most once per
        /// resolver.
        /// </summary>
        private Dictionary<Guid, InsightObjectReference<ProjectDefinition>> References { get; } = new Dictionary<Guid, InsightObjectReference<ProjectDefinition>>();

        public IDocumentStorage Storage { get; }

        private Dictionary<Guid, ExportDocumentIdentificator> ReferencedDocuments { get; }

        private ReadOnlyHashSet<Guid> ImportedObjectIds { get; }

        public InsightObjectReference<ProjectDefinition> ImportedProject { get; }

        /// <summary>
        /// Export-side factory: it carries no referenced documents, no imported ids and no target
        /// project.
        /// </summary>
        public static ReferenceResolver Create(IDocumentStorage storage)
        {
            return new ReferenceResolver(storage);
        }

        /// <summary>
        /// Null objects are ignored. Builders that are not IInsightObjectBuilder add nothing, but a
        /// non-empty owner project is still recorded.
        /// </summary>
        public void FillReferences(InsightObject insightObject)
        {
            if (insightObject == null)
            {
                return;
            }

            var api = DocumentHandler.GetDocumentBuilder(insightObject) as IInsightObjectBuilder;

            api?.FillReferences(insightObject, this);

            if (insightObject.OwnerProjectId != default)
            {
                AddReference<ProjectDefinition>(insightObject.OwnerProjectId);
            }
        }

        /// <summary>
        /// Records nothing for an empty id or a document that cannot be loaded. A repeated id
        /// overwrites the earlier record.
        /// </summary>
        internal void AddReference<T>(Guid id)
            where T : InsightObject
        {
            if (id != default && Storage.TryLoadDocument<T>(id, out var document))
            {
                ReferencedDocuments[id] = GetDocumentIdentificator(document);
            }
        }

        internal void AddReferences<T>(Func<T, bool> predicate)
            where T : InsightObject
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Every stored document of type T that passes the predicate is recorded under its own
            // id, replacing any earlier record with that id.
            foreach (var document in Storage.GetAllDocuments<T>().Where(predicate))
            {
                ReferencedDocuments[document.Id] = GetDocumentIdentificator(document);
            }
        }

        private ExportDocumentIdentificator GetDocumentIdentificator<T>(T document)
            where T : InsightObject
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The category stored here is what GetDocumentId and GetProjectReference later compare
            // with ProjectDefinitionCategory on import.
            var category = DocumentHandler.GetCategory(document);

            return new ExportDocumentIdentificator(document.Id, document.Name, category);
        }

        public void AddReferencesToExport(AdminExportData exportData)
        {
            if (exportData == null)
            {
                throw new ArgumentNullException(nameof(exportData));
            }

            // The dictionary holds at most one record per id, so each referenced document is added
            // once.
            exportData.ReferencedDocuments.Add(ReferencedDocuments.Values);
        }

        /// <summary>
        /// Import-side factory. When no id list is given, every object in the import data counts as
        /// imported. A given projectDefinition becomes ImportedProject, which the project lookups
        /// use as a fallback or an override.
        /// </summary>
        public static ReferenceResolver Create(IDocumentStorage storage, AdminImportData importData, IEnumerable<Guid> importedObjectId = null, ProjectDefinition projectDefinition = null)
        {
            if (importData == null)
            {
                throw new ArgumentNullException(nameof(importData));
            }

            var importProjectReference = projectDefinition != null ? new InsightObjectReference<ProjectDefinition>(projectDefinition) : null;
            if (importedObjectId == null)
            {
                importedObjectId = importData.Objects.Select(item => item.Id);
            }
            return new ReferenceResolver(storage, importData.ReferencedDocuments, importedObjectId, importProjectReference);
        }

        /// <summary>
        /// Unlike FillReferences, a null object throws here. The owner project is rewritten after
        /// the builder has run.
        /// </summary>
        public void UpdateReferences(InsightObject insightObject)
        {
            if (insightObject == null)
            {
                throw new ArgumentNullException(nameof(insightObject));
            }

            var api = DocumentHandler.GetDocumentBuilder(insightObject) as IInsightObjectBuilder;

            api?.UpdateReferences(insightObject, this);

            insightObject.OwnerProjectId = GetUpdatedProjectReferenceId(insightObject);
        }

        /// <summary>
        /// Resolution order: an id that exists locally is kept. Otherwise a name lookup is tried.
        /// If that fails, the id survives only when it belongs to an object in the same import, and
        /// otherwise becomes Guid.Empty.
        /// </summary>
        internal Guid GetReferenceId<T>(Guid id, string name = null)
            where T : InsightObject
        {
            if (Storage.IsDocumentExists(id))
            {
                return id;
            }

            ExportDocumentIdentificator referenceInfo = null;
            // When name is non-empty, the || short-circuits and TryGetValue is skipped, so
            // referenceInfo stays null and the passed name is used. Only with an empty name does
            // the recorded name apply.
            if (!String.IsNullOrEmpty(name) || ReferencedDocuments.TryGetValue(id, out referenceInfo))
            {
                var document = GetDocumentByName<T>(referenceInfo?.Name ?? name);
                if (document != null)
                {
                    return document.Id;
                }
            }

            //just return if document is not referenced
            //so if document will be later imported with original ID, it will be linked
            return ImportedObjectIds.Contains(id) ? id : Guid.Empty;
        }

        /// <summary>
        /// Ids recorded as project definitions map to a project found by id or name, else to
        /// ImportedProject, else to Guid.Empty. Any other id, known or not, is returned unchanged.
        /// </summary>
        internal Guid GetDocumentId(Guid importDocumentId)
        {
            var identificator = ReferencedDocuments.GetValueOrDefault(importDocumentId);

            if (identificator?.Category == ProjectDefinitionCategory)
            {
                var reference = GetProjectReference(importDocumentId) ?? ImportedProject;
                return reference?.Id ?? Guid.Empty;
            }

            return importDocumentId;
        }

        internal Guid GetProjectReferenceId(Guid projectId)
        {
            // Unlike GetDocumentId and GetUpdatedProjectReferenceId, ImportedProject takes
            // precedence here over the stored project.
            var reference = ImportedProject ?? GetProjectReference(projectId);
            return reference?.Id ?? Guid.Empty;
        }

        private InsightObjectReference<ProjectDefinition> GetProjectReference(Guid projectId)
        {
            return References.GetOrAdd(projectId, () =>
            {
                var identificator = ReferencedDocuments.GetValueOrDefault(projectId);

                // An id recorded under another category is never treated as a project. With no
                // record at all, the name is null, so only a match by id can succeed.
                if (identificator != null && identificator.Category != ProjectDefinitionCategory)
                {
                    return null;
                }
                return GetActualReference<ProjectDefinition>(projectId, identificator?.Name);
            });
        }

        private InsightObjectReference<T> GetActualReference<T>(Guid id, string name)
            where T : InsightObject
        {
            // A match by id wins. A name match is only a fallback for documents whose ids differ
            // between stores.
            if (Storage.TryLoadDocument<T>(id, out var document))
            {
                return new InsightObjectReference<T>(document);
            }

            var reference = GetDocumentByName<T>(name);

            if (reference == null)
            {
                return null;
            }

            return new InsightObjectReference<T>(reference);
        }

        private T GetDocumentByName<T>(string name) where T : InsightObject
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // Names are compared with ==, so the match is exact and case-sensitive, and the first
            // match is used.
            return Storage.GetAllDocuments<T>().FirstOrDefault(document => document.Name == name);
        }

        private Guid GetUpdatedProjectReferenceId(InsightObject insightObject)
        {
            var accessInfo = DocumentHandler.GetAccessInfo(insightObject.GetType());

            // Singleton types always get Guid.Empty as owner project, whatever value they carried.
            if (accessInfo.IsSingleton)
            {
                return Guid.Empty;
            }

            var reference = GetProjectReference(insightObject.OwnerProjectId) ?? ImportedProject;

            return reference?.Id ?? Guid.Empty;
        }
    }
}
