using System;
using System.Data.Common;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// A database connection string (MS SQL Server or Oracle). It must be well formed; with
	/// testConnection (databases that must already exist, e.g. on an upgrade) the database is also
	/// connected to, which tells its DBMS. The service account is the Windows account the services
	/// use for a Windows-authenticated connection.
	/// </summary>
	public class InputParamConnStr : InputParamBase
	{
		private string _dbms;

		public InputParamConnStr(string name, string value, bool testConnection, string serviceAccount, string servicePassword)
			: base(name, value, true)
		{
			TestConnection = testConnection;
			ServiceAccount = serviceAccount;
			ServicePassword = servicePassword;
		}

		public bool TestConnection { get; private set; }

		public string ServiceAccount { get; private set; }

		public string ServicePassword { get; private set; }

		/// <summary>
		/// "MS SQL Server" or "Oracle": as the connection found it, else by the form of the
		/// connection string (an initial catalog or database names SQL Server).
		/// </summary>
		public string DBMS
		{
			get
			{
				if (_dbms != null)
					return _dbms;
				var builder = Parse();
				return builder != null && (builder.ContainsKey("Initial Catalog") || builder.ContainsKey("Database")) ? "MS SQL Server" : "Oracle";
			}
		}

		public override bool Validate()
		{
			if (IsEmpty)
				return false;
			if (Parse() == null)
				return false;
			if (!TestConnection)
				return true;
			try
			{
				_dbms = new DB(Value).DBMS;
				return true;
			}
			catch (Exception e)
			{
				Logger.LogMessage_Debug(string.Format("Connection test of {0} failed: {1}", Name, e.Message));
				return false;
			}
		}

		private DbConnectionStringBuilder Parse()
		{
			try
			{
				return new DbConnectionStringBuilder { ConnectionString = Value };
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
