/*
 * Static front for the DBMS-specific SQL settings. The static constructor registers one settings
 * object per engine in a case-insensitive dictionary keyed by each object's Name. Lookups by name
 * fall back to the entry named OtherDatabase, and most public methods resolve the settings, or
 * their provider, for a connection and forward the call unchanged. Connection strings make a round
 * trip: ParseConnectionString reduces a string to common keys through the provider, and
 * ConstructConnectionString rebuilds one from those keys through the provider's format template.
 * PrepareParameterValue and GetParameterWithoutQuotes add and remove quotes around values that
 * hold ';'. Oracle names are shortened with a hash suffix, a connection is written to and read
 * back from one XML element with its secrets passed through CryptoManager, and query templates are
 * loaded once per DBMS name and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MsSQL;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MySQL;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.Oracle;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Entry point to the per-DBMS settings: finds the settings of a connection by its DBMS name and
    /// hands the SQL dialect questions (names, types, DDL texts, connection strings) on to them.
    /// </summary>
    public sealed class DBManager
    {
        /// <summary>
        /// DBMS name of connections whose type is not one of the known ones.
        /// </summary>
        public const string OtherDatabase = "Others...";

        /// <summary>
        /// Used when the caller passes no element name. The reader never checks it, so any element
        /// name other than the cloud one is read back as a plain connection.
        /// </summary>
        private const string DefaultElementName = "ConnectionInfo";
        /// <summary>
        /// CreateConnInfoFromXML picks the cloud branch by an exact, case-sensitive comparison with
        /// this name.
        /// </summary>
        private const string CloudElementName = "CloudConnectionInfo";
        /// <summary>
        /// Longest name ShortenOracleName leaves untouched; longer names are cut to exactly this
        /// length.
        /// </summary>
        private const int OracleMaxNameLength = 30;

        /// <summary>
        /// Keys ignore case, so 'Oracle' and 'ORACLE' share one cached template; entries are added
        /// only through GetQueryTemplate.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ExternalQueryTemplate> QueryTemplates =
            new ConcurrentDictionary<string, ExternalQueryTemplate>(StringComparer.OrdinalIgnoreCase);

        static DBManager()
        {
            // Must be created before the AddSettings calls, which read and write it; the comparer
            // makes every later lookup by DBMS name ignore case.
            Settings = new Dictionary<string, BaseSqlSettings>(StringComparer.OrdinalIgnoreCase);
            // Registration order matters only for duplicate names: AddSettings keeps the first
            // object with a given Name and drops later ones.
            AddSettings(new MsSQLSettings());
            AddSettings(new OracleSettings());
            AddSettings(new MySql5Settings());
            AddSettings(new MySql4Settings());
            AddSettings(new ExcelSettings());
            AddSettings(new Excel2007Settings());
            AddSettings(new AccessSettings());
            AddSettings(new Access2007Settings());
            AddSettings(new DB2Settings());
            AddSettings(new DB2As400Settings());
            AddSettings(new SyBaseSettings());
            AddSettings(new UniverseSettings());
            AddSettings(new QuickBaseSettings());
            AddSettings(new WSSettings());
            AddSettings(new OLAPSettings());
            AddSettings(new InterSystemsCacheSettings());
            AddSettings(new HadoopSettings());
            AddSettings(new MongoDBSettings());
            AddSettings(new SapBwSettings());
            AddSettings(new UnknownDBSettings());
            // Created after every settings object is registered, so code reaching the singleton
            // finds Settings filled.
            Instance = new DBManager();
        }

        private DBManager()
        {
        }

        public static DBManager Instance { get; }

        /// <summary>
        /// Settings of every known DBMS by name, ignoring case.
        /// </summary>
        public static IDictionary<string, BaseSqlSettings> Settings { get; }

        /// <summary>
        /// Lets Oracle queries use the features of Oracle 10 and later.
        /// </summary>
        public static bool UseOracle10Features { get; set; }

        private static void AddSettings(BaseSqlSettings settings)
        {
            // A duplicate Name is skipped rather than replacing the earlier entry, so Add never
            // throws here for a repeated name.
            if (!Settings.ContainsKey(settings.Name))
            {
                Settings.Add(settings.Name, settings);
            }
        }

        /// <summary>
        /// Settings of the named DBMS; an unknown or empty name gives the settings of
        /// <see cref="OtherDatabase"/>.
        /// </summary>
        public BaseSqlSettings GetSettings(string databaseTypeName)
        {
            return GetSqlSettings(databaseTypeName);
        }

        internal static BaseSqlSettings GetSqlSettings(string databaseTypeName)
        {
            BaseSqlSettings settings;
            // Null is tested first because Dictionary.TryGetValue throws on a null key; null,
            // empty and unregistered names all reach the fallback.
            if (databaseTypeName != null && Settings.TryGetValue(databaseTypeName, out settings))
            {
                return settings;
            }
            // Requires a registered settings object whose Name is OtherDatabase; without one this
            // indexer throws KeyNotFoundException instead of falling back.
            return Settings[OtherDatabase];
        }

        private static BaseSqlSettings GetSqlSettings(ConnectionInformation information)
        {
            if (information == null)
            {
                // Public methods that take a ConnectionInformation and go through this overload or
                // GetProvider throw here on null instead of falling back to OtherDatabase.
                throw new ArgumentNullException(nameof(information));
            }
            return GetSqlSettings(information.DatabaseTypeName);
        }

        public static EDatabaseType GetDatabaseType(string databaseTypeName)
        {
            BaseSqlSettings settings;
            // Unlike GetSqlSettings, a null or unknown name gives Unknown_Database, not the type
            // reported by the OtherDatabase settings.
            return databaseTypeName != null && Settings.TryGetValue(databaseTypeName, out settings)
                ? settings.DatabaseType
                : EDatabaseType.Unknown_Database;
        }

        /// <summary>
        /// Query template of the named DBMS, read once from the query templates file.
        /// </summary>
        public static ExternalQueryTemplate GetQueryTemplate(string dbmsName)
        {
            // Null is cached under the empty-string key. When threads race on a new name, GetOrAdd
            // may run the loader more than once, but only one template is stored and returned to
            // all callers; DbmsName takes the casing of the call that won.
            return QueryTemplates.GetOrAdd(dbmsName ?? string.Empty, name =>
            {
                var template = new ExternalQueryTemplateLoader(name).ExternalQueryTemplate;
                template.DbmsName = name;
                return template;
            });
        }

        public static DBProviderInfo GetProvider(ConnectionInformation information)
        {
            return GetSqlSettings(information).GetProvider(information);
        }

        #region Connection strings

        /// <summary>
        /// Splits the connection string into the common keys Host, Database, App, Port, User and
        /// Password as the connection's provider names them. Keys are compared ignoring case.
        /// </summary>
        public static Dictionary<string, string> ParseConnectionString(ConnectionInformation information)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }

            // A null connection string parses as empty and yields no keys; the builder splits the
            // key=value pairs on ';'.
            var builder = new DbConnectionStringBuilder { ConnectionString = information.ConnectionString ?? string.Empty };
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in builder.Keys)
            {
                // Keys are lowercased for the provider's lookup, and values holding ';' are quoted
                // again with single quotes, e.g. a;b becomes 'a;b'.
                parameters[key.ToLowerInvariant()] = PrepareParameterValue(Convert.ToString(builder[key]), false);
            }

            // The provider maps the raw keys onto the common ones; its result is copied so callers
            // always get a case-insensitive dictionary.
            var result = GetProvider(information).ParseConnectionstring(parameters);
            return new Dictionary<string, string>(result, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Builds the connection string from the common keys through the provider's template and
        /// appends the connection's additional options.
        /// </summary>
        public static string ConstructConnectionString(ConnectionInformation information, Dictionary<string, string> parameters, bool hidePassword = false)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var arguments = new List<string>();
            // The provider appends arguments in the order of its {n} placeholders and returns the
            // composite format string; hidePassword is handed on for the password argument.
            var template = GetProvider(information).ConstructConnectionString(parameters, arguments, hidePassword);
            var result = string.Format(template, arguments.ToArray());

            // 'Data Source=x' plus 'Timeout=5' gives 'Data Source=x;Timeout=5'; a result already
            // ending in ';' gets no extra separator, and options that are only whitespace add
            // nothing.
            var additional = information.AdditionalString?.Trim();
            if (!string.IsNullOrEmpty(additional))
            {
                if (result.Length > 0 && !result.EndsWith(";", StringComparison.Ordinal))
                {
                    result += ";";
                }
                result += additional;
            }
            return result;
        }

        /// <summary>
        /// A value holding ';' is quoted so it stays one value inside a connection string; quotes
        /// inside it are doubled. Values already quoted are kept.
        /// </summary>
        public static string PrepareParameterValue(string value, bool useDoubleQuotes)
        {
            // Null, empty and ';'-free values are returned as they are, even when they hold
            // quotes.
            if (string.IsNullOrEmpty(value) || value.IndexOf(';') == -1)
            {
                return value;
            }

            var quote = useDoubleQuotes ? '"' : '\'';
            // A value already wrapped in matching quotes of either kind is kept whatever
            // useDoubleQuotes asks for, so preparing a value twice changes nothing.
            if (value.Length > 1 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
            {
                return value;
            }
            // Inner quote characters are doubled: it's;x with single quotes becomes 'it''s;x'.
            return quote + value.Replace(quote.ToString(), new string(quote, 2)) + quote;
        }

        /// <summary>
        /// A common connection parameter (e.g. "Host") without the quotes PrepareParameterValue
        /// may have put around it; null when the parameter is missing.
        /// </summary>
        public static string GetParameterWithoutQuotes(ConnectionInformation information, string name)
        {
            string value;
            // Reparses the whole connection string on each call. A missing parameter leaves value
            // null, and an empty one comes back empty.
            if (!ParseConnectionString(information).TryGetValue(name, out value) || string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length > 1 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
            {
                var quote = value[0].ToString();
                // Reverses PrepareParameterValue: 'it''s;x' gives it's;x. Only the character that
                // wraps the value is undoubled.
                return value.Substring(1, value.Length - 2).Replace(quote + quote, quote);
            }
            return value;
        }

        /// <summary>
        /// Name of the database (schema) the connection works in.
        /// </summary>
        public static string GetBaseName(ConnectionInformation information)
        {
            return GetSqlSettings(information).GetDatabaseName(information);
        }

        #endregion

        #region Names

        /// <summary>
        /// Name a table or index gets in the database: Oracle names longer than 30 characters are
        /// shortened (with a hash of the full name kept at the end), other names stay as given.
        /// </summary>
        public static string ConvertTableName(ConnectionInformation information, string name)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }
            // Only the connection's DatabaseType decides. A null name passes through
            // ShortenOracleName unchanged.
            return information.DatabaseType == EDatabaseType.Oracle ? ShortenOracleName(name) : name;
        }

        public static string ConvertColumnName(ConnectionInformation information, string name)
        {
            // Columns follow the same 30-character rule as tables.
            return ConvertTableName(information, name);
        }

        /// <summary>
        /// Oracle sequence that feeds the auto-increment column of the table.
        /// </summary>
        public static string GetOracleSequenceName(string tableName)
        {
            // The limit applies to the prefixed name, so table names of up to 26 characters keep
            // their sequence name whole. This shortens whatever the connection's engine is.
            return ShortenOracleName("SEQ_" + tableName);
        }

        public static string ParseTableName(ConnectionInformation information, string tableName, out string ownerName)
        {
            return GetSqlSettings(information).ParseTableName(tableName, out ownerName);
        }

        private static string ShortenOracleName(string name)
        {
            if (name == null || name.Length <= OracleMaxNameLength)
            {
                return name;
            }

            // Xor and multiply over every UTF-16 char, keeping 32 bits. The same full name always
            // gets the same suffix, and long names that share their first 21 characters usually
            // still differ.
            uint hash = 2166136261;
            foreach (var c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            var suffix = hash.ToString("X8");
            // X8 always gives eight hex digits, so 30 - 8 - 1 = 21 characters are kept; a
            // 35-character name becomes its first 21 characters, '_' and the digits, 30 in all.
            return name.Substring(0, OracleMaxNameLength - suffix.Length - 1) + "_" + suffix;
        }

        #endregion

        #region Dialect

        public static string GetCompatibleSQLType(DbType type, int length, string udtType, string databaseTypeName, string specialType = null)
        {
            // Takes a DBMS name rather than a connection, so a null or unknown name uses the
            // OtherDatabase settings instead of throwing.
            return GetSqlSettings(databaseTypeName).GetCompatibleSQLType(type, length, udtType, specialType);
        }

        public static bool CanOrderBy(ConnectionInformation information, DbType type)
        {
            // This method and the forwarding methods after it throw ArgumentNullException for a
            // null connection before any dialect code runs.
            return GetSqlSettings(information).CanOrderBy(type);
        }

        public static object ConvertValue(object value, ConnectionInformation information)
        {
            return GetSqlSettings(information).ConvertValue(value);
        }

        public static object ConvertToSQLValue(ConnectionInformation information, object value)
        {
            return GetSqlSettings(information).ConvertToSQLValue(value);
        }

        public static bool IsInsertParametersIntoquery(ConnectionInformation information, object value)
        {
            return GetSqlSettings(information).IsInsertParametersIntoquery(value);
        }

        /// <summary>
        /// Named parameters (e.g. "@p") may be used twice in one command; positional "?" ones
        /// may not.
        /// </summary>
        public static bool CanAddParameterWithDublicateName(ConnectionInformation information)
        {
            // Probes the provider with the name 'p'. A result such as '@p' counts as named; only
            // an exact '?' counts as positional.
            return GetProvider(information).GetParamString("p") != "?";
        }

        public static string BeforeCreateTable(string tableName, ConnectionInformation information)
        {
            return GetSqlSettings(information).BeforeCreateTable(tableName, information);
        }

        public static string CreateNoLoggingOptionForTable(ConnectionInformation information, string createTableQuery)
        {
            return GetSqlSettings(information).CreateNoLoggingOptionForTable(createTableQuery);
        }

        public static string CreateNoLoggingOptionForInsert(ConnectionInformation information, string insertQuery, bool insertFromSubQuery)
        {
            return GetSqlSettings(information).CreateNoLoggingOptionForInsert(insertQuery, insertFromSubQuery);
        }

        public static string DropTableIfExistsQuery(ConnectionInformation information, string tableName, string createTableQuery)
        {
            return GetSqlSettings(information).DropTableIfExistsQuery(tableName, createTableQuery, information);
        }

        public static string CreateTableIfNotExistsQuery(ConnectionInformation information, string tableName, string createTableQuery)
        {
            return GetSqlSettings(information).CreateTableIfNotExistsQuery(tableName, createTableQuery, information);
        }

        public static string GetDropTableQuery(string tableName, ConnectionInformation information)
        {
            return GetSqlSettings(information).GetDropTableQuery(tableName, information);
        }

        public static string GetRenameTablequery(string oldName, string newName, ConnectionInformation information)
        {
            return GetSqlSettings(information).GetRenameTablequery(oldName, newName, information);
        }

        public static string GetRenameIndexQuery(string oldName, string newName, string tableName, ConnectionInformation information)
        {
            return GetSqlSettings(information).GetRenameIndexQuery(oldName, newName, tableName, information);
        }

        public static string RenameFieldQuery(ConnectionInformation information, string tableName, string oldName, string newName, string type)
        {
            return GetSqlSettings(information).RenameFieldQuery(tableName, oldName, newName, type, information);
        }

        #endregion

        #region XML

        /// <summary>
        /// One element holding the connection as attributes: dbName, providerName (the form
        /// SchedulerConsole takes on its command line), the encrypted connectionString and
        /// UseProxy. A cloud connection is written as a CloudConnectionInfo element.
        /// </summary>
        public static string GetXmlFromConnectionInformation(ConnectionInformation information, string elementName = DefaultElementName)
        {
            if (information == null)
            {
                // A null connection yields an empty string rather than an exception.
                return string.Empty;
            }

            var builder = new StringBuilder();
            // Fragment conformance with no declaration yields just the element, ready to embed in
            // a larger document.
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                var cloud = information as CloudConnectionInformation;
                if (cloud != null)
                {
                    // The elementName argument is ignored here; the fixed cloud name is what the
                    // reader matches.
                    writer.WriteStartElement(CloudElementName);
                    writer.WriteAttributeString("UserName", cloud.UserName ?? string.Empty);
                    // Only the password is encrypted; the user name and project id are written as
                    // plain text.
                    writer.WriteAttributeString("Password", CryptoManager.Crypt(cloud.Password));
                    writer.WriteAttributeString("ProjectId", cloud.ProjectID.ToString());
                }
                else
                {
                    writer.WriteStartElement(elementName ?? DefaultElementName);
                    writer.WriteAttributeString("dbName", information.DatabaseTypeName ?? string.Empty);
                    writer.WriteAttributeString("providerName", information.ProviderName ?? string.Empty);
                    writer.WriteAttributeString("connectionString", CryptoManager.Crypt(information.ConnectionString));
                    // Lowercase 'true' or 'false' is what bool.TryParse reads back in
                    // CreateConnInfoFromXML.
                    writer.WriteAttributeString("UseProxy", information.UseProxy ? "true" : "false");
                }
                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        public static ConnectionInformation CreateConnInfoFromXML(string xml, string application = null)
        {
            if (string.IsNullOrEmpty(xml))
            {
                // Null or empty text gives null, whereas the element overload throws on a null
                // element.
                return null;
            }

            var document = new XmlDocument { XmlResolver = null };
            // DTDs are prohibited and no resolver is set, so text with a DOCTYPE makes Load throw
            // an XmlException, as malformed text does.
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                document.Load(reader);
            }
            // Only the root element is read.
            return CreateConnInfoFromXML(document.DocumentElement, application);
        }

        /// <summary>
        /// Reads an element written by GetXmlFromConnectionInformation. The application name is
        /// given to cloud connections.
        /// </summary>
        public static ConnectionInformation CreateConnInfoFromXML(XmlElement node, string application = null)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (node.Name == CloudElementName)
            {
                Guid projectId;
                // A missing or malformed ProjectId leaves projectId as Guid.Empty instead of
                // failing.
                Guid.TryParse(node.GetAttribute("ProjectId"), out projectId);
                return new CloudConnectionInformation(node.GetAttribute("UserName"),
                    CryptoManager.Decrypt(node.GetAttribute("Password")), projectId, "Data DB", application, null);
            }

            // GetAttribute returns an empty string for an absent attribute, so a bare element
            // still yields a connection with empty fields.
            var information = new ConnectionInformation(node.GetAttribute("dbName"),
                node.GetAttribute("providerName"),
                CryptoManager.Decrypt(node.GetAttribute("connectionString")));
            bool useProxy;
            // UseProxy is set only when the attribute parses; otherwise the connection keeps the
            // value its constructor gave.
            if (bool.TryParse(node.GetAttribute("UseProxy"), out useProxy))
            {
                information.UseProxy = useProxy;
            }
            return information;
        }

        #endregion
    }
}
