/*
 * Holds one unit of scheduled work identified by an event Guid fixed in the constructor, plus
 * mutable settings such as the time interval, time shift, data source, simulation flag, process
 * and last exception. A single untyped document field backs Document, Record, KpiSetting and
 * TranslationTable, and the typed properties only cast it, so callers must read the one matching
 * the document actually stored. Equality and hashing use only the event Guid.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DashboardServer
{
    public class Task
    {
        private Pair<DateTime, DateTime> _timeInterval;
        /// <summary>
        /// Readonly and assigned only in the constructor, so the hash code built from it stays
        /// stable while a Task sits in a hash set or dictionary key.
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

        public RecordDocument Record
        {
            get
            {
                // Hard cast: it throws InvalidCastException when the stored document is another
                // type, and returns null when no document is set.
                return (RecordDocument) _document;
            }
        }
        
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
        
        public MetricPool KpiSetting
        {
            // Same hard cast as Record: it throws when the document is not a MetricPool.
            get { return (MetricPool) _document; }
        }

        public TranslationTable TranslationTable
        {
            get
            {
                return (TranslationTable)_document;
            }
        }

        public DataDefs.Process.Process Process { get; set; }

        public bool Simulate { get; set; }
        public IDocumentReference Reference { get => _reference; set => _reference = value; }


        public bool Equals(Task other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Only the event Guid is compared, so two tasks with different intervals or documents
            // but the same event count as equal.
            return other._event.Equals(_event);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, so an instance of a subclass never equals a plain Task, even with
            // the same event.
            if (obj.GetType() != typeof (Task)) return false;
            return Equals((Task) obj);
        }

        public override int GetHashCode()
        {
            return _event.GetHashCode();
        }

        public IDimensionItemsHolder GetItemHolder()
        {
            // A MetricPool document yields its Template, while any other document is tried as
            // IDimensionItemsHolder, giving null if it is not one or if Document is null.
            if (Document is MetricPool)
            {
                return KpiSetting.Template;
            }
            return Document as IDimensionItemsHolder;
        }

        public override string ToString()
        {
            // Returns null when no event name has been assigned.
            return _eventName;
        }
    }
}
