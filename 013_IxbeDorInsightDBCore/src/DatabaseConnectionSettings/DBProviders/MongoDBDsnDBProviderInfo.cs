/*
 * A data-source provider that takes all of its behavior from the DSN base without change.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class MongoDBDsnDBProviderInfo :DsnDBProviderInfo
    {
    }
}
