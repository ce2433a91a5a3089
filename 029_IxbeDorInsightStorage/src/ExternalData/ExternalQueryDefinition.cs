/*
 * Carries the settings for one external-data query: the row mapper that describes it, the
 * generated mapper, a direct-insert flag, a database time shift, extra load filters, parameters
 * and a result count. Most members are plain get/set properties with no checks. The defaults are a
 * ResultCount of -1, FilterEventWithNullDate set to true, and empty Parameters and AdditionFilters
 * lists. EventId is the only derived value: it falls back to the row mapper's DocumentId until a
 * caller sets it.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class ExternalQueryDefinition
    {
        private bool _directInsert;
        private DataRowMapper _rowMapper;
        public readonly BaseEventMapperGeneratedClass GeneretedMapper;
        /// <summary>
        /// Stays at -1 until a caller assigns a count, so callers can tell an unset count from a
        /// count of zero.
        /// </summary>
        private int _resultCount = -1;
        private RowDataMappers _mappers;
        private bool _filterEventWithNullDate = true;
        private int _databaseTimeShift;
        private bool _shiftRecordTime;
        private List<ParameterContainer> _parameters = new List<ParameterContainer>();
        /// <summary>
        /// Guid.Empty here means "not set"; the EventId getter replaces it on first read.
        /// </summary>
        private Guid _eventId = Guid.Empty;
        private string _eventName;
        private List<DataLoadFilter> _additionFilters = new List<DataLoadFilter>();


        /// <summary>
        /// Only the direct-insert flag, row mapper and generated mapper are set here; Mappers and
        /// EventName stay null until assigned.
        /// </summary>
        public ExternalQueryDefinition(DataRowMapper rowMapper, BaseEventMapperGeneratedClass generetedMapper, bool directInsert)
        {
            DirectInsert = directInsert;
            _rowMapper = rowMapper;
            GeneretedMapper = generetedMapper;
        }

        public bool DirectInsert
        {
            get { return _directInsert; }
            set { _directInsert = value; }
        }

        public int DatabaseTimeShift
        {
            get { return _databaseTimeShift; }
            set { _databaseTimeShift = value; }
        }

        public DataRowMapper RowMapper
        {
            get { return _rowMapper; }
            set { _rowMapper = value; }
        }

        public RowDataMappers Mappers
        {
            get { return _mappers; }
            set { _mappers = value; }
        }

        public bool FilterEventWithNullDate
        {
            get { return _filterEventWithNullDate; }
            set { _filterEventWithNullDate = value; }
        }

        /// <summary>
        /// RowMapper and its Mapping must be non-null at this point, because the description is
        /// read through both without any check.
        /// </summary>
        public QueryDescription GetQueryDescription()
        {
            return RowMapper.Mapping.QueryDescription;
        }

        public Guid EventId
        {
            get
            {
                // Once the fallback fills in a non-empty id, later reads return it even if
                // RowMapper is replaced afterwards. Setting EventId back to Guid.Empty makes the
                // next read copy the current RowMapper.DocumentId again.
                if (_eventId == Guid.Empty)
                {
                    _eventId = RowMapper.DocumentId;
                }

                return _eventId;
            }
            set { _eventId = value; }
        }

        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        public int ResultCount
        {
            get { return _resultCount; }
            set { _resultCount = value; }
        }

        /// <summary>
        /// The setter swaps in the caller's list object, so any later change to that list is seen
        /// here too.
        /// </summary>
        public List<ParameterContainer> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public bool ShiftRecordTime
        {
            get { return _shiftRecordTime; }
            set { _shiftRecordTime = value; }
        }

        public List<DataLoadFilter> AdditionFilters
        {
            get { return _additionFilters; }
            set { _additionFilters = value; }
        }
    }
}
