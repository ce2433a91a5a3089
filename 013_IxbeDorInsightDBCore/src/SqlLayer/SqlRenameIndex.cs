/*
 * Builds an index-rename statement from the rendered table SQL, the old index name as given and a
 * converted new name, and DBManager.GetRenameIndexQuery supplies the dialect text. The constructor
 * rejects a null or empty table and null names. No parameters are produced.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlRenameIndex: SqlBaseQuery, ISqlQuery
	{
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitRenameIndexValue(this);
		}

		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitRenameIndexValue(this, context);
		}

		public SqlRenameIndex(string table, string oldName, string newName)
		{
			if (string.IsNullOrEmpty(table))
			{
				throw new ArgumentNullException("table");
			}
			if (oldName == null)
			{
				throw new ArgumentNullException("oldName");
			}
			if (newName == null)
			{
				throw new ArgumentNullException("newName");
			}
			Table = GetTable(table);
			OldName = oldName;
			NewName = newName;
		}

		public SqlTable Table { get; }

		public string OldName { get; }

		public string NewName { get; }

		#region Члены ISqlCode

		/// <summary>
		/// The statement has no parameters, so this returns a new empty list each time.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		private void Verify()
		{
			if (Table == null)
			{
				throw new SqlLayerException("Table is not specified in SQL query (RENAME Index)");
			}
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			Verify();
			environment.QueryType = SqlQueryType.Rename;

			// The new index name goes through ConvertTableName, the table-name conversion, while
			// OldName is left as given.
			string newTableName = DBManager.ConvertTableName(environment.ConnectionInfo, NewName);
			var tableName = Table.GetSql(environment);
			// The argument order here is old name, new name, table, connection, which differs from
			// the connection-first order of RenameFieldQuery.
			return DBManager.GetRenameIndexQuery(OldName, newTableName, tableName, environment.ConnectionInfo);

		}

		#endregion
	}
}
