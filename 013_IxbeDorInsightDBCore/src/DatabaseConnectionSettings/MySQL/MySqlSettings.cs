/*
 * Provides the shared MySQL dialect for concrete MySQL settings types. It registers the accepted
 * providers, converts parameter values into forms MySQL columns take, and builds backquoted DDL
 * text for renaming, dropping and creating tables and indexes. It also maps DbType to MySQL column
 * types. Existence checks use MySQL's IF EXISTS and IF NOT EXISTS clauses rather than catalog
 * lookups.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MySQL
{
	using System;
	using System.Data;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

	internal abstract class MySqlSettings : BaseSqlSettings
	{
		public MySqlSettings()
		{
			_supportedproviderNames.Add(DBProviderInfo.MySqlDBProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.MySqlODBCProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
		}

		#region Overrides of ITablesConnectionSettings

		public override object ConvertValue(object value)
		{
			// Guids become text without braces, matching the VARCHAR (40) column used for them,
			// and booleans become 1 or 0 for TINYINT(1). Enums become their Int32 value. Anything
			// else, including null, is returned unchanged.
			if (value is Guid)
			{
				value = value.ToString().Replace("{", "").Replace("}", "");
			}
			else if (value is bool)
			{
				if ((bool)value)
				{
					value = 1;
				}
				else
				{
					value = 0;
				}
			}
			else if (value is Enum)
			{
				return Convert.ToInt32(value);
			}
			return value;
		}

		public override string GetRenameTablequery(string name, string newName, ConnectionInformation information)
		{
			return $"RENAME TABLE `{name}` TO `{newName}`;";
		}

		/// <summary>
		/// Renames the index on its table in place (RENAME INDEX, MySQL 5.7 and MariaDB 10.5.2 on).
		/// </summary>
		public override string GetRenameIndexQuery(string name, string newName, string tableName, ConnectionInformation information)
		{
			return $"ALTER TABLE {tableName} RENAME INDEX `{name}` TO `{newName}`;";
		}

		public override string RenameFieldQuery(string tableName, string fieldOldName, string fieldNewName, string type, ConnectionInformation info)
		{
			// CHANGE needs the full column definition, so the supplied type is repeated and the
			// column is made nullable, e.g. "alter table t change `a` `b` INTEGER NULL;".
			// tableName is inserted as given, without backquotes.
			return $"alter table {tableName} change `{fieldOldName}` `{fieldNewName}` {type} NULL;";
		}

		public override string DropTableIfExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			// Drops any existing table and then runs the create query, so the pair recreates the
			// table.
			return $"drop table if exists `{tableName}`; \n {createTableQuery}";
		}

		public override string CreateTableIfNotExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			// Depends on the create query containing the exact uppercase text "CREATE TABLE"; the
			// replacement is case-sensitive, so other casings pass through unchanged.
			return createTableQuery.Replace("CREATE TABLE", "CREATE TABLE IF NOT EXISTS");
		}

		public override string GetDropTableQuery(string name, ConnectionInformation info)
		{
			return $"drop table if exists `{name}`;";
		}

		public override bool IsTypeEquals(ETypeKind type, ETypeKind? eTypeKind, int firstLength, int secondLength)
		{
			// Base rules are checked first. The extra pairs are one-directional, e.g. Int against
			// Float matches but Float against Int does not.
			if (base.IsTypeEquals(type, eTypeKind, firstLength, secondLength))
			{
				return true;
			}
			if (eTypeKind.HasValue && (type == ETypeKind.Int && eTypeKind.Value == ETypeKind.Float ||
										type == ETypeKind.Bool && eTypeKind.Value == ETypeKind.Binary))
			{
				return true;
			}
			return false;
		}

		public override string GetCompatibleSQLType(DbType type, int length, string udtType, string specialType = null)
		{
			// A length below 1 gives TEXT, e.g. String with length 0 gives "TEXT" and length 80
			// gives "VARCHAR (80)". Decimal and Double widen to DECIMAL(28,15) when specialType is
			// "HighPrecisionType".
			switch (type)
			{
				case DbType.AnsiString:
					if (length < 1)
					{
						return "TEXT";
					}
					return $@"VARCHAR ({length})";
				case DbType.Binary:
					return "LONGBLOB";
				case DbType.Byte:
					return "SMALLINT";
				case DbType.Boolean:
					return "TINYINT(1)";
				case DbType.Currency:
					return @"DECIMAL(10,4)";
				case DbType.Date:
					return "DATE";
				case DbType.DateTime:
				case DbType.DateTime2:
					return "DATETIME";
				case DbType.Decimal:
					if (specialType == "HighPrecisionType")
					{
						return "DECIMAL(28,15)";
					}
					return @"DECIMAL(28,5)";
				case DbType.Double:
					if (specialType == "HighPrecisionType")
					{
						return "DECIMAL(28,15)";
					}
					return @"DOUBLE";
				case DbType.Guid:
					return @"VARCHAR (40)";
				case DbType.Int16:
					return "SMALLINT";
				case DbType.Int32:
					return "INTEGER";
				case DbType.Int64:
					// Int64 maps to BIGINT.
					return "BIGINT";
				case DbType.Object:
					if (string.IsNullOrEmpty(udtType))
					{
						return "LONGBLOB";
					}
					return udtType;
				case DbType.SByte:
					return "SMALLINT";
				case DbType.Single:
					return "FLOAT";
				case DbType.String:
					if (length < 1)
					{
						return "TEXT";
					}
					return $@"VARCHAR ({length})";
				case DbType.Time:
					return "TIME";
				case DbType.UInt16:
					return "Integer";
				case DbType.UInt32:
					return "Integer";
				case DbType.UInt64:
					return "BIGINT";
				case DbType.VarNumeric:
					return "BIGINT";
				case DbType.AnsiStringFixedLength:
					return @"VARCHAR (4000)";
				case DbType.StringFixedLength:
					return @"VARCHAR (500)";
				case DbType.Xml:
					return @"TEXT";
			}
			// Any DbType not listed throws instead of getting a default column type.
			throw new ArgumentOutOfRangeException("type");
		}

		#endregion
	}
}
