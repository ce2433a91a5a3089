/*
 * Wraps ADO.NET access to an Oracle or SQL Server database behind one class. The constructor tries
 * the Oracle client factories and then SqlClient, and proves each one with a test connection. The
 * flags set by the chosen provider decide how PrepareQuery rewrites SQL text and which dialect the
 * schema helpers emit. Query helpers open a fresh connection for each call. Execute instead reuses
 * the connection of a transaction started with BeginTransaction and ended by Commit or Rollback,
 * and Dispose rolls back any transaction still open.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

public class DB : IDisposable {
	public const string ok2fail = "/*ok2fail*/";
	/// <summary>
	/// Display names used in error messages, matched to _providerFactories by index.
	/// </summary>
	readonly string[] _providerNames = new[] {
		"Oracle ODP Managed Client",
		"Oracle ODP Client"
	};
	readonly string[] _providerFactories = new[] {
		"Oracle.ManagedDataAccess.Client",
		"Oracle.DataAccess.Client"
	};
	/// <summary>
	/// Substrings looked for in the dbms argument to decide whether the SqlClient fallback may be
	/// tried.
	/// </summary>
	readonly string[] _mssqlNames = new[] {
		"SqlClient",
		"MS SQL",
		"MSSQL",
		"SQLServer",
		"SQL Server"
	};
	string _connectionString;
	DbProviderFactory _provider;
	bool _mssql, _oracle;
	/// <summary>
	/// Command timeout in seconds, applied to each command by SetTimeout; zero or less leaves the
	/// provider default.
	/// </summary>
	public int QueryTimeout = 300;
	DbTransaction _transaction;
	public bool MSSQL { get { return _mssql; } }
	public bool Oracle { get { return _oracle; } }
	public string DBMS {
		get {
			// Returns null only when neither flag is set; Oracle wins if both were somehow true.
			return Oracle ? "Oracle" : (MSSQL ? "MS SQL Server" : null);
		}
	}

	/// <summary>
	/// Passing 0 keeps the default QueryTimeout of 300.
	/// </summary>
	public DB(string connectionString, string dbms = null) : this(0, connectionString, dbms) { }

	public DB(int defaultQueryTimeout, string connectionString, string dbms = null, bool hasInitialCatalog = false) {
		if (defaultQueryTimeout > 0) {
			QueryTimeout = defaultQueryTimeout;
		}

		_connectionString = connectionString;

		var errors = new StringBuilder();
		for (int i = 0; i < _providerFactories.Length; i++) {
			string provider = _providerFactories[i];
			// A blank dbms tries every factory; otherwise dbms must be a substring of the
			// invariant name, so "Oracle" matches both and "Managed" only the first.
			if (string.IsNullOrWhiteSpace(dbms) || provider.IndexOf(dbms, StringComparison.InvariantCultureIgnoreCase) >= 0) {
				if (provider.StartsWith("Oracle")) {
					// A connection string naming an Initial Catalog is treated as SQL Server, so
					// the Oracle factories are skipped and SqlClient gets its turn.
					if (hasInitialCatalog || _connectionString.IndexOf("Initial Catalog", StringComparison.InvariantCultureIgnoreCase) >= 0) {
						continue;
					}
				}
				try {
					_provider = DbProviderFactories.GetFactory(provider);
					_oracle = provider.StartsWith("Oracle");
					// Test throws if the connection fails, which clears the provider in the catch
					// so the loop moves to the next factory; the first success stops the loop.
					Test();
					break;
				}
				catch (Exception x) {
					_provider = null;
					_oracle = false;
					errors.AppendFormat("\n{0}: {1}\n", _providerNames[i], x.Message);
				}
			}
		}

		if (_provider == null) {
			// The fallback runs only when dbms is blank or contains one of the SQL Server names,
			// e.g. "SQL Server Express" contains "SQL Server".
			if (string.IsNullOrWhiteSpace(dbms) || _mssqlNames.Count(x => dbms.IndexOf(x, StringComparison.InvariantCultureIgnoreCase) >= 0) > 0) {
				try {
					_provider = System.Data.SqlClient.SqlClientFactory.Instance;
					_mssql = true;
					Test();
				}
				catch (Exception x) {
					_provider = null;
					errors.AppendFormat("\n.NET MS SQL Server Client: {0}\n", x.Message);
				}
			}
		}

		if (_provider == null) {
			// The password is masked so the collected errors can be shown without exposing it.
			throw new Exception(string.Format("Can't connect to \"{0}\"\n{1}", MaskPassword(connectionString), errors));
		}
	}

	/// <summary>
	/// Walks the parameters one by one and replaces the value of the first one named password or
	/// pwd (any case) with eight asterisks, using the start and length the parser reports; later
	/// matches are left as they are.
	/// </summary>
	string MaskPassword(string connectionString) {
		int position = 0;
		string[] passParamNames = new[] { "password", "pwd" };
		string name, value;
		int start, length;
		while (ReadConnectionStringParameter(connectionString, ref position, out name, out value, out start, out length)) {
			foreach (string x in passParamNames) {
				if (x.Equals(name, StringComparison.InvariantCultureIgnoreCase)) {
					return connectionString.Substring(0, start) + "********" + connectionString.Substring(start + length);
				}
			}
		}
		return connectionString;
	}

	/// <summary>
	/// Reads one name=value pair per call and advances position past it, returning false when no
	/// pair remains. A value in single or double quotes ends at the matching quote; an unquoted
	/// value ends at the next ';'. For example, "Pwd='a;b';" gives name "Pwd" and value "a;b", not
	/// "a".
	/// </summary>
	bool ReadConnectionStringParameter(string connectionString, ref int position, out string name, out string value, out int start, out int length) {
		name = value = null;
		start = length = 0;
		while (name == null) {
			if (position >= connectionString.Length) {
				return false;
			}
			else {
				// Stray separators between pairs are stepped over.
				if (connectionString[position] == ';' || connectionString[position] == '=') {
					position += 1; // bad format or final ';'
				}
				else {
					int next = connectionString.IndexOf('=', position);
					if (next < 0) {
						return false; // bad format, no value
					}
					else {
						name = connectionString.Substring(position, next - position).Trim(); // name found, reading value
						position = next + 1;
						SkipWhitespace(connectionString, ref position);
						if (position >= connectionString.Length) {
							value = "";
							start = connectionString.Length - 1;
							length = 0;
							return true;
						}
						else {
							char quote = connectionString[position] == '\'' ? '\'' : (connectionString[position] == '"' ? '"' : ';');
							start = position + ((quote == ';') ? 0 : 1);
							int end = connectionString.IndexOf(quote, start);
							// An unterminated quote or missing ';' lets the value run to the end
							// of the string.
							length = (end < 0 ? connectionString.Length : end) - start;
							value = connectionString.Substring(start, length);
							position = end < 0 ? connectionString.Length : end + 1;
						}
					}
				}
			}
			SkipWhitespace(connectionString, ref position);
		}
		return true;
	}

	void SkipWhitespace(string connectionString, ref int position) {
		while (position < connectionString.Length && char.IsWhiteSpace(connectionString, position)) {
			position += 1;
		}
	}

	/// <summary>
	/// Doubles single quotes so the value can sit inside a SQL string literal; null stays null.
	/// </summary>
	static string Literal(string value) {
		return value == null ? null : value.Replace("'", "''");
	}

	/// <summary>
	/// The parameter comes from the chosen provider so it matches the command type it will be added
	/// to.
	/// </summary>
	public DbParameter Parameter(string name, object value) {
		DbParameter p = _provider.CreateParameter();
		p.ParameterName = name;
		p.Value = value;
		return p;
	}

	/// <summary>
	/// The caller owns the returned open connection and must dispose it.
	/// </summary>
	public DbConnection Open() {
		DbConnection c = _provider.CreateConnection();
		c.ConnectionString = _connectionString;
		c.Open();
		return c;
	}

	/// <summary>
	/// Opening proves SQL Server connectivity; for Oracle a query against dual is run as well.
	/// </summary>
	void Test() {
		using (DbConnection c = Open()) {
			if (Oracle) {
				string s = "select 1 from dual";
				using (var cmd = c.CreateCommand()) {
					cmd.CommandText = s;
					cmd.ExecuteReader();
				}
			}
			c.Close(); c.Dispose();
		}
	}

	public string PrepareQuery(string q) {
		if (_mssql) {
			q = q.Replace("from sys.dual", "");
		}
		else {
			q = q.Replace("with(nolock)", "");
		}
		if (_oracle) {
			q = q.Replace("@p_", ":p_").Replace("len(", "length(");
		}
		return q;
	}

	public long Count(string table) {
		// The with(nolock) hint is removed by PrepareQuery on Oracle.
		return Long(string.Format("select count(*) from \"{0}\" with(nolock)", table));
	}

	public void Truncate(string table) {
		Execute(string.Format("truncate table \"{0}\"", table));
	}

	public int Int(string q) {
		var t = Table(q);
		// Returns 0 unless the result has exactly one row whose first column is not null.
		return (t.Rows.Count == 1 && !t.Rows[0].IsNull(0)) ? Convert.ToInt32(t.Rows[0][0]) : 0;
	}

	public long Long(string q, params DbParameter[] pp) {
		var t = Table(q, pp);
		return (t.Rows.Count == 1 && !t.Rows[0].IsNull(0)) ? Convert.ToInt64(t.Rows[0][0]) : 0;
	}

	public DateTime DateTime(string q, params DbParameter[] pp) {
		var t = Table(q, pp);
		return (t.Rows.Count == 1 && !t.Rows[0].IsNull(0)) ? Convert.ToDateTime(t.Rows[0][0]) : default(DateTime);
	}

	/// <summary>
	/// Returns a SQL fragment, not a value; null when no dialect flag is set.
	/// </summary>
	public string Substring(string column, int from, int length) {
		if (_oracle) {
			return string.Format("SUBSTR({0}, {1}, {2})", column, from, length);
		}
		else if (_mssql) {
			return string.Format("SUBSTRING({0}, {1}, {2})", column, from, length);
		}
		return null;
	}

	public void Drop(string table, string index) {
		if (_mssql) {
			Execute(string.Format("DROP INDEX \"{1}\" ON \"{0}\"", table, index));
		}
		else if (_oracle) {
			// The table argument is not used here, as Oracle drops an index by name alone.
			Execute(string.Format("DROP INDEX \"{1}\"", table, index));
		}
	}

	public void Create(string table, string index, params string[] columns) {
		Execute(string.Format("CREATE INDEX \"{1}\" ON \"{0}\" ({2})", table, index, string.Join(",", columns.Select(x => string.Format("\"{0}\"", x)).ToArray())));
	}

	public void Rename(string tableName, string newTableName) {
		if (_mssql) {
			Execute(string.Format("sp_rename '{0}', '{1}'", Literal(tableName), Literal(newTableName)));
		}
		else if (_oracle) {
			Execute(string.Format("alter table \"{0}\" rename to \"{1}\"", tableName, newTableName));
		}
	}

	public void Rename(string tableName, string indexName, string newIndexName) {
		if (_mssql) {
			// The 'INDEX' type makes sp_rename treat the table-qualified name as an index.
			Execute(string.Format("sp_rename '[{0}].[{1}]', '{2}', 'INDEX'", Literal(tableName), Literal(indexName), Literal(newIndexName)));
		}
		else if (_oracle) {
			Execute(string.Format("alter index \"{0}\" rename to \"{1}\"", indexName, newIndexName));
		}
	}

	public bool Exists(string table) {
		if (_mssql) {
			// The name is compared exactly as given.
			return Int(string.Format("select count(*) from sys.tables where name = '{0}'", Literal(table))) > 0;
		}
		else if (_oracle) {
			return Int(string.Format("select count(*) from user_objects where object_type in ('TABLE') and object_name = '{0}'", Literal(table))) > 0;
		}
		return false;
	}

	public string[] Indexes(string table) {
		if (_mssql) {
			// int.MaxValue means every row is returned.
			return FirstN<string>(int.MaxValue, string.Format("select i.name from sys.indexes i join sys.tables t on i.object_id = t.object_id and t.name = '{0}'", Literal(table)));
		}
		else if (_oracle) {
			return FirstN<string>(int.MaxValue, string.Format("select index_name from user_indexes where table_name = '{0}'", Literal(table)));
		}
		return null;
	}

	public System.Collections.Generic.IEnumerable<DataColumn> Columns(string table) {
		using (var c = Open())
		using (var cmd = c.CreateCommand()) {
			try {
				SetTimeout(cmd);
				// The where 1=2 filter returns no rows, so FillSchema loads only the column
				// metadata.
				cmd.CommandText = PrepareQuery(string.Format("select * from \"{0}\" with(nolock) where 1=2", table));
				using (var da = _provider.CreateDataAdapter()) {
					da.SelectCommand = cmd;
					var t = new DataTable(table);
					da.FillSchema(t, SchemaType.Source);
					return t.Columns.Cast<DataColumn>();
				}
			}
			finally {
				cmd.Parameters.Clear();
			}
		}
	}

	public string[] IndexColumns(string table, string index) {
		if (_mssql) {
			return FirstN<string>(int.MaxValue, string.Format("select c.name from sys.indexes i join sys.tables t on i.object_id = t.object_id and t.name = '{0}' and i.name = '{1}' join sys.index_columns ic on ic.index_id = i.index_id and ic.object_id = t.object_id join sys.columns c on c.column_id = ic.column_id and c.object_id = t.object_id", Literal(table), Literal(index)));
		}
		else if (_oracle) {
			return FirstN<string>(int.MaxValue, string.Format("select column_name from user_ind_columns where table_name = '{0}' and index_name = '{1}'", Literal(table), Literal(index)));
		}
		return null;
	}

	/// <summary>
	/// Returns the first column of up to n rows. NULL values are skipped but still count toward n.
	/// The cast unboxes, so each value's runtime type must be exactly T.
	/// </summary>
	public T[] FirstN<T>(int n, string q, params DbParameter[] pp) {
		using (var c = Open())
		using (var cmd = c.CreateCommand()) {
			try {
				// Commands that have a BindByName property get it set so parameters bind by name
				// rather than by position; SqlCommand has none, so this is skipped there.
				var bindByName = cmd.GetType().GetProperty("BindByName");
				if (bindByName != null) bindByName.SetValue(cmd, true);

				SetTimeout(cmd);
				cmd.CommandText = PrepareQuery(q);
				if (pp != null && pp.Length > 0) cmd.Parameters.AddRange(pp);
				using (var dr = cmd.ExecuteReader()) {
					var l = new System.Collections.Generic.List<T>();
					for (int i = 0; dr.Read() && i < n; i++) {
						if (!dr.IsDBNull(0)) l.Add((T)dr.GetValue(0));
					}
					return l.ToArray();
				}
			}
			finally {
				// Detaches the parameters so the same DbParameter objects can be passed to a later
				// call.
				cmd.Parameters.Clear();
			}
		}
	}

	public DataTable Table(string q, params DbParameter[] pp) {
		using (var c = Open())
		using (var cmd = c.CreateCommand()) {
			try {
				var bindByName = cmd.GetType().GetProperty("BindByName");
				if (bindByName != null) bindByName.SetValue(cmd, true);

				SetTimeout(cmd);
				cmd.CommandText = PrepareQuery(q);
				if (pp != null && pp.Length > 0) cmd.Parameters.AddRange(pp);
				using (var da = _provider.CreateDataAdapter()) {
					da.SelectCommand = cmd;
					var t = new DataTable();
					da.Fill(t);
					return t;
				}
			}
			finally {
				cmd.Parameters.Clear();
			}
		}
	}

	/// <summary>
	/// Returns the affected row count. Inside a transaction it runs on that transaction's
	/// connection and enlists the command; otherwise it opens its own connection and disposes it
	/// afterwards.
	/// </summary>
	public int Execute(string q, params DbParameter[] pp) {
		DbConnection c = null;
		try {
			c = _transaction == null ? Open() : _transaction.Connection;
			using (var cmd = c.CreateCommand()) {
				try {
					SetTimeout(cmd);
					if (_transaction != null) {
						cmd.Transaction = _transaction;
					}
					var bindByName = cmd.GetType().GetProperty("BindByName");
					if (bindByName != null) bindByName.SetValue(cmd, true);

					cmd.CommandText = PrepareQuery(q);
					if (pp != null && pp.Length > 0) cmd.Parameters.AddRange(pp);
					return cmd.ExecuteNonQuery();
				}
				finally {
					cmd.Parameters.Clear();
				}
			}
		}
		finally {
			// The transaction's connection is left open for later Execute calls.
			if (_transaction == null && c != null) {
				c.Dispose();
			}
		}
	}

	void SetTimeout(DbCommand c) {
		if (QueryTimeout > 0) {
			c.CommandTimeout = QueryTimeout;
		}
	}

	public void BeginTransaction() {
		// Holds a dedicated connection until Commit or Rollback. Only Execute uses it; Table,
		// FirstN and Columns still open their own connections.
		_transaction = Open().BeginTransaction();
	}

	public bool InTransaction { get { return _transaction != null; } }

	public void Commit() {
		try {
			var c = _transaction.Connection;
			_transaction.Commit();
			_transaction.Dispose();
			c.Dispose();
		}
		finally {
			// The field is cleared even if Commit fails, so a new transaction can be started.
			_transaction = null;
		}
	}

	public void Rollback() {
		try {
			var c = _transaction.Connection;
			_transaction.Rollback();
			_transaction.Dispose();
			c.Dispose();
		}
		finally {
			_transaction = null;
		}
	}

	/// <summary>
	/// Errors from rolling back an unfinished transaction are swallowed so Dispose does not throw.
	/// </summary>
	public void Dispose() {
		if (InTransaction) {
			try {
				Rollback();
			}
			catch (Exception) {
			}
		}
		GC.SuppressFinalize(this);
	}

	~DB() {
		Dispose();
	}
}
