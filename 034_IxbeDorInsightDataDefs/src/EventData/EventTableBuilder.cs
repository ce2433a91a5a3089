/*
 * Extends the base entity table builder by appending two trailing columns, a Guid "__BatchId" and
 * a Boolean "__IsValidValue", each using the same string as its name, source name and path.
 */
using System.Data;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.EventData
{
    public class EventTableBuilder : BaseEntityTableBuilder
    {
        protected override void AddEndColumnsOnCreateTable(EntityTable entityTable)
        {
            // The current column count is the new index. With 5 existing columns, the batch id
            // gets 5 and the validity flag gets 6.
            var col = new EntityColumn(entityTable, entityTable.EntityColumns.Count, "__BatchId", DbType.Guid, "__BatchId");
            col.Path = "__BatchId";
            entityTable.EntityColumns.Add(col);
            col = new EntityColumn(entityTable, entityTable.EntityColumns.Count, "__IsValidValue", DbType.Boolean,"__IsValidValue");
            col.Path = "__IsValidValue";
            entityTable.EntityColumns.Add(col);
        }

    }
}
