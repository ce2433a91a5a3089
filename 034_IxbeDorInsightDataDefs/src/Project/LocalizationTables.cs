using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.Project
{
    /// <summary>
    /// Translations of a project's texts (document names, captions, dimension values) into the
    /// project's custom locales. Each custom locale has a table of its own in the project's meta
    /// database (LOCALIZATION_xx_yy: TEXTKEY, the text in the default language, and TEXTVALUE,
    /// its translation); a text without a translation stays as it is.
    /// </summary>
    public class LocalizationTables
    {
        private const string TablePrefix = "LOCALIZATION";
        private const string KeyColumn = "TEXTKEY";
        private const string ValueColumn = "TEXTVALUE";
        private const int TextLength = 4000;

        private static readonly ReadOnlyDictionary<string, string> EmptyMap =
            new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

        private readonly ProjectDefinition _project;
        private readonly ConcurrentDictionary<string, ReadOnlyDictionary<string, string>> _maps =
            new ConcurrentDictionary<string, ReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private LocalizationSettings _localizationSettings;

        public LocalizationTables(ProjectDefinition project, LocalizationSettings localizationSettings)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            _project = project;
            _localizationSettings = localizationSettings ?? new LocalizationSettings();
        }

        /// <summary>
        /// Settings as the project's solution configuration holds them.
        /// </summary>
        public static LocalizationTables Create(ProjectDefinition project, IReadDocumentStorage storage)
        {
            LocalizationSettings settings = storage == null
                ? null
                : storage.LoadOrCreateDocument<SolutionConfiguration>().Configuration.LocalizationSettings;
            return new LocalizationTables(project, settings);
        }

        /// <summary>
        /// Also makes the table of every custom locale that has none yet, filled with the texts
        /// getKeys gives (asked for only when a table is made).
        /// </summary>
        public static LocalizationTables Create(ProjectDefinition project, LocalizationSettings settings, Func<List<string>> getKeys, IDbTransaction transaction)
        {
            var tables = new LocalizationTables(project, settings);
            List<string> keys = null;
            foreach (string locale in tables.LocalizationSettings.GetCustomLocales())
            {
                if (!tables.IsLocaleTableExist(locale, transaction))
                {
                    keys = keys ?? (getKeys == null ? new List<string>() : getKeys() ?? new List<string>());
                    tables.UpdateTables(locale, keys.Distinct().ToDictionary(key => key, key => key), false, transaction);
                }
            }
            return tables;
        }

        public LocalizationSettings LocalizationSettings
        {
            get { return _localizationSettings; }
        }

        /// <summary>
        /// Takes new settings; clearCache drops the translations read so far.
        /// </summary>
        public void Update(LocalizationSettings localizationSettings, bool clearCache)
        {
            _localizationSettings = localizationSettings ?? new LocalizationSettings();
            if (clearCache)
            {
                _maps.Clear();
            }
        }

        /// <summary>
        /// The supported locale that fits the given ones best (see LocalizationSettings).
        /// </summary>
        public string GetUserLocale(IEnumerable<string> locales)
        {
            return LocalizationSettings.GetUserLocale(locales);
        }

        /// <summary>
        /// The user's locale when the project supports it, else the project's default client
        /// locale.
        /// </summary>
        public string GetLocale(User user)
        {
            string userLocale = user == null || user.UserCultureInfo == null ? null : user.UserCultureInfo.Locale;
            return GetUserLocale(string.IsNullOrEmpty(userLocale) ? new string[0] : new[] { userLocale });
        }

        public bool UseLocalization(User user)
        {
            return LocalizationSettings.UseLocalization(GetLocale(user));
        }

        public ReadOnlyDictionary<string, string> GetTranslationMap(User user)
        {
            return GetTranslationMap(GetLocale(user));
        }

        /// <summary>
        /// Text → translation for the locale; empty for the default locale, an unsupported one or
        /// one without a table. Read once, then kept until UpdateTables or Update(…, true).
        /// </summary>
        public ReadOnlyDictionary<string, string> GetTranslationMap(string locale, IDbTransaction transaction = null)
        {
            if (!LocalizationSettings.UseLocalization(locale))
            {
                return EmptyMap;
            }
            return _maps.GetOrAdd(locale, key => new ReadOnlyDictionary<string, string>(ReadTable(key, transaction)));
        }

        /// <summary>
        /// The text in the user's locale.
        /// </summary>
        public string GetValue(string text, User user)
        {
            if (string.IsNullOrEmpty(text) || !UseLocalization(user))
            {
                return text;
            }
            return Translate(text, GetTranslationMap(user));
        }

        /// <summary>
        /// The translation of value in the map; value itself when it has none (or an empty one).
        /// </summary>
        public static string Translate(string value, IReadOnlyDictionary<string, string> translationMap)
        {
            string translation;
            if (value == null || translationMap == null || !translationMap.TryGetValue(value, out translation) || string.IsNullOrEmpty(translation))
            {
                return value;
            }
            return translation;
        }

        public bool IsLocaleTableExist(string locale)
        {
            return IsLocaleTableExist(locale, null);
        }

        /// <summary>
        /// Puts the texts into the table of every custom locale (made when missing); a new text's
        /// translation starts as the text itself. clearOld removes the texts not listed.
        /// </summary>
        public void UpdateTables(IEnumerable<string> keys, bool clearOld)
        {
            foreach (string locale in LocalizationSettings.GetCustomLocales())
            {
                Dictionary<string, string> current = IsLocaleTableExist(locale) ? ReadTable(locale, null) : new Dictionary<string, string>();
                var result = clearOld ? new Dictionary<string, string>() : new Dictionary<string, string>(current);
                foreach (string key in keys.Where(key => !string.IsNullOrEmpty(key)))
                {
                    string value;
                    result[key] = current.TryGetValue(key, out value) ? value : key;
                }
                UpdateTables(locale, result, true);
            }
        }

        /// <summary>
        /// Writes the translations of one locale (making its table when missing). overwrite
        /// replaces the table's content by the map; otherwise the map's entries are added or
        /// changed and the others kept.
        /// </summary>
        public void UpdateTables(string locale, Dictionary<string, string> translationMap, bool overwrite, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(locale))
            {
                throw new ArgumentNullException("locale");
            }
            ConnectionInformation connection = GetConnection();
            string tableName = GetTableName(locale);
            if (transaction != null)
            {
                WriteTable(connection, tableName, locale, translationMap, overwrite, transaction);
            }
            else
            {
                using (IDbConnection dbConnection = ConnectionManager.GetDBConnection(connection))
                {
                    ConnectionManager.OpenConnection(dbConnection, connection);
                    IDbTransaction ownTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        WriteTable(connection, tableName, locale, translationMap, overwrite, ownTransaction);
                        ownTransaction.Commit();
                    }
                    catch
                    {
                        ownTransaction.Rollback();
                        throw;
                    }
                }
            }
            ReadOnlyDictionary<string, string> removed;
            _maps.TryRemove(locale, out removed);
        }

        /// <summary>
        /// Name of a locale's table, e.g. LOCALIZATION_de_de.
        /// </summary>
        public static string GetTableName(string locale)
        {
            return StorageSchemaDefinition.GetLocalizedTranslationTableDbName(TablePrefix, locale.ToLowerInvariant());
        }

        private void WriteTable(ConnectionInformation connection, string tableName, string locale, Dictionary<string, string> translationMap, bool overwrite, IDbTransaction transaction)
        {
            Dictionary<string, string> rows;
            if (!IsLocaleTableExist(locale, transaction))
            {
                var create = new CreateTable(tableName, false);
                create.AddColumn(KeyColumn, DbType.String, TextLength, false);
                create.AddColumn(ValueColumn, DbType.String, TextLength, true);
                SQLQueryExecutor.ExecuteNonQuery(connection, create, transaction);
                rows = new Dictionary<string, string>(translationMap);
            }
            else
            {
                rows = overwrite ? new Dictionary<string, string>() : ReadTable(locale, transaction);
                foreach (var pair in translationMap)
                {
                    rows[pair.Key] = pair.Value;
                }
                SQLQueryExecutor.ExecuteNonQuery(connection, new Delete(tableName), transaction);
            }
            foreach (var pair in rows.Where(pair => !string.IsNullOrEmpty(pair.Key)))
            {
                var insert = new Insert(tableName, (string[])null);
                insert.AddColumnAndValue(KeyColumn, DbType.String, pair.Key);
                insert.AddColumnAndValue(ValueColumn, DbType.String, (object)pair.Value ?? DBNull.Value);
                SQLQueryExecutor.ExecuteNonQuery(connection, insert, transaction);
            }
        }

        private Dictionary<string, string> ReadTable(string locale, IDbTransaction transaction)
        {
            var map = new Dictionary<string, string>();
            if (!IsLocaleTableExist(locale, transaction))
            {
                return map;
            }
            ConnectionInformation connection = GetConnection();
            var select = new Select(GetTableName(locale), KeyColumn, ValueColumn);
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(connection, select, transaction))
            {
                while (reader.Read())
                {
                    if (reader.IsDBNull(0))
                    {
                        continue;
                    }
                    map[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            return map;
        }

        private bool IsLocaleTableExist(string locale, IDbTransaction transaction)
        {
            ConnectionInformation connection = GetConnection();
            return transaction == null
                ? ConnectionManager.IsTableExist(connection, GetTableName(locale))
                : ConnectionManager.IsTableExist(connection, GetTableName(locale), transaction);
        }

        private ConnectionInformation GetConnection()
        {
            if (_project.MetaConnection == null)
            {
                throw new InvalidOperationException(string.Format("Project '{0}' has no meta connection.", _project.Name));
            }
            return _project.MetaConnection;
        }
    }
}
