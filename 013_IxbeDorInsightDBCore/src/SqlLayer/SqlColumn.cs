using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Renders a table column as a select field or as a bare name in create/alter text; the table
	/// must be set before rendering.
	/// </summary>
	[DebuggerDisplay("Name={Name}, Table={Table != null ? Table.Name : \"None\"}")]
	public class SqlColumn : ISqlExpression, ICloneable
	{
		#region Field
		private string _name;
		private string _udtType;
		private string _comment;
		private string _specialType;
		private string _aliasPrefix;
		#endregion

		#region Sql Visitable
		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.VisitColumnValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			return visitor.VisitColumnValue(this, context);
		}
		#endregion
		public int Length { get; set; } = StorageSchemaDefinition.MaxStringLength;

		#region .ctors

		public SqlColumn(SqlTable table, string name, DbType type = DbType.Object, bool nullable = true, bool quote = false)
		{
			Table = table;
			Name = name;
			Type = type;
			IsNullable = nullable;
			Quote = quote;
		}

		public SqlColumn(SqlTable table, string name, bool nullable)
			: this(table, name, DbType.Object, nullable)
		{
		}

		/// <summary>
		/// A value that is not already an expression is wrapped in a constant of the column type,
		/// so a null default still becomes a constant rather than no default.
		/// </summary>
		public SqlColumn(SqlTable table, string name, DbType type, bool nullable, object defaultValue)
			: this(
				table,
				name,
				type,
				nullable,
				defaultValue is ISqlExpression expression ? expression : new SqlConstant(type, defaultValue))
		{
		}

		public SqlColumn(SqlTable table, string name, DbType type, bool nullable, ISqlExpression defaultValue)
			: this(table, name, type, nullable)
		{
			DefaultValue = defaultValue;
		}
		#endregion

		/// <summary>
		/// Table name.
		/// </summary>
		public SqlTable Table { get; set; }

		/// <summary>
		/// Column name.
		/// </summary>
		public string Name
		{
			// The getter never returns null, so callers can compare or trim the name without
			// checks.
			get => _name ?? string.Empty;
			set => _name = value;
		}

		/// <summary>
		/// Column type.
		/// </summary>
		public DbType Type { get; set; }

		/// <summary>
		/// Column isNullable.
		/// </summary>
		public bool IsNullable { get; }

		/// <summary>
		/// Column DefaultValue.
		/// </summary>
		public ISqlExpression DefaultValue { get; }

		/// <summary>
		/// Asks for the name to be delimited (a reserved word such as User). The query templates
		/// delimit every column name ({DELIMITER}{FIELD_NAME}{DELIMITER}), so GetSql needs no
		/// extra step for it.
		/// </summary>
		public bool Quote { get; set; }

		public string UdtType
		{
			get => _udtType ?? string.Empty;
			set => _udtType = value;
		}

		public string SpecialType
		{
			get => _specialType ?? string.Empty;
			set => _specialType = value;
		}

		public string Comment
		{
			get => _comment ?? string.Empty;
			set => _comment = value;
		}

		/// <summary>
		/// Column name prefix for alias.
		/// </summary>
		public string AliasPrefix
		{
			// Without an explicit prefix, aliases are built from the column name.
			get => string.IsNullOrEmpty(_aliasPrefix) ? Name : _aliasPrefix;
			set => _aliasPrefix = value;
		}

		/// <summary>
		/// The method returns actual column name according with current connection
		/// </summary>
		/// <returns>column name</returns>
		public string GetName(ConnectionInformation connectionInfo)
		{
			return DBManager.ConvertColumnName(connectionInfo, Name);
		}

		/// <summary>
		/// Runs before any text is built, so GetSql fails with a clear message instead of a null
		/// reference on Table.Name.
		/// </summary>
		protected void Verify()
		{
			if (SqlHelper.IsEmpty(Name))
				throw new SqlLayerException("SQL column name is empty or absent");
			if (Table == null)
				throw new SqlLayerException("Column table is not specified");
		}

		#region Implementation of ICloneable

		/// <summary>
		/// Return new instance of SqlColumn with identical field values.
		/// </summary>
		/// <returns>Copy of SqlColumn object with identical field values.</returns>
		public object Clone()
		{
			return new SqlColumn(Table, Name, Type, IsNullable, DefaultValue)
			{
				Length = Length,
				UdtType = UdtType,
				SpecialType = SpecialType,
				Comment = Comment,
				Quote = Quote
			};
		}

		#endregion

		/// <summary>
		/// Select queries qualify the column with the table alias; every other query type gets only
		/// the converted column name.
		/// </summary>
		public virtual string GetSql(SqlQueryEnvironment environment)
		{
			Verify();
			string sqlColumnName = DBManager.ConvertColumnName(environment.ConnectionInfo, Name);

			string result;
			if (environment.QueryType == SqlQueryType.Select)
			{
				string tableAlias = environment.AliasManager.GetAlias(Table);
				result = environment.SQLQueryTemplate.GetFormattedFieldName(new ExternalQueryTemplateValue(environment.ConnectionInfo, Table.Name, tableAlias, sqlColumnName, false));
			}
			else
			{
				result = environment.SQLQueryTemplate.GetFormattedCreateFieldName(new ExternalQueryTemplateValue(environment.ConnectionInfo, string.Empty, string.Empty, sqlColumnName, false));
			}

			// A star column comes back from the template as a quoted "*", which would name a
			// column called *, so the quotes are stripped to leave a plain star.
			if (Name != null && Name.Trim() == "*")
			{
				// workaround
				return result.Replace($"\"{Name}\"", "*");
			}

			return result;
		}

		#region Implementation of ISqlExpression

		/// <summary>
		/// A column reference binds no values, so it adds no parameters.
		/// </summary>
		List<SqlParam> ISqlExpression.GetParameters()
		{
			return new List<SqlParam>();
		}

		#endregion
	}
}
