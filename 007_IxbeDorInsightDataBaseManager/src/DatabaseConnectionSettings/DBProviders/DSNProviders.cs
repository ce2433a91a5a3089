/*
 * Adds DSN provider variants whose distinct type names give each its own registry entry. The
 * Oracle variant switches null values to string parameters on insert, and the DB2 variant's
 * template adds a UID key.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class OracleDSN_DBProvider : DSN_DBProvider
    {
        protected override bool IsTypeChangingNeededForInsertingNullValues
        {
            get { return true; }
        }
    }

    class DB2DSN_DBProvider : DSN_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get { return "DSN=;UID=;PWD=;"; }
        }
    }

    class HadoopDSN_DBProvider : DSN_DBProvider
    {
    }

    class MongoDBDSN_DBProvider : DSN_DBProvider
    {
    }
}
