/*
 * Works out the UpdateItem list that turns a document's stored table into the one the new document
 * describes. CreateUpdater either emits one table Create, with its columns as child items, or
 * compares the two documents. That comparison matches columns by item Id, renames the table,
 * drops, creates, renames and changes columns, and then diffs the indexes. Both documents' columns
 * come through GetColumns, so the fixed columns that AddSpecialFields (or an override) appends are
 * on both sides and compare like ordinary items. Indexes are keyed by IndexName or column name and
 * count as unchanged only when their columns, in order, and their clustering match and the table
 * keeps its name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// The database changes one document save needs for the document's table: create, rename,
    /// column changes and indexes, worked out by comparing the new and the old document. An
    /// updater made for a document id carries property changes of that document instead.
    /// </summary>
    public class TableUpdater
    {
        /// <summary>
        /// Index names are kept within the shortest limit of the supported databases (Oracle).
        /// </summary>
        private const int MaxIndexNameLength = 30;

        /// <summary>
        /// Changes are appended in the order they are worked out; nothing here clears the list, so
        /// a second call adds to what the first one left.
        /// </summary>
        private readonly List<UpdateItem> _updates = new List<UpdateItem>();

        public TableUpdater()
        {
        }

        /// <summary>
        /// Updater for property changes of a stored document (applied to the document, not to a
        /// table).
        /// </summary>
        public TableUpdater(Guid documentId, string documentName)
        {
            DocumentId = documentId;
            DocumentName = documentName;
        }

        /// <summary>
        /// Has no setter; only the document-id constructor gives it a value.
        /// </summary>
        public Guid DocumentId { get; }

        public string DocumentName { get; private set; }

        public List<UpdateItem> Updates
        {
            get { return _updates; }
        }

        /// <summary>
        /// Adds the fixed columns a table of this kind carries besides the holder's items; a record
        /// table ends with __BatchId and __IsValidValue (what FastEventRecordsSaver writes).
        /// </summary>
        public virtual void AddSpecialFields(List<DimensionItem> table, IDimensionItemsHolder newSource)
        {
            // Only a LightRecordDocument gets extra columns here: one with 3 items yields 5
            // columns, the last two being __BatchId and __IsValidValue.
            if (newSource is LightRecordDocument)
            {
                table.Add(new DimensionItem { Id = "__BatchId", DBName = "__BatchId", Type = ETypeKind.Guid });
                table.Add(new DimensionItem { Id = "__IsValidValue", DBName = "__IsValidValue", Type = ETypeKind.Bool });
            }
        }

        /// <summary>
        /// Fills Updates with what turns the old document's table into the new one's; with no
        /// old document the table is created.
        /// </summary>
        public virtual void CreateUpdater(IDimensionItemsHolder newDocument, IDimensionItemsHolder oldDocument, IDataAccessService service,
            ConnectionInformation connection, IndexCollection indices, CheckDocumentAdditionParameters cdap)
        {
            if (newDocument == null)
            {
                throw new ArgumentNullException("newDocument");
            }

            // The name is taken before the storage check, so a document that stores no data still
            // names the updater while Updates stays empty.
            DocumentName = newDocument.DBName;
            if (!newDocument.StoreDataToDatabase)
            {
                return;
            }

            List<DimensionItem> newItems = GetColumns(newDocument);
            string tableName = newDocument.DBName;

            // With no old table to compare against, everything is new; AddIndexes gets no old
            // document, so every index is created as well.
            if (oldDocument == null || !oldDocument.StoreDataToDatabase || string.IsNullOrEmpty(oldDocument.DBName))
            {
                var create = new UpdateItem(tableName, EDatabaseUpdateOperation.Create, EDatabaseItem.Table);
                create.ChildItems.AddRange(newItems.Select(item => CreateColumnItem(item, tableName, EDatabaseUpdateOperation.Create)));
                _updates.Add(create);
                AddIndexes(newDocument, newItems, null, null, tableName, connection, indices);
                return;
            }

            List<DimensionItem> oldItems = GetColumns(oldDocument);
            string oldTableName = oldDocument.DBName;
            // Ordinal comparison is case-sensitive, so renaming "Orders" to "orders" yields a
            // Rename item, with Name holding the new name and OldName the old one.
            if (!string.Equals(oldTableName, tableName, StringComparison.Ordinal))
            {
                _updates.Add(new UpdateItem(tableName, EDatabaseUpdateOperation.Rename, EDatabaseItem.Table) { OldName = oldTableName });
            }

            // Items without an Id cannot be matched; among duplicate Ids the first wins, which
            // keeps ToDictionary from throwing on a repeated key.
            var oldById = oldItems.Where(item => item.Id != null).GroupBy(item => item.Id).ToDictionary(g => g.Key, g => g.First());
            var newIds = new HashSet<string>(newItems.Where(item => item.Id != null).Select(item => item.Id));

            // An old column with a null Id, or one whose Id is gone from the new document, is
            // always dropped; the drop names the new table, because any table rename is already
            // earlier in the list.
            foreach (DimensionItem oldItem in oldItems.Where(item => item.Id == null || !newIds.Contains(item.Id)))
            {
                _updates.Add(CreateColumnItem(oldItem, tableName, EDatabaseUpdateOperation.Drop));
            }

            foreach (DimensionItem newItem in newItems)
            {
                DimensionItem oldItem;
                // A new column with a null Id is always created, never matched to an old one.
                if (newItem.Id == null || !oldById.TryGetValue(newItem.Id, out oldItem))
                {
                    _updates.Add(CreateColumnItem(newItem, tableName, EDatabaseUpdateOperation.Create));
                    continue;
                }

                // Example: old item Id "a" with DBName "Col1" and new item Id "a" with DBName
                // "Col2" yields a Rename whose OldName is "Col1"; if the length also grew, a
                // Change follows it.
                if (!string.Equals(oldItem.DBName, newItem.DBName, StringComparison.Ordinal))
                {
                    UpdateItem rename = CreateColumnItem(newItem, tableName, EDatabaseUpdateOperation.Rename);
                    rename.OldName = oldItem.DBName;
                    _updates.Add(rename);
                }

                // Lengths are compared as GetLength sees them, so a length change on a non-string
                // column is ignored, and a string going from length 0 to MaxStringLength is no
                // change.
                if (oldItem.Type != newItem.Type || GetLength(oldItem) != GetLength(newItem))
                {
                    _updates.Add(CreateColumnItem(newItem, tableName, EDatabaseUpdateOperation.Change));
                }
            }

            AddIndexes(newDocument, newItems, oldDocument, oldItems, tableName, connection, indices);
        }

        /// <summary>
        /// Fills Updates with the creation of a table of the holder's structure under tableName
        /// (whatever the holder's own table and storing settings are): the given columns and the
        /// holder's indexes on them.
        /// </summary>
        public void CreateTableUpdater(IDimensionItemsHolder holder, string tableName, List<DimensionItem> columns,
            ConnectionInformation connection, IndexCollection indices)
        {
            // Unlike CreateUpdater, this ignores the holder's DBName and StoreDataToDatabase and
            // uses the columns exactly as passed; no special fields are added here.
            DocumentName = tableName;
            var create = new UpdateItem(tableName, EDatabaseUpdateOperation.Create, EDatabaseItem.Table);
            create.ChildItems.AddRange(columns.Select(item => CreateColumnItem(item, tableName, EDatabaseUpdateOperation.Create)));
            _updates.Add(create);
            AddIndexes(holder, columns, null, null, tableName, connection, indices);
        }

        /// <summary>
        /// The holder's items with the fixed columns of the table kind.
        /// </summary>
        protected List<DimensionItem> GetColumns(IDimensionItemsHolder holder)
        {
            // Copying into a new list keeps AddSpecialFields from adding to the holder's own
            // Items.
            var columns = new List<DimensionItem>(holder.Items);
            AddSpecialFields(columns, holder);
            return columns;
        }

        private static int GetLength(DimensionItem item)
        {
            if (item.Type != ETypeKind.String)
            {
                return 0;
            }
            // Example: a String item with Length 0 reports MaxStringLength, one with Length 50
            // reports 50, and an Int reports 0 whatever its Length.
            return item.Length > 0 ? item.Length : StorageSchemaDefinition.MaxStringLength;
        }

        private static UpdateItem CreateColumnItem(DimensionItem item, string tableName, EDatabaseUpdateOperation operation)
        {
            return new UpdateItem(item.DBName, operation, EDatabaseItem.Column)
            {
                TableName = tableName,
                Type = TypeConversion.ConvertToDbType(item.Type),
                Length = GetLength(item)
            };
        }

        /// <summary>
        /// The indexes of a table: columns sharing an IndexName form one index, every other
        /// indexed column (and the time dimension) one of its own; the time index is clustered when
        /// the record asks for it.
        /// </summary>
        private static Dictionary<string, IndexDefinition> GetIndexes(IDimensionItemsHolder holder, IEnumerable<DimensionItem> items)
        {
            var result = new Dictionary<string, IndexDefinition>();
            if (holder == null)
            {
                return result;
            }

            // The time dimension is indexed even when its item is not marked IndexField.
            string timeId = holder.TimeDimensionId;
            var record = holder as RecordDocument;
            foreach (DimensionItem item in items)
            {
                bool isTime = !string.IsNullOrEmpty(timeId) && item.Id == timeId;
                if (!item.IndexField && !isTime)
                {
                    continue;
                }

                // Example: Amount and Region both with IndexName "IX_A", plus the time item Date,
                // give two indexes: "IX_A" on [Amount, Region] and "Date" on [Date].
                string key = string.IsNullOrEmpty(item.IndexName) ? item.DBName : item.IndexName;
                IndexDefinition index;
                if (!result.TryGetValue(key, out index))
                {
                    index = new IndexDefinition(item.IndexName);
                    result.Add(key, index);
                }
                // Columns go in in item order, and SameAs compares that order, so reordering items
                // counts as an index change.
                index.Columns.Add(item.DBName);
                // The flag is ORed, so an index is clustered once any time column in it belongs to
                // a record that uses a clustered index.
                index.IsClustered |= isTime && record != null && record.UseClusteredIndex;
            }
            return result;
        }

        private void AddIndexes(IDimensionItemsHolder newDocument, List<DimensionItem> newItems, IDimensionItemsHolder oldDocument,
            List<DimensionItem> oldItems, string tableName, ConnectionInformation connection, IndexCollection indices)
        {
            Dictionary<string, IndexDefinition> newIndexes = GetIndexes(newDocument, newItems);
            // A null oldItems marks the create path: there are no old indexes, so every new one is
            // created.
            Dictionary<string, IndexDefinition> oldIndexes = oldItems == null ? new Dictionary<string, IndexDefinition>() : GetIndexes(oldDocument, oldItems);
            // Existing indexes are looked up under the old table name, since the database still
            // holds them there until the rename runs.
            string oldTableName = oldDocument == null ? tableName : oldDocument.DBName;

            foreach (var pair in oldIndexes)
            {
                IndexDefinition newIndex;
                // Once the table is renamed, no index counts as unchanged, so every old index is
                // dropped and recreated under the new table.
                if (newIndexes.TryGetValue(pair.Key, out newIndex) && newIndex.SameAs(pair.Value) && oldTableName == tableName)
                {
                    continue;
                }

                // An index of the old table that the database does not hold is not dropped.
                IndexItem existing = indices == null ? null : indices.IsIndexContainsColumn(oldTableName, pair.Value.Columns.ToArray());
                if (existing != null)
                {
                    _updates.Add(new UpdateItem(existing.Name, EDatabaseUpdateOperation.Drop, EDatabaseItem.Index) { TableName = tableName });
                }
                else if (indices == null)
                {
                    // With no index collection, the drop uses the name the create path would
                    // compute for this definition.
                    _updates.Add(new UpdateItem(GetIndexName(pair.Value, tableName, null), EDatabaseUpdateOperation.Drop, EDatabaseItem.Index) { TableName = tableName });
                }
            }

            foreach (var pair in newIndexes)
            {
                IndexDefinition oldIndex;
                if (oldIndexes.TryGetValue(pair.Key, out oldIndex) && oldIndex.SameAs(pair.Value) && oldTableName == tableName)
                {
                    continue;
                }

                // When a collection is given, it has the final say on the name.
                string name = GetIndexName(pair.Value, tableName, indices);
                var create = new UpdateItem(name, EDatabaseUpdateOperation.Create, EDatabaseItem.Index)
                {
                    TableName = tableName,
                    IsClustered = pair.Value.IsClustered
                };
                create.ChildItems.AddRange(pair.Value.Columns.Select(column => new UpdateItem(column, EDatabaseUpdateOperation.Create, EDatabaseItem.Column) { TableName = tableName }));
                _updates.Add(create);
                if (indices != null)
                {
                    // The chosen name is handed to the collection with the table before the next
                    // index is named from it.
                    indices.AddVirtualIndexName(name, tableName);
                }
            }
        }

        private static string GetIndexName(IndexDefinition index, string tableName, IndexCollection indices)
        {
            // Example: IndexName "IX_A" on table "Sales" gives "IX_A_Sales"; an unnamed index on
            // Date gives "IX_Sales_Date".
            string name = !string.IsNullOrEmpty(index.Name)
                ? index.Name + "_" + tableName
                : "IX_" + tableName + "_" + string.Join("_", index.Columns);
            var maxLength = new MaxDbNameLength(MaxIndexNameLength);
            if (indices != null)
            {
                return indices.GetIndexName(name, tableName, maxLength);
            }
            // Without a collection, spaces become underscores and a name over 30 characters, such
            // as "IX_SalesHistory_CustomerRegionCode" (34), is trimmed by MaxDbNameLength.
            name = name.Replace(" ", "_");
            return maxLength.IsSatisfy(name) ? name : maxLength.TrimToSize(name, 0);
        }

        private sealed class IndexDefinition
        {
            public IndexDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<string> Columns { get; } = new List<string>();

            public bool IsClustered { get; set; }

            public bool SameAs(IndexDefinition other)
            {
                // The name is not compared, because definitions are only paired by their key; [A,
                // B] and [B, A] differ.
                return other != null && IsClustered == other.IsClustered && Columns.SequenceEqual(other.Columns);
            }
        }
    }
}
