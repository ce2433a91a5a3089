/*
 * Holds one unit of work keyed by an event Guid, along with its time interval, shift, data source,
 * process, simulation flag and document. Equality and hashing use only that Guid, so two tasks
 * with the same event are equal whatever their other fields hold. Record, KpiSetting and
 * TranslationTable each cast the same stored document to a different type. Reading one that does
 * not match the document's actual type throws InvalidCastException, while GetItemHolder checks the
 * type first.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Storage
{
	public class Task
	{
		private Pair<DateTime, DateTime> _timeInterval;
		/// <summary>
		/// Readonly and set only by the constructor, so the hash code stays fixed while the other
		/// properties change.
		/// </summary>
		private readonly Guid _event;
		private int _timeShift;
		private IIdentifiable _document;
		private DataSource _connectionInfo;
		private string _eventName;
		private Exception _lastException;
		private IDocumentReference _reference;

		public Task(Guid @event)
		{
			_event = @event;
		}

		public Pair<DateTime, DateTime> TimeInterval
		{
			get { return _timeInterval; }
			set { _timeInterval = value; }
		}

		public Guid Event
		{
			get { return _event; }
		}

		public IDBMappingDocument Record { get { return (IDBMappingDocument)_document; } }

		public IIdentifiable Document
		{
			get { return _document; }
			set { _document = value; }
		}

		public int TimeShift
		{
			get { return _timeShift; }
			set { _timeShift = value; }
		}

		public DataSource ConnectionInfo
		{
			get { return _connectionInfo; }
			set { _connectionInfo = value; }
		}

		public string EventName
		{
			get { return _eventName; }
			set { _eventName = value; }
		}

		public Exception LastException
		{
			get { return _lastException; }
			set { _lastException = value; }
		}

		/// <summary>
		/// Both cast through object on the one stored document; the cast fails when the document is
		/// of another type.
		/// </summary>
		public MetricPool KpiSetting { get { return (MetricPool)(object)_document; } }
		public TranslationTable TranslationTable { get { return (TranslationTable)(object)_document; } }

		public Process Process { get; set; }
		public bool Simulate { get; set; }

		public IDocumentReference Reference
		{
			get { return _reference; }
			set { _reference = value; }
		}

		#region System methods

		public bool Equals(Task other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return other._event.Equals(_event);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Requires the exact Task type, so an instance of a derived class is never equal
			// through this overload.
			if (obj.GetType() != typeof(Task))
				return false;
			return Equals((Task)obj);
		}

		public override int GetHashCode()
		{
			return _event.GetHashCode();
		}

		#endregion

		#region Common methods

		/// <summary>
		/// A MetricPool returns its Template; any other document returns itself if it implements
		/// IDimensionItemsHolder, otherwise null.
		/// </summary>
		public IDimensionItemsHolder GetItemHolder()
		{
			if (Document is MetricPool)
				return KpiSetting.Template;
			return Document as IDimensionItemsHolder;
		}

		#endregion

		public override string ToString()
		{
			// Returns null when EventName was never set.
			return _eventName;
		}
	}
}
