/*
 * Formats a table column as a "<table.column>" placeholder and strips quote-like characters from
 * both names.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Query2
{
    public class LightQueryUtils
    {
        public static string ParameterRepresentation(IDBField tableField, IDBTable table)
        {
            string tableName = RemoveWrongElements(table.TableName);
            // Uses Id when DBName is null, so table "`Sales`" with Id "Amount" gives
            // "<Sales.Amount>".
            string columnName = RemoveWrongElements(tableField.DBName ?? tableField.Id);
            return $"<{tableName}.{columnName}>";
        }

        public static string RemoveWrongElements(string table)
        {
            // A null name throws NullReferenceException at the first Replace.
            return table.Replace("`", "")
                .Replace("$", "")
                .Replace("\"", "")
                .Replace("'", "");
        }
    }
}
