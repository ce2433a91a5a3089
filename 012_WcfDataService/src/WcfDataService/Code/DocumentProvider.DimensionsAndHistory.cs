using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.Storage.TranslationTablesStorage;

namespace WcfDataService.Code
{
    /// <summary>
    /// Translation table elements, history dates, audit entries and server log of the token's
    /// project (history and server log in its data database, audit in its meta database).
    /// </summary>
    public partial class DocumentProvider
    {
        private static readonly DateTime AuditFrom = new DateTime(1753, 1, 1);

        /// <summary>
        /// The elements of the translation table: a static table's from its document, a dynamic
        /// one's from its table of the data database (in the transaction when given); with a
        /// locale, a localizable table's from the locale's table.
        /// </summary>
        public List<TranslationTableElement> LoadDimension(ComponentToken token, Identifier translationTableId, IDbTransaction transaction = null, string locale = null)
        {
            var table = GetRepository(token).LoadDocument<TranslationTable>(translationTableId.Id, translationTableId.Name);
            var localized = table.IsLocalizable && !String.IsNullOrEmpty(locale);
            if (table.TableKind == ETranslationTableKind.Static && !localized)
            {
                return table.StaticElements.Select(element => new TranslationTableElement(element)).ToList();
            }
            var dataConnection = GetDataConnection(token);
            if (dataConnection == null)
            {
                return new List<TranslationTableElement>();
            }
            var items = table.Items.ToList();
            var tableName = localized ? StorageSchemaDefinition.GetLocalizedTranslationTableDbName(table.DBName, locale) : null;
            return TranslationTablesReader.ReadDimensionEvents(dataConnection, table, transaction, tableName)
                .Select(row =>
                {
                    var element = new TranslationTableElement();
                    for (var i = 0; i < items.Count && i < row.Data.Length; i++)
                    {
                        element[items[i].Id] = row.Data[i] is DBNull ? null : row.Data[i];
                    }
                    return element;
                })
                .ToList();
        }

        /// <summary>
        /// Makes the elements the static elements of the translation table and saves it; when the
        /// project has a data database, its table of the translation table gets the same rows.
        /// oldStructure: the table's items as the client had them before its edit.
        /// </summary>
        public void UpdateDimension(ComponentToken token, Identifier translationTableId, List<DimensionItem> oldStructure, List<TranslationTableElement> elements)
        {
            var repository = GetRepository(token);
            var table = repository.LoadDocument<TranslationTable>(translationTableId.Id, translationTableId.Name);
            table.StaticElements = elements;
            SaveDocument(token, table);
            var dataConnection = GetDataConnection(token);
            if (dataConnection != null && table.TableKind == ETranslationTableKind.Static)
            {
                BaseTranslationTablesDataProvider.MergeStatic(table,
                    elements.Select(element => new TranslationTableElement(element)).ToList(), dataConnection, false, repository);
            }
        }

        /// <summary>
        /// Makes a dynamic translation table static, its present elements (from the data database)
        /// its static elements; answers the table's kind.
        /// </summary>
        public ETranslationTableKind TransformDimension(ComponentToken token, Identifier translationTableId)
        {
            var table = GetRepository(token).LoadDocument<TranslationTable>(translationTableId.Id, translationTableId.Name);
            if (table.TableKind == ETranslationTableKind.Dynamic)
            {
                table.StaticElements = LoadDimension(token, translationTableId);
                table.TableKind = ETranslationTableKind.Static;
                SaveDocument(token, table);
            }
            return table.TableKind;
        }

        /// <summary>
        /// The used dimension items the document (a holder of dimension items) does not have.
        /// </summary>
        public string[] CheckDocumentDimension(ComponentToken token, DocumentReferenceBase documentReference, string[] usedDimensionItems)
        {
            var holder = GetRepository(token).LoadDocument(documentReference) as IDimensionItemsHolder;
            if (holder == null || usedDimensionItems == null)
            {
                return new string[0];
            }
            return usedDimensionItems.Where(item => !holder.Items.Contains(item)).ToArray();
        }

        public List<HistoryItem> LoadHistory(ComponentToken token, HistoryItemsFilter filter)
        {
            return new HistoryDateManager(GetDataConnection(token)).LoadData(filter);
        }

        public void SaveHistory(ComponentToken token, List<HistoryItem> historyItems)
        {
            new HistoryDateManager(GetDataConnection(token)).SaveHistory(historyItems);
        }

        public void DeleteHistory(ComponentToken token, List<Guid> itemGuids)
        {
            new HistoryDateManager(GetDataConnection(token)).DeleteHistory(itemGuids);
        }

        /// <summary>
        /// The audit entries of the project's documents the filter selects, oldest first.
        /// </summary>
        public List<AuditEntry> GetAuditItems(ComponentToken token, AuditItemsFilter filter)
        {
            return new AuditEngine(GetProject(token).MetaConnection).ReadActivity(AuditFrom, DateTime.MaxValue, filter ?? new AuditItemsFilter());
        }

