/*
 * MySQL settings marked obsolete that change only the reported display name and database type; all
 * other behaviour comes from MySqlSettings.
 */
using System;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MySQL;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MySQL
{
    [Obsolete]
    internal class MySql4Settings : MySqlSettings
    {
        #region Properties

        public override string Name
        {
            get { return "MySql 4"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MySql4; }
        }

        #endregion
    }
}
