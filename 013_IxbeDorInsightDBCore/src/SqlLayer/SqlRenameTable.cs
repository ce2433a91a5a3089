/*
 * Renames a table. The constructor turns both names into SqlTable objects through GetTable and
 * rejects null or empty input. GetSql passes the two plain Name values, not their rendered SQL, to
 * DBManager.GetRenameTablequery. OldName and NewName just read those names back.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlRenameTable: SqlBaseQuery, ISqlQuery
	{
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitRenameTableValue(this);
		}

		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitRenameTableValue(this, context);
		}

		public SqlRenameTable(string source, string destination)
		{
			if (string.IsNullOrEmpty(source))
			{
				throw new ArgumentNullException("source");
			}
			if (string.IsNullOrEmpty(destination))
			{
				throw new ArgumentNullException("destination");
			}
			// Verify checks that both of these are non-null before any SQL is built.
			Source = GetTable(source);
			Destination = GetTable(destination);
		}

		public SqlTable Source { get; }

		public SqlTable Destination { get; }

		public string OldName => Source.Name;

		public string NewName => Destination.Name;

		#region Члены ISqlCode

		/// <summary>
		/// A table rename has no parameters, so this always returns a new empty list.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		private void Verify()
		{
			if (Source == null || Destination == null)
			{
				throw new SqlLayerException("Table is not specified in SQL query (RENAME TABLE)");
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
			// Unlike the column and index renames, neither table is rendered with GetSql, and only
			// the raw names are used.
			return DBManager.GetRenameTablequery(Source.Name, Destination.Name, environment.ConnectionInfo);
		}


		#endregion
	}
}
