/*
 * Compares two sets of dimension items and turns each property difference into an UpdateItem
 * change record, and can also copy edited dimension properties onto a cloned holder.
 * CollectModifiedDimension walks the new record's items and finds each one's counterpart in the
 * old record, following a rename given in the addition parameters. For each pair it calls
 * CheckDimension, which calls CreateUpdateItem once per differing property. The resulting
 * dictionary pairs each changed dimension's update list with its new DimensionItem, the same pair
 * shape that ChangeDimensionProperties takes.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class BuilderUtils
    {
        /// <summary>
        /// Looks up the clone's item by the metric dimension's Id and overwrites seven properties
        /// from the pair's DimensionItem; DisplayField, OverwriteField, CategoryField, URLField and
        /// HtmlEncode are not copied.
        /// </summary>
        public static void ChangeDimensionProperties(IDimensionItemsHolder clone, MetricDimensionItem dim, Pair<List<UpdateItem>, DimensionItem> pair)
        {
            var item = clone.Items[dim.Id];

            item.DisplayName = pair.Second.DisplayName;
            item.DBName = pair.Second.DBName;
            item.Type = pair.Second.Type;
            item.Length = pair.Second.Length;
            item.TranslationTable = pair.Second.TranslationTable;
            item.Filter = pair.Second.Filter;
            item.IsEditable = pair.Second.IsEditable;
        }

        public static Dictionary<string, Pair<List<UpdateItem>, DimensionItem>> CollectModifiedDimension(CheckDocumentAdditionParameters cdap, IDimensionItemsHolder newRecord, IDimensionItemsHolder oldRecord)
        {
            Dictionary<string, Pair<List<UpdateItem>, DimensionItem>> modifiedDimension = new Dictionary<string, Pair<List<UpdateItem>, DimensionItem>>();

            foreach (DimensionItem dim in newRecord.Items)
            {
                string dimId = dim.Id;
                // A dimension renamed in this addition carries the new id, so it is looked up in
                // the old record under its old id; e.g. NewId "B" and OldId "A" compares new item
                // B with old item A.
                if (dimId == cdap.NewId && cdap.OldId != null)
                {
                    dimId = cdap.OldId;
                }
                // Dimensions with no counterpart in the old record are new and produce no entry.
                if (oldRecord.Items.Contains(dimId))
                {
                    DimensionItem oldDim = oldRecord.Items[dimId];

                    List<UpdateItem> updateItemsOut = CheckDimension(dim, oldDim);
                    if (updateItemsOut.Count > 0)
                    {
                        // The entry is keyed by the new id, so in the rename example the result
                        // holds key "B"; dimensions with no differences are left out entirely.
                        modifiedDimension.Add(dim.Id, new Pair<List<UpdateItem>, DimensionItem>(updateItemsOut, dim));
                    }
                }
            }
            return modifiedDimension;
        }

        /// <summary>
        /// Checks eleven properties in a fixed order and returns one UpdateItem per differing
        /// property, or an empty list when none differ; every item is tagged with the new item's
        /// Id.
        /// </summary>
        public static List<UpdateItem> CheckDimension(DimensionItem item, DimensionItem oldItem)
        {
            List<UpdateItem> updateItems = new List<UpdateItem>();
            if (item.DisplayName != oldItem.DisplayName)
                updateItems.Add(CreateUpdateItem("DisplayName", item.DisplayName, oldItem.DisplayName, item));
            if (item.DBName != oldItem.DBName)
                updateItems.Add(CreateUpdateItem("DBName", item.DBName, oldItem.DBName, item));
            if (item.DisplayField != oldItem.DisplayField)
                updateItems.Add(CreateUpdateItem("DisplayField", item.DisplayField, oldItem.DisplayField, item));
            if (item.OverwriteField != oldItem.OverwriteField)
                updateItems.Add(CreateUpdateItem("OverwriteField", item.OverwriteField, oldItem.OverwriteField, item));
            if (item.Type != oldItem.Type)
                updateItems.Add(CreateUpdateItem("Type", item.Type, oldItem.Type, item));
            if (item.Length != oldItem.Length)
                updateItems.Add(CreateUpdateItem("Length", item.Length, oldItem.Length, item));
            // For TranslationTable and Filter the display texts are the objects' Name values, or
            // null when absent, instead of their ToString() output.
            if (item.TranslationTable != oldItem.TranslationTable)
                updateItems.Add(CreateUpdateItem("TranslationTable", item.TranslationTable, oldItem.TranslationTable, item, item.TranslationTable == null ? null : item.TranslationTable.Name, oldItem.TranslationTable == null ? null : oldItem.TranslationTable.Name));
            if (item.Filter != oldItem.Filter)
                updateItems.Add(CreateUpdateItem("Filter", item.Filter, oldItem.Filter, item, item.Filter == null ? null : item.Filter.Name, oldItem.Filter == null ? null : oldItem.Filter.Name));
            if (item.CategoryField != oldItem.CategoryField)
                updateItems.Add(CreateUpdateItem("CategoryField", item.CategoryField, oldItem.CategoryField, item));
            if (item.URLField != oldItem.URLField)
                updateItems.Add(CreateUpdateItem("URLField", item.URLField, oldItem.URLField, item));
            if (item.HtmlEncode != oldItem.HtmlEncode)
                updateItems.Add(CreateUpdateItem("HtmlEncode", item.HtmlEncode, oldItem.HtmlEncode, item));
            return updateItems;
        }

        /// <summary>
        /// Builds a Change record whose text values come from the explicit strings when given,
        /// otherwise from ToString(), with null shown as the text "null"; e.g. Length changed from
        /// 10 to 20 gives text "20" and OldName "10", while NewValue and OldValue keep the raw
        /// objects. TableName carries the property name.
        /// </summary>
        public static UpdateItem CreateUpdateItem(string propertyName, object newValue, object oldValue, DimensionItem dim = null, string newValueStr = null, string oldValueStr = null)
        {
            string newValueText = newValueStr ?? (newValue == null ? "null" : newValue.ToString());
            string oldValueText = oldValueStr ?? (oldValue == null ? "null" : oldValue.ToString());
            UpdateItem item = new UpdateItem(newValueText, EDatabaseUpdateOperation.Change, EDatabaseItem.Property)
            {
                TableName = propertyName,
                OldName = oldValueText,
                NewValue = newValue,
                OldValue = oldValue
            };
            // Without a dimension the change is classed as a document-level property; with one, it
            // stays a Property change and records the dimension's Id.
            if (dim == null)
            {
                item.Item = EDatabaseItem.DocumentProperty;
            }
            else
            {
                item.DimensionName = dim.Id;
            }

            return item;
        }
    }
}
