/*
 * Names the MySql 5 schema and reports EDatabaseType.MySql5; provider registration, value
 * conversion and SQL generation come from MySqlSettings.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.MySQL
{
	internal class MySql5Settings : MySqlSettings
	{
		#region Public fields

		public const string SchemaName = "MySql 5";

		#endregion

		#region Overrides of ITablesConnectionSettings

		public override string Name
		{
			get
			{
				return SchemaName;
			}
		}

		public override EDatabaseType DatabaseType
		{
			get
			{
				return EDatabaseType.MySql5;
			}
		}

		#endregion
	}
}
