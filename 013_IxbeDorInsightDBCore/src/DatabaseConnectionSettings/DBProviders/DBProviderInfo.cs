/*
 * Defines the base for database provider descriptions and a static registry holding one shared
 * instance per provider. Each static readonly field constructs a provider. The base constructor
 * creates the registry on first use and records the instance under its runtime type name, which
 * GetProviderByTypeName later looks up. ParseConnectionstring folds driver-specific keys into
 * canonical Host, Database, App, Port, User and Password entries. Subclasses turn those entries
 * back into connection strings through ConstructConnectionString, using GetParameter and
 * GetPasswordString to read and prepare values.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
	using System.Collections.Generic;
	using IxbeDor.Insight.DBCore.Controls;

	public abstract class DBProviderInfo
    {
	    public abstract string ShortName { get; }
	    public abstract string VisualRepresentation { get; }
        public abstract string ConnectionStringTemplate { get; }
	    /// <summary>
	    /// Filled only by the base constructor. It has no initializer, so it stays null until the
	    /// first provider is built during static field initialization.
	    /// </summary>
	    private static Dictionary<string, DBProviderInfo> _providersByTypeName;

        public abstract string GetColumnTypeName(int typeIndex);
	    public abstract string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword);
        protected DBProviderInfo()
        {
	        // The provider fields below are constructed while the type is being initialized, so
	        // whichever constructor runs first creates the dictionary.
	        if (_providersByTypeName == null)
	        {
		        _providersByTypeName = new Dictionary<string, DBProviderInfo>();
			}
            // Keyed by the concrete class name, e.g. "DB2DBProviderInfo"; constructing a second
            // instance of the same class replaces the earlier entry.
            _providersByTypeName[GetType().Name] = this;
        }

        public static DBProviderInfo GetProviderByTypeName(string typeName)
        {
            DBProviderInfo provider;
            // An unknown name leaves provider at its default, so callers get null rather than an
            // exception.
            _providersByTypeName.TryGetValue(typeName, out provider);
            return provider;
        }

		protected virtual bool IsTypeChangingNeededForInsertingNullValues
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Passed to DBManager.PrepareParameterValue by GetParameter; subclasses override it to
        /// change how values are prepared for their connection strings.
        /// </summary>
        protected virtual bool UseDoubleQuotes
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// For each property the aliases are checked in a fixed order and the first present one
        /// wins. For example, {"server": "db1", "uid": "sa"} yields {"Host": "db1", "User": "sa"}.
        /// A property with no alias present is left out, and key matching follows the comparer of
        /// the dictionary passed in.
        /// </summary>
        public virtual Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            Dictionary<string, string> connectionProperties = new Dictionary<string, string>();
			// host
            if (parameters.ContainsKey("data source"))
            {
                connectionProperties.Add("Host", parameters["data source"]);
            }
            else if (parameters.ContainsKey("hostname"))
            {
                connectionProperties.Add("Host", parameters["hostname"]);
            }
            else if (parameters.ContainsKey("dbq"))
            {
                connectionProperties.Add("Host", parameters["dbq"]);
            }
            else if (parameters.ContainsKey("server"))
            {
                connectionProperties.Add("Host", parameters["server"]);
            }
            // database
            if (parameters.ContainsKey("initial catalog"))
            {
                connectionProperties.Add("Database", parameters["initial catalog"]);
            }
            else if (parameters.ContainsKey("database"))
            {
                connectionProperties.Add("Database", parameters["database"]);
            }
            else if (parameters.ContainsKey("location"))
            {
                connectionProperties.Add("Database", parameters["location"]);
            }
            else if (parameters.ContainsKey("db"))
            {
                connectionProperties.Add("Database", parameters["db"]);
            }
            // application name
			if(parameters.ContainsKey("app"))
			{
				connectionProperties.Add("App", parameters["app"]);
			}
            // port
            if (parameters.ContainsKey("port"))
            {
                connectionProperties.Add("Port", parameters["port"]);
            }
            // user
            if (parameters.ContainsKey("user id"))
            {
                connectionProperties.Add("User", parameters["user id"]);
            }
            else if (parameters.ContainsKey("user"))
            {
                connectionProperties.Add("User", parameters["user"]);
            }
            else if (parameters.ContainsKey("uid"))
            {
                connectionProperties.Add("User", parameters["uid"]);
            }
            // password
            if (parameters.ContainsKey("password"))
            {
                connectionProperties.Add("Password", parameters["password"]);
            }
            else if (parameters.ContainsKey("jet oledb:database password"))
            {
                connectionProperties.Add("Password", parameters["jet oledb:database password"]);
            }
            else if (parameters.ContainsKey("pwd"))
            {
                connectionProperties.Add("Password", parameters["pwd"]);
            }

            return connectionProperties;
        }

        /// <summary>
        /// Rebuilds the connection string with Database set to empty, giving a connection string
        /// that names no particular database.
        /// </summary>
        public virtual string GetMasterConnectionString(ConnectionInformation information)
        {
            var connectionString = DBManager.ParseConnectionString(information);
            connectionString["Database"] = "";
            return DBManager.ConstructConnectionString(information, connectionString);
        }

        public virtual string GetParamString(string parameterName)
        {
            // The parameter name is ignored and a positional placeholder is returned; overrides
            // may return another form.
            return "?";
        }

        public override string ToString()
        {
            return VisualRepresentation;
        }

        /// <summary>
        /// Equality depends only on the concrete class, not on any field value.
        /// </summary>
        public override bool Equals(object obj)
        {
			if (obj == null)
			{
				return false;
			}
            return GetType() == obj.GetType();
        }

        public override int GetHashCode()
        {
            // Falls back to the object hash only when ShortName is null.
            if (ShortName != null)
            {
                return ShortName.GetHashCode();
            }
            return base.GetHashCode();
        }

		/// <summary>
		/// Each call returns a new control instance.
		/// </summary>
		public virtual IConnectionStringRepresentation GetConnectionStringEditorControl()
		{
			return new BaseConnectionControl();
		}

	    /// <summary>
	    /// Convenience overload that always shows the real password.
	    /// </summary>
	    public string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments)
	    {
		    return ConstructConnectionString(parameters, arguments, false);
	    }

	    /// <summary>
	    /// With hidePassword set, the value is still looked up but is replaced by eight asterisks,
	    /// so the masked text does not depend on the real password's length.
	    /// </summary>
	    protected string GetPasswordString(Dictionary<string, string> parameters, bool hidePassword)
	    {
			string password = GetParameter(parameters, "Password");
			if (hidePassword)
			{
				password = new string('*', 8);
			}
		    return password;
	    }

	    /// <summary>
	    /// A missing key yields an empty string rather than an exception. Present values go through
	    /// DBManager.PrepareParameterValue with this provider's UseDoubleQuotes setting.
	    /// </summary>
	    protected string GetParameter(Dictionary<string, string> parameters, string s)
	    {
		    if (parameters.ContainsKey(s))
		    {
			    return DBManager.PrepareParameterValue(parameters[s], UseDoubleQuotes);
		    }
		    return string.Empty;
	    }

        /// <summary>
        /// Each field builds one provider at type initialization and, through the base constructor,
        /// registers it in _providersByTypeName under its class name.
        /// </summary>
        public static readonly DBProviderInfo ODBCProviderInfo = new ODBCDBProviderInfo();
		public static readonly DBProviderInfo OleDBProviderInfo = new OleDBDBProviderInfo();
		public static readonly DBProviderInfo DsnProviderInfo = new DsnDBProviderInfo();
		public static readonly DBProviderInfo MsSqlProviderInfo = new MsSqlDBProviderInfo();
        public static readonly DBProviderInfo MsSqlODBCProviderInfo = new MsSqlODBCDBProviderInfo();
		public static readonly DBProviderInfo MsSqlOledbProviderInfo = new MsSqlOleDBDBProviderInfo();
        public static readonly DBProviderInfo OracleOdpProviderInfo = new OdpDBProviderInfo();
		public static readonly DBProviderInfo OracleODBCProviderInfo = new OracleODBCDBProviderInfo();
		public static readonly DBProviderInfo OracleOledbProviderInfo = new OracleOleDBDBProviderInfo();
		public static readonly DBProviderInfo OracleDsnProviderInfo = new OracleDsnDBProviderInfo();
		public static readonly DBProviderInfo MySqlODBCProviderInfo = new MySqlODBCDBProviderInfo();
		public static readonly DBProviderInfo MySqlDBProviderInfo = new MySqlDBProviderInfo();
		public static readonly DBProviderInfo ExcelODBCProviderInfo = new ExcelODBCDBProviderInfo();
		public static readonly DBProviderInfo ExcelOledbProviderInfo = new ExcelOleDBDBProviderInfo();
		public static readonly DBProviderInfo Excel2007OledbProviderInfo = new Excel2007OleDBDBProviderInfo();
		public static readonly DBProviderInfo Excel2007ODBCProviderInfo = new Excel2007ODBCDBProviderInfo();
		public static readonly DBProviderInfo AccessODBCProviderInfo = new AccessODBCDBProviderInfo();
		public static readonly DBProviderInfo AccessOleDBProviderInfo = new AccessOledbDBProviderInfo();
		public static readonly DBProviderInfo Access2007OleDBProviderInfo = new Access2007OledbDBProviderInfo();
		public static readonly DBProviderInfo DB2ODBCProviderInfo = new DB2ODBCDBProviderInfo();
		public static readonly DBProviderInfo DB2OledbProviderInfo = new DB2OledbDBProviderInfo();
		public static readonly DBProviderInfo DB2DsnProviderInfo = new DB2DsnDBProviderInfo();
		public static readonly DBProviderInfo DB2NetProviderInfo = new DB2DBProviderInfo();
		public static readonly DBProviderInfo UniverseODBCProviderInfo = new UniverseODBCDBProviderInfo();
		public static readonly DBProviderInfo UniverseOledbProviderInfo = new UniverseOledbDBProviderInfo();
        public static readonly DBProviderInfo InterSystemsCacheODBCProviderInfo = new InterSystemsCacheODBCDBProviderInfo();
        public static readonly DBProviderInfo InterSystemsCacheDBProviderInfo = new InterSystemsCacheDBProviderInfo();
        public static readonly DBProviderInfo HadoopDsnProviderInfo = new HadoopDsnDBProviderInfo();
        public static readonly DBProviderInfo MongoDBDsnProviderInfo = new MongoDBDsnDBProviderInfo();
        public static readonly DBProviderInfo SapOlapProviderInfo = new SapOlapProviderInfo();
    }
}
