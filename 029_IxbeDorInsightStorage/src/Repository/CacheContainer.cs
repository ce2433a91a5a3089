/*
 * Holds one cached document entry: its id, its category, an optional DocumentContainer, the loaded
 * document object, and the reference links between entries. DocumentCache creates these entries
 * and re-keys them through Id. It fills the reference lists in SetReference and clears Document
 * once LastAccessDate is an hour or more in the past. Category follows whichever of container or
 * document was assigned last, so the constructors and both setters keep it in step with the stored
 * objects.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.Storage.Repository
{
    class CacheContainer
    {
        private string _category;
        /// <summary>
        /// Set on construction and on every read of Document, and compared with the current time by
        /// DocumentCache's one-hour sweep.
        /// </summary>
        private DateTime _lastAccessDate;
        private IIdentifiable _document;
        private DocumentContainer _container;
        private bool _exclude;
        private bool _brokenDocument;
        private Guid _id;
        /// <summary>
        /// On a referenced entry, SetReference adds here each reference that points at it.
        /// </summary>
        private List<DocumentReferenceInfo> _otherDocuments = new List<DocumentReferenceInfo>();
        /// <summary>
        /// On a referencing entry, holds one item per reference it makes, so the same target can
        /// appear more than once.
        /// </summary>
        private List<CacheContainer> _referenceFromOtherDocuments = new List<CacheContainer>();
        /// <summary>
        /// Holds the entries that reference this one; SetReference adds an entry only when none
        /// with the same Id is already present.
        /// </summary>
        private List<CacheContainer> _usedIn = new List<CacheContainer>();

        /// <summary>
        /// Creates a placeholder that has only an id, as SetReference does for a target it cannot
        /// find; category stays null until it is assigned.
        /// </summary>
        public CacheContainer(System.Guid id)
        {
            _id = id;
            _lastAccessDate = System.DateTime.Now;
        }
        public CacheContainer(IIdentifiable document)
        {
            _document = document;
            _category = DocumentHandler.GetAccessInfo(document.GetType()).Category;
            _lastAccessDate = DateTime.Now;
            _id = document.Id;
        }

        /// <summary>
        /// Category comes from the document's type unless the document is null or a BrokenDocument,
        /// in which case container must be non-null because its descriptor is read. Id comes from
        /// the container if there is one, then from the document, otherwise it is Guid.Empty.
        /// </summary>
        public CacheContainer(DocumentContainer container, IIdentifiable document)
        {
            _container = container;
            _document = document;
            if (document != null && document is BrokenDocument == false)
            {
                _category = DocumentHandler.GetAccessInfo(document.GetType()).Category;
            }
            else
            {
                _category = container.Descriptor.Category;
            }
            _lastAccessDate = DateTime.Now;
            _id = _container != null ? _container.Id : _document != null ? _document.Id : Guid.Empty;
        }

        public CacheContainer(DocumentContainer container)
        {
            _container = container;
            _category = container.Descriptor.Category;
            _lastAccessDate = DateTime.Now;
            _id = container.Id;
        }

        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public List<DocumentReferenceInfo> OtherDocuments
        {
            get { return _otherDocuments; }
        }

        public List<CacheContainer> ReferenceFromOtherDocuments
        {
            get { return _referenceFromOtherDocuments; }
        }

        public IIdentifiable Document
        {
            get
            {
                // Any read counts as access, including those made by ToString and
                // IsParentIdEqualsTo, while assigning a value leaves the date as it was.
                _lastAccessDate = DateTime.Now;
                return _document;
            }
            set
            {
                _document = value;
                DocumentHandler.DocumentAccessInfo accessInfo;
                // Category changes only when the type has access info, and assigning null leaves
                // the old category in place.
                if (value != null && DocumentHandler.TryGetAccessInfo(value.GetType(), out accessInfo))
                {
                    _category = accessInfo.Category;
                }
            }
        }

        public DateTime LastAccessDate
        {
            get { return _lastAccessDate; }
            set { _lastAccessDate = value; }
        }

        public DocumentContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                if (value != null)
                {
                    _category = value.Descriptor.Category;
                }
            }
        }

        public bool Exclude
        {
            get { return _exclude; }
            set { _exclude = value; }
        }

        public bool BrokenDocument
        {
            get { return _brokenDocument; }
            set { _brokenDocument = value; }
        }

        public System.Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public List<CacheContainer> UsedIn
        {
            get { return _usedIn; }
            set { _usedIn = value; }
        }

        public override string ToString()
        {
            if (Container != null)
            {
                return Container.Name;
            }
            if (Document != null)
            {
                return Document.Name;
            }
            return base.ToString();
        }

        /// <summary>
        /// The container's descriptor is checked before the document; when neither is set, no
        /// parent id matches, not even Guid.Empty.
        /// </summary>
        public bool IsParentIdEqualsTo(Guid parentId)
        {
            if (Container != null)
            {
                return Container.Descriptor.ParentId == parentId;
            }
            if (Document != null)
            {
                return Document.ParentId == parentId;
            }
            return false;
        }

        /// <summary>
        /// Removes, from the OtherDocuments of every entry this one references, each reference
        /// whose Id equals this entry's container Id, so _container must be set whenever the list
        /// is non-empty.
        /// </summary>
        public void ClearLink()
        {
            foreach (CacheContainer container in _referenceFromOtherDocuments)
            {
                container.OtherDocuments.RemoveAll(info => info.Reference.Id == _container.Id);
            }
        }
    }
}
