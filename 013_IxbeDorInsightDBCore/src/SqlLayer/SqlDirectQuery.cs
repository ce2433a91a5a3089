/*
 * Wraps a finished SQL query string that is tied to one connection and returns it unchanged, after
 * checking that the rendering environment targets the same database. It contributes no parameters,
 * so any values must already be part of the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlDirectQuery : ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		private string? _aliasPrefix = null;

		public string DirectQuery { get; }

		private ConnectionInformation ConnectionInformation { get; }

		public SqlDirectQuery(string directQuery, ConnectionInformation connectionInformation)
		{
			// An empty string is rejected with the same ArgumentNullException as null.
			if (string.IsNullOrEmpty(directQuery))
			{
				throw new global::System.ArgumentNullException("directQuery");
			}
			if (connectionInformation == null)
			{
				throw new global::System.ArgumentNullException("connectionInformation");
			}
			DirectQuery = directQuery;
			ConnectionInformation = connectionInformation;
		}

		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new global::System.ArgumentNullException("environment");
			}
			// Database name, type and UseSchema must all match the stored connection; no other
			// property of the two connections is compared.
			if (ConnectionInformation.DatabaseName != environment.ConnectionInfo.DatabaseName || ConnectionInformation.DatabaseType != environment.ConnectionInfo.DatabaseType || ConnectionInformation.UseSchema != environment.ConnectionInfo.UseSchema)
			{
				throw new ArgumentException($"Not suitable connection.Expected:{ConnectionInformation}, Actual: {environment.ConnectionInfo}", "environment");
			}
			return DirectQuery;
		}

		/// <summary>
		/// Reachable only through ISqlCode; null or empty falls back to "DirectQuery".
		/// </summary>
		string ISqlCode.AliasPrefix
		{
			get
			{
				return string.IsNullOrEmpty(_aliasPrefix) ? "DirectQuery" : _aliasPrefix;
			}
			set
			{
				_aliasPrefix = value;
			}
		}

		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			visitor.VisitDirectQueryValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitDirectQueryValue(this, context);
		}
	}
}
