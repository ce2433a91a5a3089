/*
 * Describes Access 2007 connections for the database manager by building on the Access settings.
 * It limits the providers to the 2007 OLE DB one, reports the Access2007 type and the name "Access
 * 2007", and returns a default schema.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    internal class Access2007ConnectionSettings : AccessConnectionSettings
    {
        public Access2007ConnectionSettings()
        {
            // The base constructor runs first, so clearing here drops any providers it added and
            // leaves only the 2007 OLE DB provider.
            _supportedproviderNames.Clear();
            _supportedproviderNames.Add(DBProvider.Access2007OleDbProvider);
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.Access2007;
            }   
        }

        public override string Name
        {
            get
            {
                return "Access 2007";
            }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DefaultDataBaseSchema();
        }

    }
}
