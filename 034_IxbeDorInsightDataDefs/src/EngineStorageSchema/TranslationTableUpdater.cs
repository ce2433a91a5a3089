/*
 * Extends TableUpdater's special fields for translation tables by appending a Guid column
 * __BatchId and a Bool column __IsValidValue to the item list, then calling the base
 * implementation.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// Adds the columns the product keeps in every translation (dimension) table
    /// (StorageSchemaDefinition.Predefined_Column_Names_For_Dimensions) after the table's items.
    /// </summary>
    public class TranslationTableUpdater : TableUpdater
    {
        public override void AddSpecialFields(List<DimensionItem> table, IDimensionItemsHolder newSource)
        {
            table.Add(new DimensionItem
            {
                Id = "__BatchId",
                DBName = "__BatchId",
                Type = ETypeKind.Guid
            });
            table.Add(new DimensionItem
            {
                Id = "__IsValidValue",
                DBName = "__IsValidValue",
                Type = ETypeKind.Bool
            });
            // The base call comes after the two additions, so anything it appends lands after
            // __BatchId and __IsValidValue in the list.
            base.AddSpecialFields(table, newSource);
        }
    }
}
