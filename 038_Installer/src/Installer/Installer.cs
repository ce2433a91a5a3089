/*
 * Data holders for database settings read from and written to web.config. DBItem carries one
 * connection, and KCDBItem pairs a system connection with an optional statistics connection at the
 * same index.
 */
namespace Installer
{
	public class DBItem
	{
		public string ConnectionString;
		public string Name;
		public string Provider;
		public string TimeZone;
		public string Server;

		public DBItem(string connectionString, string name, string provider, string timeZone = null, string server = null)
		{
			ConnectionString = connectionString;
			Name = name;
			Provider = provider;
			TimeZone = timeZone;
			Server = server;
		}
	}

	public class KCDBItem
	{
		public DBItem Sys;
		public DBItem Stats;

		public KCDBItem(DBItem sys, DBItem stats)
		{
			Sys = sys;
			Stats = stats;
		}
	}
}
