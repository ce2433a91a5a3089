/*
 * Turns the column list of an external table into a list of Element items, one per column, each
 * carrying the column's name and type. Both public overloads first check the connection and throw
 * IxbeDorDBException if it fails. They then get a schema object from ConnectionManager and pass it
 * to InternalGetTableFields. The second overload also checks its arguments, adds the schema name
 * to the table name, and reads on the caller's transaction; the first reads with no transaction.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataDefs.Records.TypeDefinition;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class ExternalDBStructureHandler
    {
        /// <summary>
        /// Validates the connection first and throws IxbeDorDBException if it fails, then reads
        /// columns through a fresh schema object.
        /// </summary>
        public static List<IItem> GetTableFields(string name, Guid id,
            ConnectionInformation connectionInfo, IConnectionTestProvider provider)
        {
            if (!TestConnectionDialog.ConnectionIsValid(connectionInfo, provider))
            {
                throw new IxbeDorDBException();
            }
            var schema = ConnectionManager.GetSchema(connectionInfo);
            return InternalGetTableFields(name, id, connectionInfo, schema);
        }

        /// <summary>
        /// The connection check here is whatever handler the caller passes, not
        /// TestConnectionDialog. The provider is not null-checked; it is handed to that handler
        /// unchanged.
        /// </summary>
        public static List<IItem> GetTableFields([NotNull] string name, Guid id,
            [NotNull] ConnectionInformation connectionInfo, [NotNull] System.Data.IDbTransaction transaction,
            [NotNull] Func<ConnectionInformation, IConnectionTestProvider, bool> validateConnectionHandler, IConnectionTestProvider provider)
        {
            // A null, empty or whitespace-only name is rejected before any database work starts,
            // so a bad call never reaches the connection check.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name can not be null or white space", "name");
            if (connectionInfo == null)
                throw new ArgumentNullException("connectionInfo");
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            if (validateConnectionHandler == null)
                throw new ArgumentNullException("validateConnectionHandler");

            if (!validateConnectionHandler(connectionInfo, provider))
            {
                throw new IxbeDorDBException();
            }

            // Only this overload qualifies the table name with the schema name; the first overload
            // passes the name through exactly as given.
            name = ConnectionManager.AddSchemaNameToTableName(name, connectionInfo);
            var schema = ConnectionManager.GetSchema(connectionInfo);
            // The schema reads on the caller's transaction (schemas take it per call).
            return InternalGetTableFields(name, id, connectionInfo, schema, transaction);
        }

        private static List<IItem> InternalGetTableFields(string name, Guid id, ConnectionInformation connectionInfo, IDataBaseSchema dataBaseSchema, System.Data.IDbTransaction transaction = null)
        {
            // The transaction is null when the call comes from the first overload. The schema's
            // raw column result is wrapped in an EntityTable, and the loop below keeps the order
            // of its EntityColumns.
            var entityTable = EntityTable.GetEntityTable(dataBaseSchema.GetTableFields(connectionInfo, name, transaction));
            List<IItem> tableFields = new List<IItem>();
            foreach (var entityColumn in entityTable.EntityColumns)
            {
                var item = new Element(entityColumn.ColumnName, entityColumn.ColumnType.Value);
                tableFields.Add(item);
            }

            return tableFields;
        }
    }
}
