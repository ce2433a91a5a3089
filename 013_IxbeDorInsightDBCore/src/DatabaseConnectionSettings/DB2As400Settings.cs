/*
 * Keeps the DB2Settings providers and last-dot table-name parsing; only the display name and
 * database type differ for DB2 on AS400.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
	/// <summary>
	/// DB2 As400 settings class 
	/// </summary>
	public class DB2As400Settings : DB2Settings
	{
        #region Overrides of BaseSqlSettings

        public override string Name
        {
			get { return "IBM DB2 on AS400"; }
        }

	    public override EDatabaseType DatabaseType
	    {
			get { return EDatabaseType.DB2AS400; }
	    }

	    #endregion
	}
}
