/*
 * SQL Server name prefixes for local ("#") and global ("##") temporary tables; the fields are
 * static but not readonly.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public class SqlLayerConstants
	{
		public static string MsSqlLocalTempTablePrefix = "#";

		public static string MsSqlGlobalTempTablePrefix = "##";
	}
}
