using System.Collections.Generic;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Data Access Service for the report layer
    /// </summary>
    public interface IDataAccessService : IConnectionTestProvider
    {
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>Connection string</returns>
        string GetConnectionString([NotNull] ConnectionInformation connection);

        long GetDatabaseSize(ConnectionInformation information);

        /// <summary>
        /// Gets the schemas.
        /// </summary>
        /// <param name="information">The information.</param>
        /// <returns></returns>
        string[] GetSchemas(ConnectionInformation information);

        /// <summary>
        /// SELECT column_name, udt_name, data_type, character_maximum_length FROM information_schema.columns WHERE table_name ='account1000_base'
        /// </summary>
        [NotNull]
        List<DataSourceField> GetTableFields([NotNull] ConnectionInformation connection, [NotNull] string table, string owner = null);

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="table">The table.</param>
        /// <param name="owner">The schema.</param>
        /// <returns></returns>
        [NotNull]
        DataSourceTable GetTable([NotNull] ConnectionInformation connection, [NotNull] string table, string owner = null);

        /// <summary>
        /// Gets the tables count.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="schemas">The schemas.</param>
        /// <param name="tableMask">The table mask.</param>
        /// <param name="useView">if set to <c>true</c> [use view].</param>
        /// <returns></returns>
        int GetTablesCount(ConnectionInformation connectionInfo, string[] schemas, [CanBeNull] string tableMask,
            bool useView = true);

        /// <summary>
        /// Gets the tables.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="schemas">The schemas.</param>
        /// <param name="tableMask">The table mask.</param>
        /// <param name="useView">if set to <c>true</c> [use view].</param>
        /// <returns></returns>
        List<DataSourceTable> GetTableRecords(ConnectionInformation connectionInfo, string[] schemas, [CanBeNull] string tableMask,
            bool useView = true);

        /// <summary>
        /// Returns table names matching tableMask across the given schemas. A null mask is allowed,
        /// and useView defaults to true, as in GetTablesCount and GetTableRecords.
        /// </summary>
        GetTableNameResponce GetTableNames(ConnectionInformation connectionInfo, string[] schemas, [CanBeNull] string tableMask,
            bool useView = true);
    }
}
