/*
 * Adapts an ADOMD.NET connection to IDbConnection and also exposes Analysis Services metadata such
 * as cubes, mining models and schema rowsets. The constructor builds the underlying
 * AdomdConnection from the given connection string. Open, Close, Dispose and the schema queries
 * all forward to that connection. CreateCommand wraps each command from the inner connection in
 * AdomdCommandWrapper, and the explicit IDbConnection.CreateCommand returns that same wrapper, so
 * code that only knows IDbConnection still gets commands whose reader is built from a cell set.
 */
using System.Data;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.Adomd
{
	#region usings

	using System;
	using Microsoft.AnalysisServices.AdomdClient;

	#endregion

	/// <summary>
	/// Represents an open connection to a datasource.
	/// </summary>
	public sealed class AdomdConnectionWrapper : IDbConnection
	{
		#region Constructors and destructor

		/// <summary>
		/// connectionInformation becomes the ADOMD connection string, and null throws
		/// ArgumentNullException. The connection is only constructed here and is not opened;
		/// callers must call Open before running commands.
		/// </summary>
		public AdomdConnectionWrapper(string connectionInformation, DBCore.DatabaseConnectionSettings.WSAutorization autorization = null)
		{
			if (connectionInformation == null)
			{
				throw new ArgumentNullException(nameof(connectionInformation));
			}
			InnerConnection = new AdomdConnection(connectionInformation);
		}

		#endregion

		private ConnectionInformation ConnectionInformation { get; }

		#region Properties

		/// <summary>
		/// Created once in the constructor and never replaced; every member of the wrapper reads
		/// from or acts on this instance.
		/// </summary>
		AdomdConnection InnerConnection { get; }

		/// <summary>
		/// Like the metadata and version properties that follow, this value is read from the inner
		/// connection on each access, with nothing cached in the wrapper.
		/// </summary>
		public CubeCollection Cubes
		{
			get { return InnerConnection.Cubes; }
		}

		public MiningModelCollection MiningModels
		{
			get { return InnerConnection.MiningModels; }
		}

		public MiningStructureCollection MiningStructures
		{
			get { return InnerConnection.MiningStructures; }
		}

		public MiningServiceCollection MiningServices
		{
			get { return InnerConnection.MiningServices; }
		}

		public string ProviderVersion
		{
			get { return InnerConnection.ProviderVersion; }
		}

		public string ClientVersion
		{
			get { return InnerConnection.ClientVersion; }
		}

		public string ServerVersion
		{
			get { return InnerConnection.ServerVersion; }
		}

		public string SessionID
		{
			get { return InnerConnection.SessionID; }
		}

		public bool ShowHiddenObjects
		{
			get { return InnerConnection.ShowHiddenObjects; }
		}

		public int ConnectionTimeout
		{
			get { return InnerConnection.ConnectionTimeout; }
		}

		#endregion

		#region Member functions
		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			return InnerConnection.BeginTransaction(il);
		}

		/// <summary>
		/// Database and State follow the inner connection, so State reflects Open and Close calls
		/// made through this wrapper.
		/// </summary>
		public string Database => InnerConnection.Database;

		public ConnectionState State => InnerConnection.State;

		public IDbTransaction BeginTransaction()
		{

			return InnerConnection.BeginTransaction();
		}

		/// <summary>
		/// Setting this replaces the inner connection's string, including the value given to the
		/// constructor.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return InnerConnection.ConnectionString;
			}
			set
			{
				InnerConnection.ConnectionString = value;
			}
		}

		/// <summary>
		/// Returns the typed wrapper so that callers can reach ExecuteCellSet and ExecuteXmlReader.
		/// Each call wraps a new command created by the inner connection.
		/// </summary>
		public AdomdCommandWrapper CreateCommand()
		{
			return new AdomdCommandWrapper(InnerConnection.CreateCommand());
		}

		public void ChangeDatabase(string databaseName)
		{
			InnerConnection.ChangeDatabase(databaseName);
		}

		public void Close()
		{
			InnerConnection.Close();
		}

		public void Open()
		{
			InnerConnection.Open();
		}

		public void Dispose()
		{
			InnerConnection.Dispose();
		}

		/// <summary>
		/// Passes endSession to the inner connection's two-argument Close, whereas the
		/// parameterless Close uses the inner default.
		/// </summary>
		public void Close(bool endSession)
		{
			InnerConnection.Close(endSession);
		}

		/// <summary>
		/// This and the following overloads pass schema identifiers, restrictions and the
		/// inline-error flag unchanged to the inner connection and return its DataSet.
		/// </summary>
		public System.Data.DataSet GetSchemaDataSet(Guid schema, object[] restrictions)
		{
			return InnerConnection.GetSchemaDataSet(schema, restrictions);
		}

		public System.Data.DataSet GetSchemaDataSet(string schemaName, AdomdRestrictionCollection restrictions)
		{
			return InnerConnection.GetSchemaDataSet(schemaName, restrictions);
		}

		public System.Data.DataSet GetSchemaDataSet(Guid schema, object[] restrictions, bool throwOnInlineErrors)
		{
			return InnerConnection.GetSchemaDataSet(schema, restrictions, throwOnInlineErrors);
		}

		public System.Data.DataSet GetSchemaDataSet(string schema, AdomdRestrictionCollection restrictions, bool throwOnInlineErrors)
		{
			return InnerConnection.GetSchemaDataSet(schema, restrictions, throwOnInlineErrors);
		}

		public System.Data.DataSet GetSchemaDataSet(string schemaName, string schemaNamespace, AdomdRestrictionCollection restrictions)
		{
			return InnerConnection.GetSchemaDataSet(schemaName, schemaNamespace, restrictions);
		}

		public System.Data.DataSet GetSchemaDataSet(string schemaName, string schemaNamespace, AdomdRestrictionCollection restrictions, bool throwOnInlineErrors)
		{
			return InnerConnection.GetSchemaDataSet(schemaName, schemaNamespace, restrictions, throwOnInlineErrors);
		}

		public void RefreshMetadata()
		{
			InnerConnection.RefreshMetadata();
		}

		#endregion

		#region IDbConnection Members

		/// <summary>
		/// Explicit interface implementation that returns the same AdomdCommandWrapper as the
		/// public CreateCommand, typed as IDbCommand.
		/// </summary>
		IDbCommand IDbConnection.CreateCommand()
		{
			return this.CreateCommand();
		}

		#endregion
	}

}
