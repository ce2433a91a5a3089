/*
 * Builds a column-rename statement by passing DBManager.RenameFieldQuery the table's rendered SQL,
 * the old name unchanged, the converted new name and a database-compatible type string, and that
 * call supplies the dialect text. The constructor rejects a null or empty table and null names,
 * but empty names pass. The statement has no parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlRenameColumn: SqlBaseQuery, ISqlQuery
	{
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitRenameColumnValue(this);
		}

		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitRenameColumnValue(this, context);
		}

		/// <summary>
		/// Type and length are used only to build the column type that goes into the rename
		/// statement.
		/// </summary>
		public SqlRenameColumn(string table, string oldName, string newName, DbType type, int length)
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
			ColumnType = type;
			ColumnLength = length;
		}

		public SqlTable Table { get; }

		public string OldName { get; }

		public string NewName { get; }

		public DbType ColumnType { get; }

		public int ColumnLength { get;}

		#region Члены ISqlCode

		/// <summary>
		/// Returns a new empty list on every call.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		private void Verify()
		{
			if (Table == null)
			{
				throw new SqlLayerException("Table is not specified in SQL query (RENAME COLUMN)");
			}
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			Verify();
			// QueryType is set before the table is rendered, so Table.GetSql gets an environment
			// already marked as a rename.
			environment.QueryType = SqlQueryType.Rename;
			var tableName = Table.GetSql(environment);
			// Only the new name goes through column-name conversion, and OldName is passed as
			// stored. Despite its name, newTableName holds the converted column name.
			var newTableName = DBManager.ConvertColumnName(environment.ConnectionInfo,  NewName);
			var compatibleType = DBManager.GetCompatibleSQLType(ColumnType, ColumnLength, null, environment.ConnectionInfo.DatabaseTypeName, null);
			return DBManager.RenameFieldQuery(environment.ConnectionInfo, tableName, OldName, newTableName, compatibleType);
		}


		#endregion
	}
}
