/*
 * Settings for IBM DB2: they register four providers and split qualified table names at the last
 * dot instead of the first.
 */
using System;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// DB2 settings class 
    /// </summary>
    public class DB2Settings : BaseSqlSettings
    {
        #region Overrides of BaseSqlSettings

        public override string Name
        {
            get { return "IBM DB2"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.DB2; }
        }

        /// <summary>
        /// Registration order decides which provider GetProvider returns when short names coincide.
        /// </summary>
        public DB2Settings()
        {                        
            _supportedproviderNames.Add(DBProviderInfo.DB2ODBCProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.DB2OledbProviderInfo);
            _supportedproviderNames.Add(DBProviderInfo.DB2DsnProviderInfo);
	        _supportedproviderNames.Add( DBProviderInfo.DB2NetProviderInfo );
        }

        public override string ParseTableName(string tableName, out string ownerName)
        {
            ownerName = string.Empty;
            // Uses the last dot so multi-part qualifiers stay in the owner: "a.b.c" gives owner
            // "a.b" and table "c", where the base method gives "a" and "b.c".
            if (!String.IsNullOrEmpty(tableName) && tableName.LastIndexOf('.') != -1)
            {
                ownerName = tableName.Substring(0, tableName.LastIndexOf('.'));
                tableName = tableName.Substring(tableName.LastIndexOf('.') + 1);
            }
            
            return tableName;
        }
        #endregion
    }
}
