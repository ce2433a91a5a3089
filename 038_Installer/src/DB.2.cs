/*
 * Opens database connections and runs SQL through whichever ADO.NET provider first connects. The
 * constructor tries the Oracle factories in order, skipping any that the dbms hint rules out, then
 * falls back to SqlClient, keeping the first one that passes Test. That choice fixes _provider and
 * the _mssql/_oracle flags for the object's lifetime. Each Table and Execute call opens and closes
 * its own connection and rewrites the SQL for the chosen dialect through PrepareQuery. If nothing
 * connects, every attempt's error is gathered into one exception with the password masked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text;


public class DB
{
    string _connectionString;
    DbProviderFactory _provider;
    bool _mssql, _oracle;

    public bool MSSQL { get { return _mssql; } }
    public bool Oracle { get { return _oracle; } }

    /// <summary>
    /// _providerNames and _providerFactories are parallel: the same index gives a factory's
    /// invariant name and its display name in error messages.
    /// </summary>
    readonly string[] _providerNames = { "Oracle ODP Managed Client", "Oracle ODP Client" };
    readonly string[] _providerFactories = { "Oracle.ManagedDataAccess.Client", "Oracle.DataAccess.Client" };
    readonly string[] _mssqlNames = { "SqlClient", "MS SQL", "MSSQL", "SQLServer", "SQL Server" };

    public DB(string connectionString, string dbms = null)
    {
        _connectionString = connectionString;
        var errors = new StringBuilder();
        for (int i = 0; i < _providerFactories.Length; i++)
        {
            var factory = _providerFactories[i];

            // The hint matches by substring, case-insensitively. "Oracle" keeps both factories,
            // while "MS SQL Server" matches neither, so both are skipped.
            if (!string.IsNullOrWhiteSpace(dbms) && factory.IndexOf(dbms, StringComparison.InvariantCultureIgnoreCase) < 0)
                continue;

            // An Initial Catalog key marks a SQL Server connection string, so Oracle factories are
            // not even tried.
            if (factory.StartsWith("Oracle") && _connectionString.IndexOf("Initial Catalog", StringComparison.InvariantCultureIgnoreCase) >= 0)
                continue;

            try
            {
                _provider = DbProviderFactories.GetFactory(factory);
                Test();
                // _oracle is set only after Test succeeds, and break keeps the first factory that
                // connects.
                _oracle = factory.StartsWith("Oracle");
                break;
            }
            catch(Exception ex)
            {
                // The failed factory is cleared so a later null check sees that nothing connected.
                _provider = null;
                errors.AppendFormat("\n{0}: {1}\n", _providerNames[i], ex.Message);
                continue;
            }
        }

        // SqlClient is tried only when no Oracle factory connected and the hint is empty or
        // contains one of _mssqlNames. "MS SQL Server" qualifies through "MS SQL", while "Oracle"
        // never does.
        if (_provider == null && (string.IsNullOrWhiteSpace(dbms) || _mssqlNames.Count(x => dbms.IndexOf(x, StringComparison.InvariantCultureIgnoreCase) >= 0) > 0))
        try
        {
            _provider = System.Data.SqlClient.SqlClientFactory.Instance;
            Test();
            _mssql = true;
        }
        catch(Exception ex)
        {
            _provider = null;
            errors.AppendFormat("\n.NET MS SQL Server Client: {0}\n", ex.Message);
        }

        if (_provider == null)
            throw new Exception(string.Format("Can't connect to \"{0}\"\n{1}", MaskPassword(connectionString), errors));
    }

    /// <summary>
    /// Masks only the first password or pwd value, with names compared case-insensitively. "User
    /// Id=a; Password=x;" becomes "User Id=a; Password=********;": the parser reports start 20 and
    /// length 1 for the value x.
    /// </summary>
    string MaskPassword(string connectionString)
    {
        var passwords = new[] { "password", "pwd" };

        int start, length, p = 0;
        string name, value;
        while (this.ReadConnectionStringParameter(connectionString, ref p, out name, out value, out start, out length))
            foreach (var x in passwords)
                if (x.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return connectionString.Substring(0, start) + "********" + connectionString.Substring(start+length);

        return connectionString;
    }

    /// <summary>
    /// Reads the next name=value pair from position onward and returns false when none is left.
    /// start and length locate the value inside the original string so the caller can splice it
    /// out. A quoted value runs to its matching quote; an unquoted one runs to the next ';' or the
    /// end of the string.
    /// </summary>
    bool ReadConnectionStringParameter(string connectionString, ref int position, out string name, out string value, out int start, out int length)
    {
        name = value = null;
        start = length = 0;

        while (name == null)
        {
            if (position >= connectionString.Length)
                return false;

            // Separators left over between pairs are skipped before a name is read.
            if (connectionString[position] == ';' || connectionString[position] == '=')
            {
                ++position;
                continue;
            }

            var i = connectionString.IndexOf('=', position);
            // Trailing text with no '=' ends the parse.
            if (i < 0)
                return false;

            name = connectionString.Substring(position, i - position).Trim();
            position = 1 + i;

            SkipWhitespace(connectionString, ref position);
            if (position >= connectionString.Length)
            { 
                value = string.Empty;
                start = connectionString.Length-1;
                length = 0;
                return true;
            }

            var quote = connectionString[position] == '\'' ? '\'' : (connectionString[position] == '"' ? '"' : ';');
            start = position + (quote == ';' ? 0 : 1);
            var e = connectionString.IndexOf(quote, start);
            // With no closing quote or ';', the value runs to the end of the string.
            length = (e < 0 ? connectionString.Length : e) - start;
            value = connectionString.Substring(start, length);
            position = e < 0 ? connectionString.Length : e + 1;

            SkipWhitespace(connectionString, ref position);
        }

        return true;
    }

    void SkipWhitespace(string connectionString, ref int position)
    {
        while (position < connectionString.Length && char.IsWhiteSpace(connectionString, position))
            ++position;
    }


    public DbParameter Parameter(string name, object value)
    {
        // The parameter comes from the chosen provider's factory, so it matches the command type
        // that Table and Execute create.
        var p = _provider.CreateParameter();
        p.ParameterName = name;
        p.Value = value;
        return p;
    }

    DbConnection Open()
    { 
        var c = _provider.CreateConnection();
        c.ConnectionString = _connectionString;
        c.Open();
        return c;
    }

    void Test()
    {
        // Opens and immediately disposes a connection. Any failure propagates to the constructor,
        // which records it and moves on.
        using(Open()) { }
    }

    string PrepareQuery(string q)
    {
        if (_mssql) q = q.Replace("from sys.dual", "");
        else q = q.Replace("with(nolock)", "");
        if (_oracle)  q = q.Replace("@p_", ":p_").Replace(" len(", " length(");
        return q;
    }

    static string QuoteIdentifier(string name)
    {
        // Doubling embedded double quotes keeps the name inside a "..." identifier; null passes
        // through.
        return name == null ? name : name.Replace("\"", "\"\"");
    }

    public bool Exists(string table)
    {
        try
        {
            // where 1=2 returns no rows, so only the table's presence is checked. Any failure,
            // including a connection error, reads as false.
            Table(string.Format("select * from \"{0}\" with(nolock) where 1=2", QuoteIdentifier(table)));
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void Truncate(string table)
    {
        Execute(string.Format("truncate table \"{0}\"", QuoteIdentifier(table)));
    }

    public int Int(string q)
    {
        var tbl = Table(q);
        // Any result other than exactly one row gives 0.
        return tbl.Rows.Count == 1 ? Convert.ToInt32(tbl.Rows[0][0]) : 0;
    }

    public DataTable Table(string q, params DbParameter[] pp)
    {
        using (var c = Open())
            using (var e = c.CreateCommand())
                try
                {
                    e.CommandText = PrepareQuery(q);

                    if (pp != null && pp.Length > 0)
                        e.Parameters.AddRange(pp);

                    using (var a = _provider.CreateDataAdapter())
                    {
                        a.SelectCommand = e;
                        var t = new DataTable();
                        a.Fill(t);
                        return t;
                    }
                }
                finally
                { 
                    // Clearing detaches the caller's DbParameter objects from this command, so the
                    // same objects can be passed to another call.
                    e.Parameters.Clear();
                }
    }

    public int Execute(string q, params DbParameter[] pp)
    {
        using (var c = Open())
            using (var e = c.CreateCommand())
                try
                {
                    // Found by reflection so no Oracle assembly is referenced. Setting BindByName
                    // makes Oracle commands match parameters by name rather than by position.
                    var bindByName = e.GetType().GetProperty("BindByName"); // Oracle specific
                    if (bindByName != null)
                        bindByName.SetValue(e, true);

                    e.CommandText = PrepareQuery(q);

                    if (pp != null && pp.Length > 0)
                        e.Parameters.AddRange(pp);

                    return e.ExecuteNonQuery();
                }
                finally
                {
                    e.Parameters.Clear();
                }
    }

    public int Execute(int timeout, string q, params DbParameter[] pp)
    {
        using (var c = Open())
            using (var e = c.CreateCommand())
                try
                {
                    var bindByName = e.GetType().GetProperty("BindByName"); // Oracle specific
                    if (bindByName != null)
                        bindByName.SetValue(e, true);

                    e.CommandText = PrepareQuery(q);
                    // CommandTimeout is in seconds.
                    e.CommandTimeout = timeout;

                    if (pp != null && pp.Length > 0)
                        e.Parameters.AddRange(pp);

                    return e.ExecuteNonQuery();
                }
                finally
                {
                    e.Parameters.Clear();
                }
    }
}
