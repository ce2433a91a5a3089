/*
 * Collects one object's execution metadata for a run: the executed time range, result and
 * overwrite counts, the overwrite window, error text, the temporary table name and per-field
 * minimum and maximum record times. Only members marked DataMember are serialized; TimeFieldName,
 * ConnectionId, Error, RecordTimes and ObjectType are not. From starts at InfinityTo and To at
 * InfinityFrom, and SetExecuteTimeRange only lowers From and raises To, so the first call sets
 * both ends and later calls widen them. MinRecordTime and MaxRecordTime read the RecordTimes entry
 * named by TimeFieldName, which ExecutionContainer.StoreRecordInformation fills in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DataLoad;

namespace IxbeDor.Insight.Storage
{
	[DataContract]
	public class InfoContainer
	{
		private string _timeFieldName;
		private Guid _connectionId;
		private bool _recordInTheFuture;
		private DateTime _from = DateTimeInterval.InfinityTo;
		private DateTime _to = DateTimeInterval.InfinityFrom;
		private int _resultCount;
		private int _overwriteCount;
		private string _name;
		/// <summary>
		/// Unlike From and To, the overwrite window starts at InfinityFrom and InfinityTo and is
		/// only changed through its setters.
		/// </summary>
		private DateTime _startOverwriteDate = DateTimeInterval.InfinityFrom;
		private DateTime _endOverwriteDate = DateTimeInterval.InfinityTo;
		private Guid _objectId;
		private Exception _error;
		private string _errorMessage;
		private EExecuteObject _documentType;
		/// <summary>
		/// Maps a field name to the earliest (First) and latest (Second) record time seen for that
		/// field.
		/// </summary>
		private Dictionary<string, Pair<DateTime, DateTime>> _recordTimes = new Dictionary<string, Pair<DateTime, DateTime>>();

		public InfoContainer(EExecuteObject documentType, Guid objectId = default(Guid))
		{
			_documentType = documentType;
			_objectId = objectId;
		}

		[DataMember]
		public DateTime From
		{
			get { return _from; }
			set { _from = value; }
		}

		[DataMember]
		public EExecuteObject DocumentType
		{
			get { return _documentType; }
			set { _documentType = value; }
		}

		public string TimeFieldName
		{
			get { return _timeFieldName; }
			set { _timeFieldName = value; }
		}

		public Guid ConnectionId
		{
			get { return _connectionId; }
			set { _connectionId = value; }
		}

		[DataMember]
		public DateTime To
		{
			get { return _to; }
			set { _to = value; }
		}

		[DataMember]
		public DateTime StartOverwriteDate
		{
			get { return _startOverwriteDate; }
			set { _startOverwriteDate = value; }
		}

		[DataMember]
		public DateTime EndOverwriteDate
		{
			get { return _endOverwriteDate; }
			set { _endOverwriteDate = value; }
		}

		[DataMember]
		public int ResultCount
		{
			get { return _resultCount; }
			set { _resultCount = value; }
		}

		[DataMember]
		public int OverwriteCount
		{
			get { return _overwriteCount; }
			set { _overwriteCount = value; }
		}

		[DataMember]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The temporary table the document's rows were loaded into before they were moved to
		/// its own table (empty when none was used).
		/// </summary>
		[DataMember]
		public string TempTableName { get; set; }

		[DataMember]
		public Guid ObjectId
		{
			get { return _objectId; }
			set { _objectId = value; }
		}

		public Exception Error
		{
			get { return _error; }
			set
			{
				// The message is copied into ErrorMessage, which is serialized while Error is not,
				// so the text survives when the exception object does not.
				_error = value;
				_errorMessage = _error.Message;
			}
		}

		[DataMember]
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		public Dictionary<string, Pair<DateTime, DateTime>> RecordTimes
		{
			get { return _recordTimes; }
		}

		[DataMember]
		public bool RecordInTheFuture
		{
			get { return _recordInTheFuture; }
			set { _recordInTheFuture = value; }
		}

		[DataMember]
		public DateTime DatLoadTime { get; set; }

		public string ObjectType
		{
			// Derived from the DocumentType enum name on each read.
			get { return _documentType.ToString(); }
		}

		/// <summary>
		/// Example: with From 08:00 and To 12:00, a call with 09:00 and 13:00 leaves From at 08:00
		/// and moves To to 13:00.
		/// </summary>
		public void SetExecuteTimeRange(DateTime startDate, DateTime endDate)
		{
			if(_from > startDate)
			{
				_from = startDate;
			}
			if(_to < endDate)
			{
				_to = endDate;
			}
		}

		public DateTime MinRecordTime()
		{
			// Returns InfinityFrom when TimeFieldName is empty or has no entry in RecordTimes;
			// MaxRecordTime falls back to InfinityTo the same way.
			if(!string.IsNullOrEmpty(_timeFieldName) && _recordTimes.ContainsKey(_timeFieldName))
			{
				return _recordTimes[_timeFieldName].First;
			}
			return DateTimeInterval.InfinityFrom;
		}

		public DateTime MaxRecordTime()
		{
			if(!string.IsNullOrEmpty(_timeFieldName) && _recordTimes.ContainsKey(_timeFieldName))
			{
				return _recordTimes[_timeFieldName].Second;
			}
			return DateTimeInterval.InfinityTo;
		}
	}
}
