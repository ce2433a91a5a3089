/*
 * Keeps documents in memory under several indexes at once: by id, by category, by parent id, and
 * by base document id and then category, all pointing at the same CacheContainer entries. Every
 * add goes through SetContainer. It finds an existing entry by id, or by name when the id is
 * empty, merges the new container or document into that entry and updates each index. Categories
 * in the exclusion set keep only their descriptor, with the object and the data dropped.
 * GetByCategory answers from memory only for categories marked fully loaded and reports the others
 * as not loaded. SetReference links entries to the documents they reference, and
 * RemoveUnusedDocument frees objects that have not been read for an hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using log4net;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.Storage.Repository
{
    // The purpose of the cache is to:
    // a. Reduce I/O.
    // b. Allow the code to handle conditions where another thread has already made the same adjustments.
    // This can occur when parentIds are derived.
    internal class DocumentCache
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DocumentCache));

        private readonly Dictionary<System.Guid, CacheContainer> _byId = new Dictionary<System.Guid, CacheContainer>();

        // Documents removed from cache are still available,
        // but the full set of documents in this category has not been loaded yet.
        private readonly Dictionary<string, CategoryCache> _byCategory = new Dictionary<string, CategoryCache>();
        /// <summary>
        /// Maps a parent id to its children's entries, keyed by child id; an entry whose parent id
        /// is empty is not indexed here.
        /// </summary>
        private readonly Dictionary<System.Guid, Dictionary<System.Guid, CacheContainer>> _byParentId = new Dictionary<System.Guid, Dictionary<System.Guid, CacheContainer>>();

        private readonly Dictionary<string, List<CacheContainer>> _byName = new Dictionary<string, List<CacheContainer>>();
        /// <summary>
        /// Maps a base document id to category and then to the documents that the category's
        /// builder reports as derived from that base.
        /// </summary>
        private readonly Dictionary<System.Guid, Dictionary<string, List<IIdentifiable>>> _relatedDocuments = new Dictionary<System.Guid, Dictionary<string, List<IIdentifiable>>>();
        private readonly HashSet<string> _notUniqueName = new HashSet<string>();
        /// <summary>
        /// Holds the category names whose entries keep no loaded object or container data; the
        /// caller's set is stored by reference, so later changes to it apply here.
        /// </summary>
        private readonly HashSet<string> _excludeFromCache;
        /// <summary>
        /// When set, lets GetByCategory serve any category already present in the category index.
        /// </summary>
        private bool _allLoaded;


        public DocumentCache(HashSet<string> set)
        {
            _notUniqueName.Add("Folder");
            _notUniqueName.Add("DataSourceTable");
            _notUniqueName.Add("BookmarkSnapshot");
            _excludeFromCache = set;
        }

        /// <summary>
        /// Get all Documents in cache. It does not filter by category
        /// </summary>
        public List<CacheContainer> GetAllDocuments()
        {
            return _byId.Values.ToList();
        }

        /// <summary>
        /// Calls SetContainer with save and singleDocument both true, so a category first met here
        /// is created already marked AllLoaded. A BrokenDocument keeps its container but loses the
        /// object and gets the BrokenDocument flag. document.First must be non-null because its
        /// descriptor is read for the exclusion check.
        /// </summary>
        public void Init(Pair<DocumentContainer, IIdentifiable> document)
        {
            CacheContainer cont = SetContainer(document.First, document.Second, true, true);

            if (document.Second is BrokenDocument)
            {
                cont.Document = null;
                cont.BrokenDocument = true;
            }

            if (ExcludeFromCache(document.First))
            {
                cont.Document = null;
                cont.Container.Data = null;
                cont.Exclude = true;
            }
        }

        /// <summary>
        /// For each reference, finds the target entry by id, or by name within the categories of
        /// the target's type when the id is empty. If no entry is found, a placeholder holding only
        /// the id and a category is added to the id index and to no other index. The reference is
        /// then added to the target's OtherDocuments and the target to
        /// container.ReferenceFromOtherDocuments. container is added to the target's UsedIn unless
        /// an entry with the same Id is already there.
        /// </summary>
        public void SetReference(IEnumerable<DocumentReferenceInfo> documentReferences, CacheContainer container, bool save,
            Lazy<SolutionConfiguration> configuration)
        {
            if (documentReferences != null)
            {
                foreach (DocumentReferenceInfo reference in documentReferences)
                {
                    Type t = reference.Reference.DocumentType;
                    // References to InsightObject types are skipped and get no link.
                    if (typeof(InsightObject).IsAssignableFrom(t)==false)
                    {
                        DocumentHandler.DocumentAccessInfo acc;
                        string[] categories = new string[0];
                        if (DocumentHandler.TryGetAccessInfo(t, out acc))
                        {
                            categories = acc.GetCategories();
                        }
                        // A deploy reference is repointed at the solution configuration's id and
                        // name; the short-circuit on the type test means configuration is
                        // evaluated only when such a reference occurs.
                        if (reference.Reference is DeployDocumentReference && configuration.Value.DataSource != null)
                        {
                            reference.Reference.Id = configuration.Value.Id;
                            reference.Reference.Name = configuration.Value.Name;
                        }
                        CacheContainer referenceCacheContainer;

                        if (TryGet(reference.Reference.Id, out referenceCacheContainer, false, reference.Reference.Name, categories))
                        {
                            referenceCacheContainer.OtherDocuments.Add(reference);
                            container.ReferenceFromOtherDocuments.Add(referenceCacheContainer);
                            if (referenceCacheContainer.UsedIn.Find(cacheContainer => cacheContainer.Id == container.Id) == null)
                                referenceCacheContainer.UsedIn.Add(container);
                        }
                        else
                        {
                            // An unmatched reference with an empty id is stored under Guid.Empty
                            // and replaces any earlier placeholder there, because the name search
                            // never matches a placeholder that has neither a container nor a
                            // document.
                            referenceCacheContainer = new CacheContainer(reference.Reference.Id);
                            referenceCacheContainer.Category = "";
                            // The placeholder takes the single category from GetCategory, while
                            // the search above uses GetCategories; with no access info the
                            // category stays empty.
                            if (DocumentHandler.TryGetAccessInfo(t, out acc))
                            {
                                referenceCacheContainer.Category = acc.GetCategory();
                            }
                            Guid id = reference.Reference.Id;
                            AddContainer(id, referenceCacheContainer);

                            referenceCacheContainer.OtherDocuments.Add(reference);
                            container.ReferenceFromOtherDocuments.Add(referenceCacheContainer);
                            if (referenceCacheContainer.UsedIn.Find(cacheContainer => cacheContainer.Id == container.Id) == null)
                                referenceCacheContainer.UsedIn.Add(container);
                        }
                    }
                }
            }
        }

        public Dictionary<string, CategoryCache> ByCategory
        {
            get { return _byCategory; }
        }
        public Dictionary<Guid, Dictionary<string, List<IIdentifiable>>> RelatedDocuments
        {
            get { return _relatedDocuments; }
        }

        public Dictionary<System.Guid, Dictionary<System.Guid, CacheContainer>> ByParentId
        {
            get { return _byParentId; }
        }

        /// <summary>
        /// Changes only the id index. Example: for an entry with Id A passed with guid B, key A is
        /// removed, Id becomes B and the entry is stored under B; the category and parent indexes
        /// keep the keys they already had.
        /// </summary>
        private void AddContainer(Guid guid, CacheContainer cont)
        {
            if (guid != cont.Id)
            {
                _logger.DebugFormat("Replacement cashe contaner ID, Old id = '{0}'. New Id - '{1}'", cont.Id, guid);
                _byId.Remove(cont.Id);
                cont.Id = guid;
            }
            _byId[guid] = cont;
        }

        /// <summary>
        /// By id; a reference without id (Guid.Empty) finds the document by its name (any case)
        /// among the given categories, as the repository's own lookup does. save is not used.
        /// </summary>
        public bool TryGet(System.Guid id, out CacheContainer container, bool save, string name = null, params string[] category)
        {
            container = null;


            // A non-empty id never falls back to the name search, even when that id is missing
            // from the index.
            if (id != System.Guid.Empty && _byId.ContainsKey(id))
            {
                CacheContainer cacheContainer = _byId[id];
                container = cacheContainer;
                return container != null;
            }
            if (id == System.Guid.Empty && !string.IsNullOrEmpty(name))
            {
                // The name is taken from the container first, then from the loaded document, and
                // the first match in dictionary order wins. For example, "abc" matches an entry
                // named "ABC" when category is empty or contains that entry's category.
                container = _byId.Values.FirstOrDefault(item => string.Equals(item.Container?.Name ?? item.Document?.Name, name, StringComparison.OrdinalIgnoreCase)
                                                                && (category == null || category.Length == 0 || category.Contains(item.Category)));
                return container != null;
            }
            return false;
        }

        /// <summary>
        /// document may not be null even when a container is given, because the exclusion check
        /// uses the document's type.
        /// </summary>
        public CacheContainer Set(IIdentifiable document, DocumentContainer container, bool save, bool singleDocument = false)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            CacheContainer cont = SetContainer(container, document, save, singleDocument);
            if (ExcludeFromCache(document))
            {
                cont.Document = null;
                if (cont.Container != null)
                {
                    cont.Container.Data = null;
                }
                cont.Exclude = true;
            }
            return cont;
        }

        public bool ExcludeFromCache(IIdentifiable document)
        {
            string category = DocumentHandler.GetAccessInfo(document.GetType()).Category;
            return ExcludeFromCache(category);
        }

        /// <summary>
        /// Merges the container into any existing entry, so a document already loaded there stays
        /// unless the category is excluded.
        /// </summary>
        public CacheContainer Set(DocumentContainer container, bool save)
        {
            if (container == null)
            {
                throw new ArgumentOutOfRangeException("container");
            }
            CacheContainer cont = SetContainer(container, null, save);
            if (ExcludeFromCache(container))
            {
                cont.Document = null;
                cont.Container.Data = null;
                cont.Exclude = true;
            }
            return cont;
        }

        /// <summary>
        /// Reuses the cached container when there is one, so its data is kept, and otherwise wraps
        /// the descriptor in a new container. It then copies the name, owner and parent onto any
        /// loaded document so the object matches the descriptor.
        /// </summary>
        public void SetDescriptor(DocumentDescriptor document, bool save)
        {
            CacheContainer container;
            DocumentContainer containerNew;

            if (TryGet(document.Id, out container, false))
            {
                // A reference placeholder has no container yet.
                containerNew = container.Container ?? new DocumentContainer(document);
            }
            else
            {
                containerNew = new DocumentContainer(document);
            }

            // A reused container needs this because SetContainer reads the category and parent
            // from Descriptor.
            containerNew.Descriptor = document;

            CacheContainer cont = SetContainer(containerNew, null, save);
            if (cont.Document != null)
            {
                cont.Document.Name = document.Name;
                cont.Document.OwnerId = document.OwnerId;
                cont.Document.ParentId = document.ParentId;
            }
            if (ExcludeFromCache(document))
            {
                cont.Document = null;
                cont.Container.Data = null;
                cont.Exclude = true;
            }
        }

        /// <summary>
        /// Id, name, category and parent all come from the container when one is given and from the
        /// document otherwise, so at least one of them must be non-null. Example: a container with
        /// Id G, parent P and category C ends up in _byId[G], _byCategory[C][G] and
        /// _byParentId[P][G]. A later call with only the document for G finds the same entry and
        /// attaches the document to it.
        /// </summary>
        private CacheContainer SetContainer(DocumentContainer container, IIdentifiable document, bool save, bool singleDocument = false)
        {
            System.Guid id = container != null ? container.Id : document.Id;
            string name = container != null ? container.Name : document.Name;
            string category = container != null ? container.Descriptor.Category : DocumentHandler.GetAccessInfo(document.GetType()).Category;
            System.Guid parentId = container != null ? container.Descriptor.ParentId : document.ParentId;
            
            
            CacheContainer cont;
            if (TryGet(id, out cont, save, name, category))
            {
                if (container != null)
                {
                    cont.Container = container;
                }
                if (document != null)
                {
                    cont.Document = document;
                }
            }
            else
            {
                cont = new CacheContainer(container, document);
            }

            AddContainer(id, cont);

            // A category first created here is marked fully loaded only when singleDocument is
            // true.
            if (_byCategory.ContainsKey(category) == false)
            {
                _byCategory[category] = new CategoryCache(singleDocument);
            }
            _byCategory[category][id] = cont;
            if (cont.Container != null)
            {
                // Keeps the newer time. Example: stored ticks 100 and descriptor ticks 80 leave
                // 100, while descriptor ticks 120 raise it to 120.
                _byCategory[category].LastModifiedTime = new DateTime(Math.Max(_byCategory[category].LastModifiedTime.Ticks, cont.Container.Descriptor.LastChangedTime.Ticks));
            }

            if (parentId != System.Guid.Empty)
            {
                if (_byParentId.ContainsKey(parentId) == false)
                {
                    _byParentId.Add(parentId, new Dictionary<System.Guid, CacheContainer>());
                }
                _byParentId[parentId][id] = cont;
            }

           if (document != null && document is BrokenDocument == false)
            {
                DocumentHandler.DocumentAccessInfo documentAccess = DocumentHandler.GetAccessInfo(document.GetType());
                // The builder for the document's type gives its base document id, if it has one;
                // only documents with a base id enter the related index, under that id and the
                // document's category.
                System.Guid? accessInfo = DirectDocumentStorage.GetDocumentBuilder(documentAccess).GetBaseDocumentId(document);

                if (accessInfo.HasValue)
                {
                    if (_relatedDocuments.ContainsKey(accessInfo.Value) == false)
                    {
                        _relatedDocuments.Add(accessInfo.Value, new Dictionary<string, List<IIdentifiable>>());
                    }

                    if (_relatedDocuments[accessInfo.Value].ContainsKey(documentAccess.Category) == false)
                    {
                        _relatedDocuments[accessInfo.Value].Add(documentAccess.Category, new List<IIdentifiable>());
                    }

                    var categoryDocuments = _relatedDocuments[accessInfo.Value][documentAccess.Category];
                    // Contains and IndexOf use the document's equality, so an equal item is
                    // replaced by the new instance and the list gets no duplicate.
                    if (!categoryDocuments.Contains(document))
                    {
                        categoryDocuments.Add(document);
                    }
                    else
                    {
                        int index = categoryDocuments.IndexOf(document);
                        categoryDocuments[index] = document;
                    }
                }                
            }
            return cont;
        }


        /// <summary>
        /// Each overload reduces its argument to a category name: the descriptor's category for
        /// containers and descriptors, and the access-info category for documents.
        /// </summary>
        public bool ExcludeFromCache(DocumentContainer document)
        {
            string category = document.Descriptor.Category;
            return ExcludeFromCache(category);
        }

        public bool ExcludeFromCache(DocumentDescriptor document)
        {
            string category = document.Category;
            return ExcludeFromCache(category);
        }

        public bool ExcludeFromCache(string category)
        {
            return _excludeFromCache.Contains(category);
        }

        public bool AllLoaded
        {
            get { return _allLoaded; }
            set { _allLoaded = value; }
        }

        /// <summary>
        /// Category and parent come from the container, otherwise from the document; with neither,
        /// the category is empty and no parent entry is removed. The id is also dropped as a base
        /// id from the related index and from every related list. Ids that are not cached are
        /// ignored.
        /// </summary>
        public void Remove(System.Guid id)
        {
            if (_byId.ContainsKey(id))
            {
                string category = "";
                System.Guid parentId = System.Guid.Empty;
                if (_byId[id].Container != null)
                {
                    DocumentDescriptor descriptor = _byId[id].Container.Descriptor;
                    category = descriptor.Category;
                    parentId = descriptor.ParentId;
                }
                else if (_byId[id].Document != null)
                {
                    IIdentifiable document = _byId[id].Document;
                    category = DocumentHandler.GetAccessInfo(document.GetType()).Category;
                    parentId = document.ParentId;
                }

                if (_byCategory.ContainsKey(category))
                {
                    _byCategory[category].Remove(id);
                    // A removal counts as a change, so the category time moves to now unless it is
                    // already later.
                    _byCategory[category].LastModifiedTime = new DateTime(Math.Max(_byCategory[category].LastModifiedTime.Ticks, DateTime.Now.Ticks));
                }
                if (parentId != System.Guid.Empty && _byParentId.ContainsKey(parentId))
                {
                    _byParentId[parentId].Remove(id);
                }
                // Other entries that still hold this entry in UsedIn or in their reference lists
                // will see it with no container and no document.
                _byId[id].Document = null;
                _byId[id].Container = null;
                _byId.Remove(id);

                if (_relatedDocuments.ContainsKey(id))
                {
                    _relatedDocuments.Remove(id);
                }

                foreach (var relatedDocumentsVal in RelatedDocuments)
                {
                    foreach (var value in relatedDocumentsVal.Value)
                    {
                        value.Value.RemoveAll(identifiable => identifiable.Id == id);
                    }
                }
            }
        }

        /// <summary>
        /// Empties every index and resets the global loaded flag; the exclusion set is kept.
        /// </summary>
        public void Clear()
        {
            _byId.Clear();
            _byCategory.Clear();
            _byParentId.Clear();
            _byName.Clear();
            _relatedDocuments.Clear();
            _allLoaded = false;
        }

        /// <summary>
        /// Example: with the global flag off, category A cached with AllLoaded and category B
        /// cached without it, the call returns A's entries and reports B. With the global flag on,
        /// a category never cached is neither returned nor reported. Excluded categories are always
        /// reported.
        /// </summary>
        public List<CacheContainer> GetByCategory(string[] category, out List<string> notLoadedCategory)
        {

            List<CacheContainer> containers = new List<CacheContainer>();
            notLoadedCategory = new List<string>();
            foreach (string categoryItem in category)
            {
                if (ExcludeFromCache(categoryItem))
                {
                    notLoadedCategory.Add(categoryItem);
                    continue;
                }

                if (_byCategory.ContainsKey(categoryItem))
                {
                    if (_byCategory[categoryItem].AllLoaded || _allLoaded)
                    {
                        containers.AddRange(_byCategory[categoryItem].Values);
                        continue;
                    }
                }

                if (!_allLoaded)
                {
                    notLoadedCategory.Add(categoryItem);
                }
            }

            return containers;
        }

        /// <summary>
        /// Marks every listed category AllLoaded before adding the items, each with singleDocument
        /// true. A null item throws part way through, after the categories are marked and the
        /// earlier items are added.
        /// </summary>
        public void SetByCategory(string[] category, List<DocumentContainer> list, bool save)
        {
            foreach (string cat in category)
            {
                if (_byCategory.ContainsKey(cat) == false)
                {
                    _byCategory[cat] = new CategoryCache(true);
                }
                else
                {
                    _byCategory[cat].AllLoaded = true;
                }
            }

            foreach (DocumentContainer item in list)
            {
                if (item == null)
                {
                    throw new ArgumentOutOfRangeException("list");
                }
                CacheContainer cont = SetContainer(item, null, save, true);
                if (ExcludeFromCache(item))
                {
                    cont.Document = null;
                    cont.Container.Data = null;
                    cont.Exclude = true;
                }
            }
        }

        /// <summary>
        /// Garbage collector
        /// </summary>
        public void RemoveUnusedDocument(DateTime now)
        {
            foreach (KeyValuePair<Guid, CacheContainer> pair in _byId)
            {
                if (now.Subtract(pair.Value.LastAccessDate).TotalHours >= 1)
                {
                    pair.Value.Document = null;
                }
            }

            foreach (KeyValuePair<string, CategoryCache> pair in _byCategory)
            {
                foreach (KeyValuePair<Guid, CacheContainer> document in pair.Value)
                {
                    if (now.Subtract(document.Value.LastAccessDate).TotalHours >= 1)
                    {
                        document.Value.Document = null;
                    }
                }
            }

            foreach (KeyValuePair<Guid, Dictionary<Guid, CacheContainer>> categoryChildDocument in _byParentId)
            {
                foreach (var container in categoryChildDocument.Value.Values)
                {
                    if (now.Subtract(container.LastAccessDate).TotalHours >= 1)
                    {
                        container.Document = null;
                    }
                }
            }
        }

       
        /// <summary>
        /// Returns a copy of the list, so callers can change it without touching the cache; an
        /// unknown base id or category gives an empty list.
        /// </summary>
        public List<IIdentifiable> GetRelatedDocuments(System.Guid baseDocumentId, string category)
        {
            if (_relatedDocuments.ContainsKey(baseDocumentId) && _relatedDocuments[baseDocumentId].ContainsKey(category))
            {
                return _relatedDocuments[baseDocumentId][category].ToList();
            }

            return new List<IIdentifiable>();
        }

    }
}
