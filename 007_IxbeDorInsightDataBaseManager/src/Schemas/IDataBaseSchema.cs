/*
 * Reads table, view and schema metadata from a database described by its connection details. Each
 * call can optionally run inside an existing transaction and defaults to none.
 */
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.Schemas;

public interface IDataBaseSchema
{
	string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews,
		IDbTransaction transatcion = null);

	/// <summary>
	/// The two GetDataBaseTableNames overloads filter differently. One takes a schema list and a
	/// flag for views, and this one takes a table mask.
	/// </summary>
	string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo,
		IDbTransaction transaction = null);

	List<DBTable> GetTables(ConnectionInformation connectionInfo, string[] schemas,
		IDbTransaction transaction = null, bool useView = true);

	string[] GetDataBaseSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction = null);

    DBTable GetTableFields(ConnectionInformation connectionInfo, string tableName, IDbTransaction transaction = null,
        string owner = null);
}
