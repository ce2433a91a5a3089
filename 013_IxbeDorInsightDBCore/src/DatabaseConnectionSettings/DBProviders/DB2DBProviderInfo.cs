/*
 * Describes the DB2 .NET provider: its display strings, a connection string template, and how
 * stored connection parameters become positional arguments for that template. Column type names
 * are not supported.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
	using System;
	using System.Collections.Generic;

	internal class DB2DBProviderInfo : DBProviderInfo
	{
		#region Overrides of ITableProviderInfo

		public override string ShortName
		{
			get
			{
				return "DB2";
			}
		}

		public override string VisualRepresentation
		{
			get
			{
				return "DB2.NET Provider";
			}
		}

		public override string ConnectionStringTemplate
		{
			get
			{
				return "Server=; Database=; UID=;PWD=;";
			}
		}

		/// <summary>
		/// Appends User, Password, Database and Host in that order, so {0}..{3} in the returned
		/// template line up with them only if the list was empty on entry.
		/// </summary>
		public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
		{
			arguments.Add(GetParameter(parameters, "User"));
			arguments.Add(GetPasswordString(parameters, hidePassword));
			arguments.Add(GetParameter(parameters, "Database"));
			arguments.Add(GetParameter(parameters, "Host"));
			return "Server={3}; Database={2}; UID={0};PWD={1};";
		}

		public override string GetColumnTypeName(int typeIndex)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
