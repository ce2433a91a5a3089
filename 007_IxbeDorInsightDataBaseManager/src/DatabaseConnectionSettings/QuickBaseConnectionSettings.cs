/*
 * Describes QuickBase as a database type reachable only through a generic DSN, with its display
 * name and type tag, and it reads its schema through the shared default schema.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// QuickBase through a DSN.
    /// </summary>
    internal class QuickBaseConnectionSettings : BaseSqlConnectionSettings
    {
        public QuickBaseConnectionSettings()
        {
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get { return "QuickBase"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.QuickBase; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            // There is no QuickBase-specific reader, and a new default schema is returned on each
            // call.
            return new DefaultDataBaseSchema();
        }
    }
}
