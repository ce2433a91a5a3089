/*
 * Adapts an ADOMD.NET command to IDbCommand so that Analysis Services statements can run through
 * generic ADO.NET code. Nearly every member forwards to the wrapped AdomdCommand. ExecuteReader is
 * the exception: it executes the statement as a cell set and wraps that cell set in an
 * OlapDataReader.
 */
namespace IxbeDor.Insight.DataBaseManager.Adomd
{
	using System;
	using System.Data;

	using Microsoft.AnalysisServices.AdomdClient;

	/// <summary>
	/// Represents a statement that will be executed against a Microsoft SQL Server Analysis Services database.
	/// </summary>
	public sealed class AdomdCommandWrapper : IDbCommand
	{
		#region Constructors and destructor

		/// <summary>
		/// The wrapped command is required, and null throws ArgumentNullException, so the
		/// forwarding members never dereference null.
		/// </summary>
		public AdomdCommandWrapper(AdomdCommand command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			this.InnerCommand = command;
		}

		#endregion

		#region Properties

		public bool UseCustomReader
		{
			get;
			set;
		}

		/// <summary>
		/// Set once in the constructor and never replaced; every forwarding member reads or writes
		/// this same command.
		/// </summary>
		AdomdCommand InnerCommand { get; }

		public string CommandText
		{
			get { return this.InnerCommand.CommandText; }
			set { this.InnerCommand.CommandText = value; }
		}

		public int CommandTimeout
		{
			get { return this.InnerCommand.CommandTimeout; }
			set { this.InnerCommand.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return this.InnerCommand.CommandType; }
			set { this.InnerCommand.CommandType = value; }
		}

		public IDbConnection Connection
		{
			get { return this.InnerCommand.Connection; }
			// The value is cast to AdomdConnection, so assigning any other IDbConnection
			// implementation throws InvalidCastException; null passes the cast.
			set { this.InnerCommand.Connection = (AdomdConnection)value; }
		}

		public IDbTransaction Transaction
		{
			// The untyped IDbTransaction is passed to the inner command through its IDbCommand
			// implementation, without a cast.
			get { return ((IDbCommand)this.InnerCommand).Transaction; }
			set { ((IDbCommand)this.InnerCommand).Transaction = value; }
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return this.InnerCommand.UpdatedRowSource; }
			set { this.InnerCommand.UpdatedRowSource = value; }
		}

		public IDataParameterCollection Parameters
		{
			get { return this.InnerCommand.Parameters; }
		}

		#endregion

		#region Member functions

		public object Execute()
		{
			return this.InnerCommand.Execute();
		}

		public System.Xml.XmlReader ExecuteXmlReader()
		{
			return this.InnerCommand.ExecuteXmlReader();
		}

		public CellSet ExecuteCellSet()
		{
			return this.InnerCommand.ExecuteCellSet();
		}

		public void Cancel()
		{
			this.InnerCommand.Cancel();
		}

		public IDbDataParameter CreateParameter()
		{
			return this.InnerCommand.CreateParameter();
		}

		public int ExecuteNonQuery()
		{
			return this.InnerCommand.ExecuteNonQuery();
		}

		public IDataReader ExecuteReader()
		{
			// Instead of calling the inner ExecuteReader, this runs the statement with
			// ExecuteCellSet and exposes the resulting CellSet through OlapDataReader, passing
			// false as the second argument.
			return new OlapDataReader(this.InnerCommand.ExecuteCellSet(), false);
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			// Any request with a CommandBehavior throws NotSupportedException, so callers have to
			// use the parameterless overload.
			throw new NotSupportedException();
		}

		public object ExecuteScalar()
		{
			return this.InnerCommand.ExecuteScalar();
		}

		public void Prepare()
		{
			this.InnerCommand.Prepare();
		}

		public void Dispose()
		{
			// Disposing the wrapper also disposes the wrapped command.
			this.InnerCommand.Dispose();
		}

		#endregion

	}
}
