using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
	/// <summary>
	/// Описывает параметры подключения к базе данных Access
	/// </summary>
	internal class AccessSettings : BaseSqlSettings
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public AccessSettings()
		{
			// Order matters: GetProvider returns the first entry whose ShortName matches, so
			// earlier entries take priority.
			_supportedproviderNames.Add(DBProviderInfo.AccessODBCProviderInfo);
			_supportedproviderNames.Add(DBProviderInfo.Access2007OleDBProviderInfo);
		}
		/// <summary>
		/// Тип базы данных
		/// </summary>
		public override EDatabaseType DatabaseType
		{
			get { return EDatabaseType.Access; }
		}

		#region Overrides of BaseSqlSettings

		public override string Name
		{
			get { return "Access"; }
		}

		#endregion
	}
}
