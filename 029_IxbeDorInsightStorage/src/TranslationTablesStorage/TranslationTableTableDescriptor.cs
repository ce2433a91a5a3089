namespace IxbeDor.Insight.Storage.TranslationTablesStorage
{
    using System.Linq;

    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.Storage.RecordsStorage;

    /// <summary>
    /// The stored table of a translation table: one column per field, in field order, so a row
    /// read with it gives the values of an event of the table.
    /// </summary>
    public class TranslationTableTableDescriptor : EntityTableDescriptor
    {
        public readonly IDBTable Table;

        protected TranslationTableTableDescriptor(IDBTable table, string tableName, int[] itemsColumnsIndexes, string[] selectionList)
            : base(tableName, itemsColumnsIndexes, selectionList)
        {
            Table = table;
        }

        public static TranslationTableTableDescriptor CreateRecordTableDescriptor(IDBTable table, string tableName)
        {
            string[] selectionList = table.Fields.Select(field => field.DBName).ToArray();
            int[] itemsColumnsIndexes = Enumerable.Range(0, selectionList.Length).ToArray();
            return new TranslationTableTableDescriptor(table, tableName, itemsColumnsIndexes, selectionList);
        }
    }
}
