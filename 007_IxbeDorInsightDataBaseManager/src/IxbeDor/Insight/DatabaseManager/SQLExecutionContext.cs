/*
 * Holds everything needed to run one SQL statement: connection settings, either a query object or
 * a raw query string, optional parameters, an existing connection or transaction, a cancellation
 * token, and retry and timeout values. Every public constructor chains to a private one that
 * copies schema use, retry count and the pause between tries from the settings. That constructor
 * also takes a timeout override when the settings are ExtendedConnectionInformation. QueryTimeout
 * prefers that override over the settings' own timeout. Clone makes a copy that shares the
 * connection, transaction and query but owns its own parameter list.
 */
using System.Data;
using System.Threading;

namespace IxbeDor.Insight.DatabaseManager
{
	#region usings

	#region Standard .NET usings
	using System.Collections.Generic;

	#endregion

	#region Project usings

	using DBCore.SqlLayer;
	using DBCore;
	#endregion

	#endregion

	public class SQLExecutionContext : IConnectionProvider
	{
		#region Private Members

		ConnectionInformation _information;
		ISqlQuery _query;
		List<SqlParam> _parameters;
		IDbConnection _connection;
		IDbTransaction _transaction;
		CancellationToken _cancellationToken;

		string _queryString;
		bool _useSchema;
		/// <summary>
		/// Starts as true and changes only through the IsError setter.
		/// </summary>
		bool _isError = true;

		int _triesCount;
		int _timeBetweenTries;
		/// <summary>
		/// Null means there is no override, so QueryTimeout falls back to Information.QueryTimeout.
		/// </summary>
		int? _timeout;

		#endregion

		#region Constructors

		/// <summary>
		/// Each constructor sets either _query or _queryString, never both, and the other one stays
		/// null.
		/// </summary>
		public SQLExecutionContext(ConnectionInformation information, ISqlQuery query) : this(information)
		{
			_query = query;
		}

		public SQLExecutionContext(ConnectionInformation information, string queryString) : this(information)
		{
			_queryString = queryString;
		}

		public SQLExecutionContext(ConnectionInformation information, ISqlQuery query, IDbConnection connection) : this(information)
		{
			_query = query;
			_connection = connection;
		}

		public SQLExecutionContext(ConnectionInformation information, ISqlQuery query, IDbConnection connection,
			IDbTransaction transaction) : this(information)
		{
			_query = query;
			_connection = connection;
			_transaction = transaction;
		}
		#endregion

		/// <summary>
		/// Alias for Information that reads the current value, so reassigning Information changes
		/// it too.
		/// </summary>
		public ConnectionInformation ConnectionInfo => Information;

		/// <summary>
		/// Example: if _timeout is 30, whether copied from an ExtendedConnectionInformation or set
		/// through Timeout, this returns 30; if _timeout is null, it returns
		/// Information.QueryTimeout.
		/// </summary>
		public int QueryTimeout => _timeout ?? Information.QueryTimeout;


		public bool UseProxy => Information.UseProxy;

		public string ProviderName => Information.ProviderName;
		public string DatabaseTypeName => Information.DatabaseTypeName;

		/// <summary>
		/// The connection is taken from the transaction so the statement runs on the connection
		/// that owns it. A null transaction leaves both the connection and the transaction null.
		/// </summary>
		public SQLExecutionContext (ConnectionInformation information, ISqlQuery query, IDbTransaction transaction) : this (information)
		{
			_query = query;
			if (transaction != null) {
				_connection = transaction.Connection;
			}
			_transaction = transaction;
		}

		public SQLExecutionContext (ConnectionInformation information, string queryString, IDbTransaction transaction) : this (information)
		{
			_queryString = queryString;
			if (transaction != null) {
				_connection = transaction.Connection;
			}
			_transaction = transaction;
		}

		public SQLExecutionContext (ConnectionInformation information, string queryString, IDbConnection connection, IDbTransaction transaction, List<SqlParam> parameters) : this (information)
		{
			_queryString = queryString;
			_connection = connection;
			_transaction = transaction;
			_parameters = parameters;
		}

		public SQLExecutionContext (ConnectionInformation information, ISqlQuery query, IDbConnection connection, IDbTransaction transaction, List<SqlParam> parameters) : this (information)
		{
			_query = query;
			_connection = connection;
			_transaction = transaction;
			_parameters = parameters;
		}

		public SQLExecutionContext(ConnectionInformation information, string queryString, IDbConnection connection) : this(information)
		{
			_queryString = queryString;
			_connection = connection;
		}

		/// <summary>
		/// information must not be null because its members are read here. Schema and retry values
		/// are copied once, so later changes to the settings object do not reach this context. By
		/// contrast, QueryTimeout, UseProxy, ProviderName and DatabaseTypeName read Information on
		/// every call.
		/// </summary>
		SQLExecutionContext(ConnectionInformation information)
		{
			_information = information;
			_useSchema = information.UseSchema;
			_triesCount = information.TriesCount;
			_timeBetweenTries = information.TimeBetweenTries;
			// Only ExtendedConnectionInformation supplies a timeout override; for any other
			// settings type, _timeout stays null.
			if (information is ExtendedConnectionInformation)
			{
				var innerInfo = (ExtendedConnectionInformation)information;
				_timeout = innerInfo.TimeOut;
			}
		}

		#region Properties

		public ConnectionInformation Information
		{
			get { return _information; }
			set { _information = value; }
		}

		public ISqlQuery Query
		{
			get { return _query; }
			set { _query = value; }
		}

		public int TriesCount
		{
			get { return _triesCount; }
			set { _triesCount = value; }
		}

		public int TimeBetweenTries
		{
			get { return _timeBetweenTries; }
			set { _timeBetweenTries = value; }
		}

		public int? Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		public List<SqlParam> Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		public IDbConnection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		public IDbTransaction Transaction
		{
			get { return _transaction; }
			set { _transaction = value; }
		}

		public CancellationToken CancellationToken
		{
			get { return _cancellationToken; }
			set { _cancellationToken = value; }
		}

		public string QueryString
		{
			get { return _queryString; }
			set { _queryString = value; }
		}

		public bool UseSchema
		{
			get { return _useSchema; }
			set { _useSchema = value; }
		}

		public bool IsError
		{
			get { return _isError; }
			set { _isError = value; }
		}

		#endregion

		/// <summary>
		/// Builds the copy through the (information, query) constructor, so TriesCount,
		/// TimeBetweenTries and Timeout are taken again from _information rather than from this
		/// object's current values, and IsError starts as true. The listed properties are then
		/// copied. The connection and transaction are shared with the original. Parameters gets a
		/// new list holding the same elements, so adding or removing entries in one list leaves the
		/// other unchanged.
		/// </summary>
		public SQLExecutionContext Clone()
		{
			var result = new SQLExecutionContext(_information, _query)
			{
				QueryString = _queryString,
				CancellationToken = _cancellationToken,
				Connection = _connection,
				Transaction = _transaction,
				Parameters = _parameters == null ? null : new List<SqlParam>(_parameters),
				UseSchema = _useSchema
			};
			return result;
		}
	}
	}
