using System;
using System.Globalization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Fixed facts of the product's storage schema: default string length, the range of the dates
    /// table, table and column names the product itself uses (generated names must avoid them),
    /// and how derived table and index names are formed.
    /// </summary>
    public static class StorageSchemaDefinition
    {
        /// <summary>
        /// Length of string columns whose length is not given.
        /// </summary>
        public const int MaxStringLength = 255;

        /// <summary>
        /// First day of the dates table; times of day are stored on this day.
        /// </summary>
        public static readonly DateTime DatesTimesFirstDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Last day of the dates table.
        /// </summary>
        public static readonly DateTime DatesLastDate = new DateTime(2079, 6, 6);

        /// <summary>
        /// Tables every project data (deploy) database holds.
        /// </summary>
        public static readonly string[] Predefined_Deploy_TableNames =
        {
            "INSIGHTTTABLES", "DatabaseInformation", "TblLock", "HistoryDate", "ProcessingMetadata",
            "ProfilerSessions", "ProfilerQueries", "InsightCalculatedCalendar", "InsightCalculatedCalendarRow",
            "InsightDataLoadTables", "ProjectIndex", "RModels"
        };

        /// <summary>
        /// Tables every project metadata (repository) database holds.
        /// </summary>
        public static readonly string[] Predefined_Repository_TableNames =
        {
            "INSIGHTTTABLES", "DatabaseInformation", "TblLock", "TBLDOCUMENT", "TBLDOCUMENTREFERENCES",
            "TBLDOCUMENTATTRIBUTES"
        };

        /// <summary>
        /// Columns the product adds to metric result tables.
        /// </summary>
        public static readonly string[] Predefined_Column_Names_For_KPIResults = { "__Result", "__Weight", "__BatchId" };

        /// <summary>
        /// Columns the product adds to record tables.
        /// </summary>
        public static readonly string[] Predefined_Column_Names_For_Record = { "__BatchId", "__IsValidValue" };

        /// <summary>
        /// Columns the product adds to translation (dimension) tables.
        /// </summary>
        public static readonly string[] Predefined_Column_Names_For_Dimensions = { "__BatchId", "__IsValidValue" };

        /// <summary>
        /// Columns the product adds to process tables.
        /// </summary>
        public static readonly string[] Predefined_Column_Names_For_Process = { "__BatchId", "StepIndex" };

        /// <summary>
        /// A new table name that no other table has: "T" and 29 hex digits of a new Guid, which
        /// fits every supported database.
        /// </summary>
        public static string GetGuidTableName()
        {
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 29);
        }

        /// <summary>
        /// Name of the key index of a table.
        /// </summary>
        public static string GetKeyName(string tableName)
        {
            return "PK_" + tableName;
        }

        /// <summary>
        /// Name of an index of a table.
        /// </summary>
        public static string GetKeyName(string indexName, string tableName)
        {
            return "IX_" + tableName + "_" + indexName;
        }

        /// <summary>
        /// Table that holds the translations of a translation table for one locale, e.g.
        /// "Countries" and "de-DE" give "Countries_de_DE".
        /// </summary>
        public static string GetLocalizedTranslationTableDbName(string tableDbName, string locale)
        {
            if (string.IsNullOrEmpty(locale))
            {
                return tableDbName;
            }
            return tableDbName + "_" + locale.Replace('-', '_').ToString(CultureInfo.InvariantCulture);
        }
    }
}
