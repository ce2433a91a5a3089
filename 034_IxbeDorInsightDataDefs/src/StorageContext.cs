/*
 * Per-operation state shared by code that builds or changes stored documents. It holds the
 * document storage, old and new ids, connection details, known tables and indexes, and change
 * dates. On first request it creates the name generator and loads the solution configuration from
 * the storage, then reuses both. It also tracks which documents have already been through their
 * builder, so a caller can mark a document and skip it later.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class StorageContext
    {
        #region Members
        private IDocumentStorage _storage;
        private IIdentifiable _oldDoc;
        private string _oldId;
        private string _newId;
        private ConnectionInformation _information;
        private Dictionary<Guid, DocumentBase> _changeDimensionIdOldDocuments;
        private IIdentifiable _oldDocument;
        /// <summary>
        /// Membership follows the documents' own equality, so marking a document that is already
        /// marked has no effect.
        /// </summary>
        private readonly HashSet<IIdentifiable> _markedDocuments = new HashSet<IIdentifiable>();
        private IndexCollection _indexCollection;
        private Dictionary<string, DataSourceTable> _tables;
        private bool _loadChildDocument = true;
        private DBNameGenerator _nameGenerator;
        private SolutionConfiguration _configuration;
        private Dictionary<Guid, Pair<DateTime, string>> _changedDate;
        #endregion

        #region Constructor
        public StorageContext(IDocumentStorage storage)
        {
            // The storage is the only value set at construction. GetNameGenerator and
            // GetConfiguration both read from it.
            _storage = storage;
        }
        #endregion

        #region Properties
        public IDocumentStorage Storage => _storage;

        [DataMember]
        public IIdentifiable OldDoc
        {
            get => _oldDoc;
            set => _oldDoc = value;
        }

        [DataMember]
        public string OldId
        {
            get => _oldId;
            set => _oldId = value;
        }

        [DataMember]
        public string NewId
        {
            get => _newId;
            set => _newId = value;
        }

        [DataMember]
        public bool LoadChildDocument
        {
            get => _loadChildDocument;
            set => _loadChildDocument = value;
        }

        [DataMember]
        public ConnectionInformation Information
        {
            get => _information;
            set => _information = value;
        }

        [DataMember]
        public Dictionary<Guid, DocumentBase> ChangeDimensionIdOldDocuments
        {
            get => _changeDimensionIdOldDocuments;
            set => _changeDimensionIdOldDocuments = value;
        }

        public IndexCollection IndexCollection
        {
            get => _indexCollection;
            set => _indexCollection = value;
        }

        public Dictionary<string, DataSourceTable> Tables
        {
            get => _tables;
            set => _tables = value;
        }

        /// <summary>
        /// Write-only. A generator assigned here is returned by GetNameGenerator instead of a newly
        /// created one.
        /// </summary>
        public DBNameGenerator NameGenerator
        {
            set => _nameGenerator = value;
        }

        public IIdentifiable OldDocument
        {
            get => _oldDocument;
            set
            {
                // Can be assigned once. The first non-null value sticks, and any later assignment
                // throws, even of the same object or of null. Assigning null while the field is
                // still unset is allowed.
                if (_oldDocument != null)
                    throw new Exception();
                _oldDocument = value;
            }
        }
        #endregion

        #region Methods

        public bool IsTableExist(EDatabaseType databaseType, string dbName)
        {
            // Tables must be assigned first. For PostgreSQL the name is lower-cased before lookup:
            // for example, "Orders" is found only under the key "orders" unless the dictionary's
            // comparer ignores case. Other database types look up the name as given.
            if (databaseType == EDatabaseType.PostgreSQL)
            {
                return Tables.ContainsKey(dbName.ToLower());
            }
            return Tables.ContainsKey(dbName);
        }

        public DBNameGenerator GetNameGenerator()
        {
            return _nameGenerator ?? (_nameGenerator = new DBNameGenerator(_storage));
        }

        public Dictionary<Guid, Pair<DateTime, string>> ChangedDate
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
            // Returns true until MarkBuildDocument has been called for the document in this
            // context.
            return !_markedDocuments.Contains(document);
        }

        public SolutionConfiguration GetConfiguration()
        {
            // Loaded or created on first call, then cached for the rest of this context's life.
            if (_configuration == null)
            {
                _configuration = _storage.LoadOrCreateDocument<SolutionConfiguration>();
            }
            return _configuration;
        }
        #endregion
    }
}
