/*
 * Describes InterSystems Cache as a database type, reachable through its ODBC driver or a generic
 * DSN, with its display name and type tag; other behaviour is inherited.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// InterSystems Cache through its ODBC driver or a DSN.
    /// </summary>
    internal class InterSystemsCacheConnectionSettings : BaseSqlConnectionSettings
    {
        public InterSystemsCacheConnectionSettings()
        {
            _supportedproviderNames.Add(DBProvider.InterSystemsCacheODBCProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get { return "InterSystems Cache"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.InterSystemsCache; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            // No product-specific schema reader is used: the shared default schema serves here, as
            // it does for MS SQL Server and QuickBase, and a new instance is returned on each
            // call.
            return new DefaultDataBaseSchema();
        }
    }
}
