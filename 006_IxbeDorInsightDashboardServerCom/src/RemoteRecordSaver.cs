/*
 * Collects rows in memory and writes them to a single table in one batch through IDataLoad.Insert.
 * AddEvent appends under _lock. Save swaps the whole buffer out under that lock and then inserts
 * outside it while holding _dbProcessingLock, so other threads can keep adding rows during a write
 * and two saves never overlap. Exceptions reported through LogError go into a separate list with
 * its own lock. When a DBItemsSaver is supplied, the saver registers itself with it on
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.Storage;
using log4net;

namespace IxbeDor.Insight.DashboardServer.Common
{
    [DataContract]
    public class RemoteRecordSaver : IRecordSaver, IDBItemsStorage
    {
        private DateTime _lastSaveTime;

        private List<object[]> _records = new List<object[]>();
        private readonly List<Exception> _exceptions = new List<Exception>();
        private readonly object _lock = new object();
        private readonly object _dbProcessingLock = new object();
        private readonly object _exLock = new object();
        /// <summary>
        /// Overwritten by every AddEvent, so a batch is inserted under the batch id of the most
        /// recent row added.
        /// </summary>
        private Guid _batchId;
        private string _tableName;
        private readonly IDataLoad _load;
        private readonly DBItemsSaver _saverManager;
        private List<ColumnDescription> _columns;
        private readonly bool _generateValueForIdColumn;

        public RemoteRecordSaver(DBItemsSaver saver, string tableName, IDataLoad load, List<ColumnDescription> columns
            , bool generateValueForIdColumn = false)
        {
            _saverManager = saver;
            _tableName = tableName;
            _load = load;
            if (_saverManager != null)
                _saverManager.Register(this);
            _columns = columns;
            _generateValueForIdColumn = generateValueForIdColumn;
        }

        [DataMember]
        public DateTime LastSaveTime
        {
            get
            {
                return _lastSaveTime;
            }

            private set
            {
                _lastSaveTime = value;
            }
        }

        [DataMember]
        public string TableName { get => _tableName; set => _tableName = value; }

        public void AddEvent(object[] data, Guid batchId)
        {

            // Operand wrappers are replaced by their Value, and every other element is copied as
            // is.
            var list = data.Select(o =>
            {
                var operand = o as Operand;
                if (operand != null)
                {
                    return operand.Value;
                }

                return o;
            }).ToArray();


            lock (_lock)
            {
                _batchId = batchId;
                _records.Add(list);
            }
        }

        public void LogError(Exception ex)
        {
            lock (_exLock)
            {
                _exceptions.Add(ex);
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                    return _records.Count;
            }
        }

        public bool HasErrors
        {
            get
            {
                lock (_exLock)
                    return _exceptions.Count > 0;
            }
        }

        public Exception LastError
        {
            get
            {
                lock (_exLock)
                {
                    if (_exceptions.Count > 0)
                        return _exceptions[_exceptions.Count - 1];
                    return null;
                }
            }
        }

        /// <summary>
        /// Lock order is _dbProcessingLock, then _lock, the same order Clear uses.
        /// </summary>
        public void Save()
        {
            lock (_dbProcessingLock)
            {
                List<object[]> onForSave;
                lock (_lock)
                {
                    // Swapping the buffer instead of copying it keeps the inner lock short. Rows
                    // added after this point go into the next save.
                    onForSave = _records;
                    _records = new List<object[]>();
                }

                // An empty buffer writes nothing and leaves LastSaveTime unchanged.
                if (onForSave.Count > 0)
                {
                    logger.DebugFormat("Starting saving of {0} rows. Table name {1} ", onForSave.Count, TableName);
                    LastSaveTime = DateTime.Now;
                    // If Insert throws, the rows taken for this batch are not put back into the
                    // buffer.
                    _load.Insert(_batchId, onForSave, TableName, _columns, _generateValueForIdColumn);
                    logger.DebugFormat("Completed saving of {0} rows. Table name {1}", onForSave.Count, TableName);
                }
            }
        }

        /// <summary>
        /// Waits for any save in progress, then drops the pending rows. Logged exceptions are kept.
        /// </summary>
        public void Clear()
        {
            logger.Warn("Clear record saver items.");
            lock (_dbProcessingLock)
            {
                lock (_lock)
                {
                    _records.Clear();
                    _records = new List<object[]>();
                }
            }
        }



        /// <summary>
        /// Messages from this class are logged under BaseDBItemsSaver's logger name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(BaseDBItemsSaver));
    }
}
