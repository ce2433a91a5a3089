/*
 * Adapts an ADO.NET `IDataReader` to `IRowReader`, forwarding each read, value and close call to
 * the wrapped reader. `Dispose` disposes that reader.
 */
using log4net;
using System;
using System.Data;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
	public class DatabaseRowReader : IRowReader, IDisposable
	{
		#region Public Members

		private readonly IDataReader _dataReader;

		public DatabaseRowReader(IDataReader dataReader)
		{
			_dataReader = dataReader;
		}

		/// <summary>
		/// A settable flag; `Read` does not change it.
		/// </summary>
		private bool _canReadNext = false;
		public bool CanReadNext
		{
			get
			{
				return _canReadNext;
			}
			set
			{
				_canReadNext = value;
			}
		}

		public bool Read()
		{

			return _dataReader.Read();
		}
		
		public object GetValue(int position)
		{
			return _dataReader.GetValue(position);
		}

		public bool IsClosed
		{
			get
			{
				return _dataReader.IsClosed;
			}
		}

		/// <summary>
		/// Fills the caller's array from the current row and returns the number of values copied,
		/// as `IDataReader.GetValues` does.
		/// </summary>
		public int GetValues(object[] values)
		{
			return _dataReader.GetValues(values);
		}

		public int FieldsCount
		{
			get
			{
				return _dataReader.FieldCount;
			}
		}

		public void Close()
		{
			_dataReader.Close();
		}

		#endregion Public Members

		#region Private Members

		private static readonly ILog logger = LogManager.GetLogger(typeof(DatabaseRowReader));

		#endregion Private Members

		public void Dispose()
		{
			_dataReader.Dispose();
		}
	}
}