        /// <summary>
        /// The users found in the project's audit: name by id.
        /// </summary>
        public Dictionary<Guid, string> GetAuditUsers(ComponentToken token)
        {
            var users = new Dictionary<Guid, string>();
            foreach (var entry in GetAuditItems(token, null))
            {
                users[entry.UserId] = entry.UserName;
            }
            return users;
        }

        /// <summary>
        /// Writes the item to the server log of the project's data database under the process id.
        /// </summary>
        public void AddServerLog(ComponentToken token, Guid id, LogItem item)
        {
            ServerLogger.AddToLog(item, id, GetDataConnection(token));
        }

        /// <summary>
        /// Deletes the server log entries at least indays old.
        /// </summary>
        public void ClearServerLog(ComponentToken token, int indays)
        {
            ServerLogger.ClearLog(indays, GetDataConnection(token));
        }

        /// <summary>
        /// The records whose events use the table group.
        /// </summary>
        public UsedInEventInfo[] GetEventsInfoUsedTableGroup(ComponentToken token, TableGroupKey tableGroupKey)
        {
            return DbStructureHelper.GetEventsInfoUsedTableGroup(tableGroupKey, GetRepository(token));
        }
        /// <summary>
        /// The mapping document of the document: itself when it has a database mapping, a metric
        /// pool's template.
        /// </summary>
        private static IDBMappingDocument GetMappingDocument(DocumentBase document)
        {
            var pool = document as MetricPool;
            var mapping = pool != null ? pool.Template as IDBMappingDocument : document as IDBMappingDocument;
            if (mapping == null)
            {
                throw new ArgumentException(String.Format("Document '{0}' has no database mapping.", document.Name));
            }
            return mapping;
        }

        /// <summary>
        /// The queries the document's database mapping reads its data with.
        /// </summary>
        public QueryDescription GenerateQueryForDocument(ComponentToken token, DocumentBase document)
        {
            return new RecordQueryGenerator(GetMappingDocument(document), GetRepository(token), document).GenerateQueryForPart((QueryDescription)null);
        }

        /// <summary>
        /// The parameters the query parts of the document's database mapping take (each name once).
        /// </summary>
        public List<ParameterContainer> GetCustomQueryParameters(ComponentToken token, DocumentBase document)
        {
            var mapping = GetMappingDocument(document);
            var generator = new RecordQueryGenerator(mapping, GetRepository(token), document);
            var result = new List<ParameterContainer>();
            foreach (var part in mapping.DBMapping.QueryDescription.PartDescriptions)
            {
                var parameters = generator.GetQueryPartParameters(part);
                if (parameters != null)
                {
                    result.AddRange(parameters.Where(parameter => result.All(known => known.Name != parameter.Name)));
                }
            }
            return result;
        }
        /// <summary>
        /// Before a document of a category whose names are unique is saved: the other documents of
        /// the category (by the cache: category, name, descriptors) that bear its name get a free
        /// name "name (n)" and are saved (once each: renamed holds the ids done); answers one
        /// message for each rename.
        /// </summary>
        public static List<string> RenameSameName(IDocumentStorage storage, User user, HashSet<Guid> renamed, string category, IIdentifiable document,
            Dictionary<string, Dictionary<string, List<DocumentDescriptor>>> cache)
        {
            var messages = new List<string>();
            Dictionary<string, List<DocumentDescriptor>> names;
            List<DocumentDescriptor> sameName;
            if (document?.Name == null || !cache.TryGetValue(category, out names) || !names.TryGetValue(document.Name, out sameName))
            {
                return messages;
            }
            foreach (var descriptor in sameName.Where(d => d.Id != document.Id && !renamed.Contains(d.Id)).ToList())
            {
                var number = 1;
                string newName;
                do
                {
                    newName = String.Format("{0} ({1})", descriptor.Name, number++);
                }
                while (names.ContainsKey(newName));
                var other = storage.LoadDocument(descriptor.Id, descriptor.Name, category);
                other.Name = newName;
                storage.SaveDocument(other, user);
                renamed.Add(descriptor.Id);
                sameName.Remove(descriptor);
                names[newName] = new List<DocumentDescriptor> { storage.GetDescriptor(descriptor.Id) };
                messages.Add(String.Format("{0} '{1}' ({2}) is renamed to '{3}'.", category, descriptor.Name, descriptor.Id, newName));
            }
            return messages;
        }
        /// <summary>
        /// TryLoadDocument for a document of the type T (false when it is of another type).
        /// </summary>
        public bool TryLoadDocument<T>(ComponentToken token, Guid documentId, string documentName, string[] categories, out T document)
            where T : class, IIdentifiable
        {
            IIdentifiable loaded;
            var found = TryLoadDocument(token, documentId, documentName, categories, out loaded);
            document = loaded as T;
            return found && document != null;
        }
    }
}
