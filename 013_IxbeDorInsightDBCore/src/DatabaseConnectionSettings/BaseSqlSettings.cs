/*
 * Base for per-database settings. Each subclass registers the providers it accepts in its
 * constructor and overrides the name, the type and any SQL hooks it needs. GetProvider matches a
 * connection's provider name against that registered list. The virtual hooks default to passing
 * their input through, returning a fixed flag, or returning an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;
using log4net;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Summary description for BaseSqlSettings.
    /// </summary>
    /// 
    public abstract class BaseSqlSettings
    {
        /// <summary>
        /// Shared by all subclasses; written to when the database name is missing.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseSqlSettings));

        /// <summary>
        /// Основные дополнительные имена провайдеров для текущего типа БД
        /// </summary>
        protected List<DBProviderInfo> _supportedproviderNames = new List<DBProviderInfo>();

        /// <summary>
        /// Название типа базы данных
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// Тип базы данных
        /// </summary>
        public abstract EDatabaseType DatabaseType { get; }

        /// <summary>
        /// Дополнительные имена провайдеров для текущего типа БД
        /// </summary>
        public DBProviderInfo[] AllSupportedProviders
        {
            // ToArray hands back a new array, so callers cannot change the registered list through
            // it.
            get { return _supportedproviderNames.ToArray(); }
        }

        /// <summary>
        /// Вспомогательный метод для извлечения имени базы данных из строки подключения
        /// </summary>
        /// <param name="information">Информация о подключении к базе</param>
        /// <returns>Имя базы данных, указанное в строке подключения</returns>
        public virtual string GetDatabaseName(ConnectionInformation information)
        {
            string database;
            // Looks up the "Database" key in the dictionary parsed from the connection string; a
            // missing entry is logged and then turned into an InvalidOperationException.
            if (!DBManager.ParseConnectionString(information).TryGetValue("Database", out database))
            {
                StringBuilder message = new StringBuilder("Can not find database name in connection string.");
                _logger.Error(message.ToString());
                throw new InvalidOperationException("Connection information doesn`t contain database name");
            }

            return database;
        }

        public virtual string GetServerName(ConnectionInformation information)
        {
            // Default returns the whole connection string, not a parsed server part.
            return information.ConnectionString;
        }

        public DBProviderInfo GetProvider(ConnectionInformation information)
        {
            // Checks providers in registration order and returns the first whose ShortName equals
            // the connection's provider name, ignoring case; if two share a short name, the later
            // one is never returned.
            foreach (DBProviderInfo providerInfo in _supportedproviderNames)
            {
                if (providerInfo.ShortName.Equals(information.ProviderName, StringComparison.CurrentCultureIgnoreCase))
                    return providerInfo;
            }

            // No match throws rather than returning null.
            throw new Exception("Provider " + information.ProviderName + " not supported");
        }

        /// <summary>
        /// Подготавливает запрос на создание таблицы
        /// </summary>
        /// <param name="createTableQuery">
        /// Первоначальная версия запроса
        /// </param>
        /// <returns>
        /// Запрос, подготовленный к созданию таблицы без лога
        /// </returns>
        public virtual string CreateNoLoggingOptionForTable(string createTableQuery)
        {
            // Default leaves the CREATE statement unchanged.
            return createTableQuery;
        }

        /// <summary>
        /// Текст запроса на удаление таблице, если она существует
        /// </summary>
        /// <param name="tableName">
        /// Имя таблицы
        /// </param>
        /// <param name="createTableQuery">
        /// </param>
        /// <param name="connectionInformation"></param>
        /// <returns>
        /// Текст запроса на удаление
        /// </returns>
        public virtual string DropTableIfExistsQuery(string tableName, string createTableQuery,
                                                     ConnectionInformation connectionInformation)
        {
            // Query-building hooks like this one return an empty string unless a subclass
            // overrides them.
            return "";
        }

        public virtual string CreateTableIfNotExistsQuery(string tableName, string createTableQuery,
                                                          ConnectionInformation connectionInformation)
        {
            return "";
        }


	    public virtual string CreateNoLoggingOptionForInsert(string aInsertQuery, bool insertFromSubQuery)
        {
            return aInsertQuery;
        }

        public virtual object ConvertValue(object value)
        {
	        // Booleans become the integers 1 and 0, so true is stored as 1; null becomes
	        // DBNull.Value; any other value is returned as is.
	        if( value is bool @bool ) {
		        value = @bool ? 1 : 0;
	        }
	        return value ?? DBNull.Value;
        }

        public virtual bool CompareTableName(string newName, string name)
        {
            // Case-insensitive under the current culture; a null newName throws
            // NullReferenceException.
            return newName.Equals(name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Возвращает окно с расширенными параметрами подключения
        /// </summary>
        /// <returns></returns>
        public virtual IAdvancedConnectionInformationDialog GetAdvancedDialog()
        {
            return new AdvancedConnectionInformationDialog();
        }

        public virtual object ConvertToSQLValue(object value)
        {
            // Default performs no conversion; the Hadoop, MongoDB and Universe settings override
            // it for DateTime.
            return value;
        }

        public virtual bool IsInsertParametersIntoquery(object value)
        {
            // Default is false for every value.
            return false;
        }

        public virtual string AddSchemaNameToTableName(string name, ConnectionInformation info)
        {
            return name;
        }

        public virtual string RenameFieldQuery(string aTableName, string aFieldOldName, string aFieldNewName, string type, ConnectionInformation information)
        {
            return "";
        }

        public virtual string GetRenameTablequery(string oldName, string newName, ConnectionInformation informaton)
        {
            return "";
        }

        public virtual string GetRenameIndexQuery(string oldName, string newName, string tableName, ConnectionInformation informaton)
        {
            return "";
        }

        public virtual string GetDropTableQuery(string name, ConnectionInformation info)
        {
            return "";
        }

        public virtual bool CanOrderBy(DbType type)
        {
            return true;
        }

        public virtual string GetCompatibleSQLType(DbType type, int length, string udtType, string specialType = null)
        {
            return "";
        }

        public virtual string BeforeCreateTable(string table, ConnectionInformation information)
        {
            return "";
        }

        public virtual bool IsTypeEquals(ETypeKind type, ETypeKind? eTypeKind, int firstLength, int secondLength)
        {
            // Lengths are ignored here; a null eTypeKind never matches, because Equals against a
            // boxed null returns false.
            return type.Equals(eTypeKind);
        }

        public virtual string ParseTableName(string tableName, out string ownerName)
        {
            ownerName = string.Empty;
            // Splits at the first dot: "dbo.Orders" gives owner "dbo" and table "Orders", and
            // "a.b.c" gives owner "a" and table "b.c"; without a dot the owner is empty and the
            // name comes back unchanged.
            if (!String.IsNullOrEmpty(tableName) && tableName.IndexOf('.') != -1)
            {
                ownerName = tableName.Substring(0, tableName.IndexOf('.'));
                tableName = tableName.Substring(tableName.IndexOf('.') + 1);
            }
            return tableName;
        }

        public virtual int CompareStringLength(int length1, int length2)
        {
            // Negative, zero or positive as length1 is shorter than, equal to or longer than
            // length2; comparing 10 with 20 gives a negative result.
            return length1.CompareTo(length2);
        }
    }
}
