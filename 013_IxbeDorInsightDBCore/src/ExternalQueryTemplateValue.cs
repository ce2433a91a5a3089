using System;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// The parts a query template is filled with: field, table, alias and, when schemas are used,
    /// the schema split off the table name.
    /// </summary>
    [Serializable]
    public class ExternalQueryTemplateValue
    {
        public ExternalQueryTemplateValue(ConnectionInformation connectionInformation, string table, string alias, string field, bool useSchema)
            : this(field, table, alias, connectionInformation, useSchema)
        {
        }

        /// <summary>
        /// With useSchema the table name is split at its owner part through the database
        /// settings, e.g. "dbo.Orders" gives schema "dbo" and table "Orders".
        /// </summary>
        public ExternalQueryTemplateValue(string field, string table, string alias, ConnectionInformation connectionInformation, bool useSchema = false)
        {
            Field = field ?? string.Empty;
            Alias = alias ?? string.Empty;
            Schema = string.Empty;
            Table = table ?? string.Empty;
            if (useSchema && Table.IndexOf('.') != -1)
            {
                string owner;
                Table = DBManager.ParseTableName(connectionInformation, Table, out owner);
                Schema = owner ?? string.Empty;
            }
        }

        public string Field { get; }

        public string Table { get; }

        public string Alias { get; }

        public string Schema { get; }

        public bool HasSchema => !string.IsNullOrEmpty(Schema);
    }
}
