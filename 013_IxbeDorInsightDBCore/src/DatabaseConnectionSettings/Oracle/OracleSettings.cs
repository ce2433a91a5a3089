/*
 * Generates Oracle dialect SQL and values for this settings type. Most DDL builders wrap the
 * statement in an anonymous PL/SQL block that counts matching rows in user_objects and runs the
 * statement through execute immediate only when the object does or does not exist. Names are first
 * passed through DBManager.ConvertTableName. The class also adds NOLOGGING and APPEND hints,
 * creates a per-table sequence before table creation, and reads the database name or schema from
 * the parsed connection string. It maps DbType to Oracle types, with national strings capped at
 * MaxStringLength.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.Oracle
{
	using System;
	using System.Data;
	using System.Text;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
	using IxbeDor.Insight.DBCore.SqlLayer;
	using log4net;

	public class OracleSettings : BaseSqlSettings
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(OracleSettings));

		#region Public fields

		public const string SchemaName = "Oracle";

		/// <summary>
		/// Upper bound applied to NVARCHAR2 lengths and to string length comparisons.
		/// </summary>
		public const int MaxStringLength = 2000;

		#endregion

		#region Constructors

		public OracleSettings()
		{
			_supportedproviderNames.Add(DBProviderInfo.OracleOdpProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.OracleDsnProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.OracleODBCProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.OracleOledbProviderInfo);
		}

		#endregion

		#region Interface methods

		public override EDatabaseType DatabaseType
		{
			get
			{
				return EDatabaseType.Oracle;
			}
		}

		public override string Name
		{
			get
			{
				return SchemaName;
			}
		}

		public override object ConvertValue(object value)
		{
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
			// Guids lose braces, booleans become 1 or 0 for NUMBER(1), enums become Int32, and
			// null becomes DBNull.Value. Other values pass through unchanged.
			return value ?? DBNull.Value;
		}

		public override string CreateNoLoggingOptionForTable(string createTableQuery)
		{
			// Appends NOLOGGING after the whole create statement.
			return $"{createTableQuery} NOLOGGING";
		}

		public override string RenameFieldQuery(string tableName, string fieldOldName, string fieldNewName, string type, ConnectionInformation info)
		{
			// Column names are converted with the same rule as table names and then double-quoted,
			// so the converted form must match the column's stored name exactly.
			return $"ALTER TABLE {DBManager.ConvertTableName(info, tableName)} RENAME COLUMN \"{DBManager.ConvertTableName(info, fieldOldName)}\" TO \"{DBManager.ConvertTableName(info, fieldNewName)}\"";
		}

		public override string DropTableIfExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			if (createTableQuery == null)
			{
				throw new ArgumentNullException("createTableQuery");
			}
			var transformedName = DBManager.ConvertTableName(connectionInformation, tableName);
			// The create query is embedded in a quoted literal for execute immediate, so its
			// single quotes are doubled. The existence check compares the converted name as stored
			// in user_objects.
			return $@"declare x int;
begin
	select count(*) into x  from user_objects
		where object_name = '{transformedName}';
	if(x>0) then execute immediate ('drop table ""{transformedName}""');
	end if;
execute immediate ('{createTableQuery.Replace("'", "''")}');
end;";
		}

		public override string CreateTableIfNotExistsQuery(string tableName, string createTableQuery, ConnectionInformation connectionInformation)
		{
			var transformedName = DBManager.ConvertTableName(connectionInformation, tableName);
			return $@"declare x int;
begin
	select count(*) into x  from user_objects
		where object_name = '{transformedName}';
	if(x=0) then execute immediate ('{createTableQuery.Replace("'", "''")}');
	end if;
end;";
		}

		public override string CreateNoLoggingOptionForInsert(string aInsertQuery, bool insertFromSubQuery)
		{
			string insertStatement = "insert";
			int insertStatementIndex = aInsertQuery.IndexOf(insertStatement, StringComparison.OrdinalIgnoreCase);
			if (insertStatementIndex == -1)
			{
				throw new SqlLayerException("Incorrect query string format");
			}
			insertStatementIndex = insertStatementIndex + insertStatement.Length;
			string noLoggingStatement = insertFromSubQuery ? " /*+ APPEND */" : " /*+ APPEND_VALUES */";
			return aInsertQuery.Insert(insertStatementIndex, noLoggingStatement);
		}

		public override bool CompareTableName(string newName, string name)
		{
			// Case-sensitive ordinal comparison.
			return newName.Equals(name);
		}

		public override string GetDatabaseName(ConnectionInformation information)
		{
			var parseConnectionString = DBManager.ParseConnectionString(information);
			string database;
			// The Database entry is used when present. Otherwise the User entry is returned, since
			// an Oracle schema is named after its user. With neither entry, the error is logged
			// and an InvalidOperationException is thrown.
			if (parseConnectionString.TryGetValue("Database", out database))
			{
				return database;
			}
			if (!parseConnectionString.TryGetValue("User", out database))
			{
				var exception = new StringBuilder("Can not find database name in connection string.");
				_logger.Error(exception.ToString());
				throw new InvalidOperationException("Connection information doesn`t contain database name");
			}
			return database;
		}

		public override string AddSchemaNameToTableName(string name, ConnectionInformation info)
		{
			// Prefixes the uppercased User value, e.g. user "scott" and name "T1" give "SCOTT.T1".
			// The name itself is not converted.
			return DBManager.ParseConnectionString(info)["User"].ToUpper() + "." + name;
		}

		public override string GetRenameTablequery(string name, string newName, ConnectionInformation information)
		{
			var transformedName = DBManager.ConvertTableName(information, name);
			var transformedNewName = DBManager.ConvertTableName(information, newName);
			return $@"declare x int;
begin
select count(*) into x  from user_objects where object_name = '{transformedName}';
if(x>0)
then
 execute immediate ('alter table ""{transformedName}"" rename to ""{transformedNewName}""');
end if;
end;";
		}

		public override string GetRenameIndexQuery(string name, string newName, string tableName, ConnectionInformation information)
		{
			var transformedName = DBManager.ConvertTableName(information, name);
			var transformedNewName = DBManager.ConvertTableName(information, newName);
			// Looks up the index by its converted name in user_objects before renaming.
			return $@"declare x int;
begin
select count(*) into x  from user_objects where object_name = '{transformedName}';
if(x>0)
then
 execute immediate ('alter index ""{transformedName}"" rename to ""{transformedNewName}""');
end if;
end;";
		}

		public override string GetDropTableQuery(string name, ConnectionInformation info)
		{
			var transformedName = DBManager.ConvertTableName(info, name);
			// Truncates and then drops, both inside the existence check, so a missing table is not
			// an error.
			return $"declare x int; begin select count(*) into x  from user_objects where object_name = '{transformedName}'; if(x>0) then  execute immediate ('TRUNCATE TABLE \"{transformedName}\"'); execute immediate ('drop table \"{transformedName}\"'); end if; end;";
		}

		public override string BeforeCreateTable(string table, ConnectionInformation information)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (information == null)
			{
				throw new ArgumentNullException("information");
			}
			// The sequence name is derived from the table name. The block creates the sequence,
			// starting at 1, only if no object of that name exists yet, so repeated calls are
			// harmless.
			string sequenceName = DBManager.GetOracleSequenceName(table);
			return $"declare x int; begin select count(*) into x  from user_objects where object_name = '{sequenceName}'; if(x=0) then  execute immediate ('create sequence \"{sequenceName}\" start with 1 increment by 1 nomaxvalue');  end if;  end;";
		}

		public override bool IsTypeEquals(ETypeKind type, ETypeKind? eTypeKind, int firstLength, int secondLength)
		{
			if (base.IsTypeEquals(type, eTypeKind, firstLength, secondLength))
			{
				return true;
			}
			// Beyond the base rules, Int matches Float and Bool matches Binary.
			if (eTypeKind.HasValue && (type == ETypeKind.Int && eTypeKind.Value == ETypeKind.Float ||
										type == ETypeKind.Bool && eTypeKind.Value == ETypeKind.Binary))
			{
				return true;
			}
			// A Binary with no positive length is treated as equal to Text.
			if (type == ETypeKind.Binary && firstLength <= 0 && eTypeKind.HasValue && eTypeKind.Value == ETypeKind.Text)
			{
				return true;
			}
			return false;
		}

		#endregion

		public override int CompareStringLength(int length1, int length2)
		{
			// Both lengths are capped at MaxStringLength first, so 3000 and 2500 compare equal
			// (0), while 1500 against 3000 gives a negative result.
			return Math.Min(length1, MaxStringLength).CompareTo(Math.Min(length2, MaxStringLength));
		}

		public override string GetCompatibleSQLType(DbType type, int length, string udtType, string specialType = null)
		{
			switch (type)
			{
				case DbType.AnsiString:
					if (length < 1)
					{
						return "CLOB";
					}
					return $"VARCHAR2 ({length})";
				case DbType.Binary:
					return "BLOB";
				case DbType.Byte:
					return "NUMBER(3)";
				case DbType.Boolean:
					return "NUMBER(1)";
				case DbType.Currency:
					return "NUMBER(19,4)";
				case DbType.Date:
					return "DATE";
				// Both date-time kinds map to DATE, which keeps time of day to the second; Time
				// uses TIMESTAMP.
				case DbType.DateTime:
				case DbType.DateTime2:
					return "DATE";
				case DbType.Decimal:
					if (specialType == "HighPrecisionType")
					{
						return "NUMBER(28,15)";
					}
					return "NUMBER(28,5)";
				case DbType.Double:
					if (specialType == "HighPrecisionType")
					{
						return "NUMBER(28,15)";
					}
					return "NUMBER(28,5)";
				case DbType.Guid:
					return @"VARCHAR2 (40)";
				case DbType.Int16:
					return "NUMBER(6)";
				case DbType.Int32:
					return "NUMBER (10)";
				case DbType.Int64:
					return "NUMBER (19)";
				case DbType.Object:
					if (string.IsNullOrEmpty(udtType))
					{
						return "BLOB";
					}
					// A geometry user type, matched ignoring case, maps to Oracle's spatial type.
					// Other non-empty udtType values are returned verbatim.
					if (StringComparer.InvariantCultureIgnoreCase.Equals(udtType, "geometry"))
					{
						return "MDSYS.SDO_GEOMETRY";
					}
					return udtType;
				case DbType.SByte:
					return "NUMBER(3)";
				case DbType.Single:
					return "NUMBER";
				case DbType.String:
					if (length < 1)
					{
						return "NCLOB";
					}
					// National strings are capped, e.g. length 5000 gives "NVARCHAR2 (2000)";
					// AnsiString lengths are not capped.
					return $"NVARCHAR2 ({Math.Min(length, MaxStringLength)})";
				case DbType.Time:
					return "TIMESTAMP";
				case DbType.UInt16:
					return "NUMBER(6)";
				case DbType.UInt32:
					return "NUMBER (10)";
				case DbType.UInt64:
					return "NUMBER (19)";
				case DbType.VarNumeric:
					return "NUMBER";
				case DbType.AnsiStringFixedLength:
					return $@"VARCHAR2 (4000)";
				case DbType.StringFixedLength:
					return @"NVARCHAR2 (500)";
				case DbType.Xml:
					return @"CLOB";
			}
			// Unlisted DbType values throw.
			throw new ArgumentOutOfRangeException("type");
		}

		public override bool CanOrderBy(DbType type)
		{
			// Binary columns are excluded from ordering.
			return type != DbType.Binary;
		}
	}
}
