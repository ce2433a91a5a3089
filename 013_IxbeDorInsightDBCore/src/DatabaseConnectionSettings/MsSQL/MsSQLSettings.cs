/*
 * Produces SQL Server dialect text for this settings type: schema and type identification,
 * existence-checked drop, create, rename and index-rename statements, and the mapping from DbType
 * to SQL Server column types. The constructor registers four providers accepted for this database
 * type. GetIfExistQuery supplies the existence test shared by the drop, create and rename
 * builders, and uses tempdb's catalog for temporary tables.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MsSQL
{
	using System;
	using System.Data;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
	using IxbeDor.Insight.DBCore.SqlLayer;

	internal class MsSQLSettings : BaseSqlSettings
	{
		#region Public fields

		public const string SchemaName = "MS SQL Server";
		#endregion

		#region Constructors

		public MsSQLSettings()
		{
			_supportedproviderNames.Add(DBProviderInfo.MsSqlProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.MsSqlODBCProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.MsSqlOledbProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
		}
		#endregion

		#region Interface methods

		public override string Name
		{
			get
			{
				return SchemaName;
			}
		}

		public override EDatabaseType DatabaseType
		{
			get
			{
				return EDatabaseType.MS_SQL_Server;
			}
		}

		public override string RenameFieldQuery(string tableName, string fieldOldName, string fieldNewName, string type, ConnectionInformation information)
		{
			// Names embedded in N'...' literals have their single quotes doubled, and the old
			// column name is bracketed inside the object name passed to sp_rename.
			return
				$"EXEC sp_rename N'{tableName.Replace("'", "''")}.[{fieldOldName.Replace("'", "''")}]' , N'{fieldNewName.Replace("'", "''")}' , \"COLUMN\" ";
		}

		public override string DropTableIfExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			// The result drops the table when it exists and then runs the create query, so
			// executing it recreates the table in one batch.
			return
				$@"if exists ({GetIfExistQuery(tableName)})
drop table [{tableName}]
{createTableQuery}";
		}

		public override string CreateTableIfNotExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			return
				$@"if not exists ({GetIfExistQuery(tableName)})
{createTableQuery}";
		}

		private string GetIfExistQuery(string name)
		{
			// Names starting with the local or global temp prefix are looked up in
			// tempdb.dbo.sysobjects. Any other name must match a user table in the current
			// database's sysobjects, and a null name also takes this second branch.
			if (name != null &&
				(name.StartsWith(SqlLayerConstants.MsSqlLocalTempTablePrefix) ||
				 name.StartsWith(SqlLayerConstants.MsSqlGlobalTempTablePrefix)))
			{
				return $@"select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb.dbo.[{name}]')";
			}
			return $@"select * from sysobjects where id = object_id(N'[{name}]') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
		}

		public override string GetRenameTablequery(string name, string newName, ConnectionInformation information)
		{
			// Renames only when the source table exists.
			return $@"if exists ({GetIfExistQuery(name)}) EXEC sp_rename [{name}], [{newName}]";
		}

		public override bool IsTypeEquals(ETypeKind type, ETypeKind? eTypeKind, int firstLength, int secondLength)
		{
			// Text matches Binary only when both lengths are equal. This check runs before the base
			// comparison.
			if (type == ETypeKind.Text && eTypeKind.HasValue && eTypeKind.Value == ETypeKind.Binary &&
				firstLength == secondLength)
			{
				return true;
			}
			return base.IsTypeEquals(type, eTypeKind, firstLength, secondLength);
		}

		public override string GetRenameIndexQuery(string name, string newName, string tableName, ConnectionInformation information)
		{
			// The existence check looks up the index by name on its table; tableName is the table's SQL
			// as rendered, already delimited.
			return $"if exists (select * from sys.indexes where name = N'{name.Replace("'", "''")}' and object_id = object_id(N'{tableName.Replace("'", "''")}')) EXEC sp_rename N'{tableName.Replace("'", "''")}.[{name.Replace("'", "''")}]', N'{newName.Replace("'", "''")}', N'INDEX'";
		}

		/// <summary>
		/// Existence-checked like the other builders, so dropping a missing table is not an error.
		/// </summary>
		public override string GetDropTableQuery(string name, ConnectionInformation info)
		{
			return $"if exists ({GetIfExistQuery(name)}) drop table [{name}]";
		}

		#endregion

		public override bool CanOrderBy(DbType type)
		{
			// Binary columns are excluded from ordering; every other DbType is allowed.
			return type != DbType.Binary;
		}

		public override string GetCompatibleSQLType(DbType type, int length, string udtType, string specialType = null)
		{
			// A length below 1 selects the max variant, e.g. AnsiString with length 0 gives
			// "varchar (max)" and length 50 gives "varchar (50)". The fixed-length kinds ignore
			// length.
			switch (type)
			{
				case DbType.AnsiString:
					if (length < 1)
					{
						return string.Format("varchar (max)");
					}
					return $@"varchar ({length})";
				case DbType.Binary:
					return "varbinary(max)";
				case DbType.Byte:
					return @"tinyint";
				case DbType.Boolean:
					return "bit";
				case DbType.Currency:
					return "money";
				case DbType.Date:
					return "datetime";
				case DbType.DateTime:
				case DbType.DateTime2:
					return "datetime";
				// Decimal is stored as float here, the same as Double and Single.
				case DbType.Decimal:
					return "float";
				case DbType.Double:
					return "float";
				case DbType.Guid:
					return "uniqueidentifier";
				case DbType.Int16:
					return @"smallint";
				case DbType.Int32:
					return @"int";
				case DbType.Int64:
					return "bigint";
				// A non-empty udtType is returned verbatim as the column type; otherwise
				// sql_variant is used.
				case DbType.Object:
					if (string.IsNullOrEmpty(udtType))
					{
						return @"sql_variant";
					}
					return udtType;
				case DbType.SByte:
					return "tinyint";
				case DbType.Single:
					return @"float";
				case DbType.String:
					if (length < 1)
					{
						return string.Format("nvarchar (max)");
					}
					return $@"nvarchar ({length})";
				case DbType.Time:
					return "time";
				case DbType.UInt16:
					return @"int";
				case DbType.UInt32:
					return "Int";
				case DbType.UInt64:
					return "bigint";
				case DbType.VarNumeric:
					return "numeric";
				case DbType.AnsiStringFixedLength:
					return @"nvarchar (4000) ";
				case DbType.StringFixedLength:
					return @"nvarchar (500) ";
				case DbType.Xml:
					return "nvarchar(max)";
			}
			// DbType values not listed fall back to nvarchar (500) instead of throwing.
			return "nvarchar (500)";
		}
	}
}
