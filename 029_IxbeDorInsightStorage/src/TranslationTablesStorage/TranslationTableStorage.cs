/*
 * Removes the database tables behind a translation table: the main table in every case, and for
 * localizable tables each per-locale table that exists for the custom locales in the solution
 * configuration.
 */
namespace IxbeDor.Insight.Storage.TranslationTablesStorage
{
    using System;

    using IxbeDor.Insight.DataBaseManager;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;

    public class TranslationTableStorage
    {
        public static void DropTables(TranslationTable tt, Guid rootId, IDocumentStorage storage)
        {
            ConnectionInformation info = storage.ConnectionInformation;
            TableUpdaterUtil.DropTable(info, tt.DBName);
            if (tt.IsLocalizable)
            {
                // The configuration is loaded or created only to learn the current custom locales.
                SolutionConfiguration solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
                LocalizationSettings localizationSettings = solutionConfiguration.Configuration.LocalizationSettings;
                foreach (string set in localizationSettings.GetCustomLocales())
                {
                    string localizedTableName = StorageSchemaDefinition.GetLocalizedTranslationTableDbName(tt.DBName, set);
                    // Existence is checked before each drop, so locales whose table was never
                    // created are skipped.
                    if (ConnectionManager.IsTableExist(info, localizedTableName))
                    {
                        DropTable drop = new DropTable(localizedTableName);
                        SQLQueryExecutor.ExecuteNonQuery(info, drop);
                    }
                }
            }
        }
    }
}
