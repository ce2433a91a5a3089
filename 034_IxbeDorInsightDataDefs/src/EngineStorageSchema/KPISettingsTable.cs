/*
 * Describes a KPI settings table as an EntityTable that also tracks scope columns and the
 * positions of fixed service columns. The service columns are __Result, __Weight, __IsValidValue,
 * __BatchId and the interval start and end times. Each Add method creates its column at index
 * EntityColumns.Count and stores the index that base AddColumn returns. Every index field starts
 * at -1, meaning that column has not been added. Scope columns go through the AddColumn overload
 * for ScopeSettingsColumn, which also records a (column, index) pair. The three public
 * dictionaries keyed by scope display name are filled by KPISettingsTableBuilder.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// In this class only the members marked DataMember take part in data-contract serialization;
    /// the dictionaries and _scopeLeafColumnsIndexes do not.
    /// </summary>
    [DataContract]
    public class KPISettingsTable : EntityTable
    {
        private const int _scopeColumnStartIndex = -1;
        /// <summary>
        /// Not readonly, because the ScopeColumnsIndexes setter can replace the whole list.
        /// </summary>
        private List<Pair<ScopeSettingsColumn, int>> _scopeColumnsIndexes = new List<Pair<ScopeSettingsColumn, int>>();
        /// <summary>
        /// Receives the same pair objects as _scopeColumnsIndexes in AddColumn, but the
        /// ScopeColumnsIndexes setter does not replace it.
        /// </summary>
        private readonly List<Pair<ScopeSettingsColumn, int>> _scopeLeafColumnsIndexes = new List<Pair<ScopeSettingsColumn, int>>();

        private int _resultColumnIndex = -1;
        private int _weightColumnIndex = -1;
        private int _isValidValueColumnIndex = -1;
        private int _batchIDColumnIndex = -1;
        private int _intervalStartTimeColumnIndex = -1;
        private int _intervalEndTimeColumnIndex = -1;

        /// <summary>
        /// Keyed by dimension display name; Dictionary.Add throws on a repeated name.
        /// </summary>
        public readonly Dictionary<string, List<string>> ScopeColumnNamesByScopeName = new Dictionary<string, List<string>>();

        public readonly Dictionary<string, List<EntityColumn>> ScopeColumnByScopeName = new Dictionary<string, List<EntityColumn>>();

        public readonly Dictionary<string, ETypeKind> ColumnTypeByScopeName = new Dictionary<string, ETypeKind>();

        public KPISettingsTable()
        {
        }

        internal KPISettingsTable(string tableName, string friendlyName, string identificator)
            : base(tableName, friendlyName)
        {
            DocumentID = identificator;
        }

        /// <summary>
        /// AddScopeColumn passes a ScopeSettingsColumn, so overload resolution picks this method
        /// rather than the base one. The pair stores the column's own ColumnIndex, and the base
        /// AddColumn return value is ignored.
        /// </summary>
        internal void AddColumn(ScopeSettingsColumn entityColumn)
        {
            base.AddColumn(entityColumn);
            var pair = new Pair<ScopeSettingsColumn, int>(entityColumn, entityColumn.ColumnIndex);
            _scopeColumnsIndexes.Add(pair);
            _scopeLeafColumnsIndexes.Add(pair);
        }

        internal void AddResultColumn(ETypeKind resultType)
        {
            // The new column's index is the current column count. Each service column carries its
            // own fixed Path value.
            var column = new EntityColumn(this, EntityColumns.Count, "__Result", resultType, "__Result")
            {
                Path = "{37882F9B-A8EA-4FC9-8EDD-4AB5EE44FA86}"
            };
            // Calling this twice adds a second __Result column, and the field keeps only the newer
            // index.
            _resultColumnIndex = AddColumn(column);
        }

        internal void AddWeightColumn()
        {
            var column = new EntityColumn(this, EntityColumns.Count, "__Weight", ETypeKind.Float, "__Weight")
            {
                Path = "{F1B1209F-2291-4D14-87BB-01B935EAB265}"
            };
            _weightColumnIndex = AddColumn(column);
        }

        internal void AddIntervalStartTimeColumn(bool useClusteredIndex)
        {
            // The interval start is a key field and becomes the clustered index only when
            // useClusteredIndex is true.
            var column = new EntityColumn(this, EntityColumns.Count, "__IntervalStartTime", System.Data.DbType.DateTime, "__IntervalStartTime")
            {
                Path = "{AF3E811E-57F0-4813-A71F-D323F5483473}",
                IsKeyField = true,
                IsClusterIndex = useClusteredIndex
            };
            _intervalStartTimeColumnIndex = AddColumn(column);
        }

        internal void AddIntervalEndTimeColumn()
        {
            var column = new EntityColumn(this, EntityColumns.Count, "__IntervalEndTime", System.Data.DbType.DateTime, "__IntervalEndTime")
            {
                Path = "{F585C6CA-40F1-4AFC-893E-8210ECAAB995}"
            };
            _intervalEndTimeColumnIndex = AddColumn(column);
        }

        internal void AddIsValidValueColumn()
        {
            var column = new EntityColumn(this, EntityColumns.Count, "__IsValidValue", System.Data.DbType.Boolean, "__IsValidValue")
            {
                Path = "{CBD0BBDC-C105-4A63-991C-26DED32E0138}"
            };
            _isValidValueColumnIndex = AddColumn(column);
        }

        internal void AddBatchIDColumn()
        {
            var column = new EntityColumn(this, EntityColumns.Count, "__BatchId", System.Data.DbType.Guid, "__BatchId")
            {
                Path = "{280FF217-1001-4648-A15C-D4EB3FA11C00}"
            };
            _batchIDColumnIndex = AddColumn(column);
        }

        internal int ScopeColumnStartIndex
        {
            // Always -1; nothing in this class changes it.
            get { return _scopeColumnStartIndex; }
        }

        [DataMember]
        public int ResultColumnIndex
        {
            get { return _resultColumnIndex; }
            set { _resultColumnIndex = value; }
        }

        [DataMember]
        public int WeightColumnIndex
        {
            get { return _weightColumnIndex; }
            set { _weightColumnIndex = value; }
        }

        [DataMember]
        public int IntervalStartTime
        {
            get { return _intervalStartTimeColumnIndex; }
            set { _intervalStartTimeColumnIndex = value; }
        }

        [DataMember]
        public int IntervalEndTime
        {
            get { return _intervalEndTimeColumnIndex; }
            set { _intervalEndTimeColumnIndex = value; }
        }

        [DataMember]
        public int IsValidValueColumnIndex
        {
            get { return _isValidValueColumnIndex; }
            set { _isValidValueColumnIndex = value; }
        }

        [DataMember]
        public int BatchIDColumnIndex
        {
            get { return _batchIDColumnIndex; }
            set { _batchIDColumnIndex = value; }
        }

        /// <summary>
        /// As an iterator, it reads _scopeColumnsIndexes when enumerated, in insertion order, so it
        /// reflects a list replaced through the setter.
        /// </summary>
        public IEnumerable<ScopeSettingsColumn> OrderedSettingsColumn
        {
            get
            {
                for (int i = 0; i < _scopeColumnsIndexes.Count; i++)
                {
                    ScopeSettingsColumn first = _scopeColumnsIndexes[i].First;
                    yield return first;
                }
            }
        }

      

        [DataMember]
        public List<Pair<ScopeSettingsColumn, int>> ScopeColumnsIndexes
        {
            get { return _scopeColumnsIndexes; }
            set { _scopeColumnsIndexes = value; }
        }

        public int ScopeColumnsCount
        {
            get { return _scopeColumnsIndexes.Count; }
        }

        /// <summary>
        /// The index is the column count before the add, so on a table with three columns the new
        /// scope column gets index 3. aColumnType may be null.
        /// </summary>
        public ScopeSettingsColumn AddScopeColumn(ETypeKind? aColumnType, string columnId, string aColumnName, string aFieldName, int length)
        {
            int columnIndex = EntityColumns.Count;
            var column = new ScopeSettingsColumn(this, columnIndex, columnId, aColumnName, aColumnType, aFieldName, length);
            AddColumn(column);
            return column;
        }

      
    }
}
