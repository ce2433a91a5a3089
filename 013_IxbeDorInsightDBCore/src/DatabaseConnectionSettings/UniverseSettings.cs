/*
 * Universe settings: three providers, and DateTime values are the only ones flagged by
 * IsInsertParametersIntoquery and converted to date-only text.
 */
using System;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Описывает параметры подключения к базе данных Universe
    /// </summary>
    public class UniverseSettings : BaseSqlSettings
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public UniverseSettings()
        {
            // The order here decides GetProvider's first match.
            _supportedproviderNames.Add(DBProviderInfo.UniverseODBCProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.UniverseOledbProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.DsnProviderInfo);
        }
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "Universe"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Universe; }
        }

        public override object ConvertToSQLValue(object value)
        {
            if (value is DateTime)
            {
                // The time of day is dropped: every moment within one day formats to the same
                // yyyy-MM-dd text.
                return ((DateTime)value).ToString("yyyy-MM-dd");
            }
            return value;
        }

        public override bool IsInsertParametersIntoquery(object value)
        {
            // False for every other type, null included.
            if (value is DateTime)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
