/*
 * Settings for the Access database type. It offers the ODBC provider and the Access 2007 OLE DB
 * provider and reads schemas with the default schema reader. Database creation and dropping keep
 * the base behaviour, which throws NotSupportedException.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// Microsoft Access files through ODBC or the Access 2007 OLE DB provider.
    /// </summary>
    internal class AccessConnectionSettings : BaseSqlConnectionSettings
    {
        public AccessConnectionSettings()
        {
            // The order of these Add calls is the order in which the providers are listed and
            // searched.
            _supportedproviderNames.Add(DBProvider.AccessODBCProvider);
            _supportedproviderNames.Add(DBProvider.Access2007OleDbProvider);
        }

        public override string Name
        {
            get { return "Access"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Access; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DefaultDataBaseSchema();
        }
    }
}
