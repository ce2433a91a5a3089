/*
 * Describes MongoDB as a database type reachable only through the MongoDB DSN provider, with its
 * display name, type tag and the MongoDB schema reader; other behaviour is inherited.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// MongoDB through a DSN.
    /// </summary>
    internal class MongoDBConnectionSettings : BaseSqlConnectionSettings
    {
        public MongoDBConnectionSettings()
        {
            // This is the only provider registered, so there is no driver choice for MongoDB.
            _supportedproviderNames.Add(DBProvider.MongoDBDSNProvider);
        }

        public override string Name
        {
            get { return "MongoDB"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MongoDB; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new MongoDBSchema();
        }
    }
}
