/*
 * Hadoop settings reachable only through a DSN provider; every value is flagged by
 * IsInsertParametersIntoquery, and DateTime values are formatted as text.
 */
using System;
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
	/// <summary>
	/// Описыввает параметры подключения к базе данных Hadoop
	/// </summary>
	internal class HadoopSettings : BaseSqlSettings
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public HadoopSettings()
		{
			_supportedproviderNames.Add(DBProviders.DBProviderInfo.HadoopDsnProviderInfo);
		}
		#region Overrides of BaseSqlSettings

		public override string Name
		{
			get { return "Hadoop"; }
		}
		#endregion

		#region Overrides of BaseSqlSettings

		public override EDatabaseType DatabaseType
		{
			get { return EDatabaseType.Hadoop; }
		}

		/// <summary>
		/// True for every value, null included.
		/// </summary>
		public override bool IsInsertParametersIntoquery(object value)
		{
			return true;
		}

		public override object ConvertToSQLValue(object value)
		{
			if (value is DateTime)
			{
				// Uses a 24-hour clock with milliseconds, so five past one in the afternoon plus
				// 9.042 seconds ends in 13:05:09.042; non-DateTime values pass through unchanged.
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
			}
			return value;
		}

		#endregion
	}
}
