/*
 * MongoDB settings, reachable only through the MongoDB DSN provider; every value is flagged by
 * IsInsertParametersIntoquery, and DateTime values are turned into text, just as in
 * HadoopSettings.
 */
using System;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к базе данных MongoDB
    /// </summary>
    internal class MongoDBSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public MongoDBSettings()
        {
			_supportedproviderNames.Add(DBProviders.DBProviderInfo.MongoDBDsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "MongoDB"; }
        }
        #endregion

        #region Overrides of BaseSqlSettings

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MongoDB; }
        }

        /// <summary>
        /// True regardless of the value or its type.
        /// </summary>
        public override bool IsInsertParametersIntoquery(object value)
        {
            return true;
        }

        public override object ConvertToSQLValue(object value)
        {
            if (value is DateTime)
            {
                // Gives millisecond-precision 24-hour text, so the last millisecond of a day ends
                // in 23:59:59.999; other values, null included, come back unchanged.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            return value;
        }

        #endregion
    }
}
