/*
 * Carries everything one data-load execution is given in a single data-contract object: the saver
 * and mapping record, batch, row and record ids, the time interval and shift, the filters,
 * connection details and flags, and the target table and columns. It holds state only. Every
 * member is a settable property, and OnDemandTables is the only one with a default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
    [DataContract]
    public class ExecuteRequest
    {
        [DataMember]
        public IRecordSaver Saver { get; set; }

        [DataMember]
        public IDBMappingDocument Record { get; set; }

        [DataMember]
        public Guid BatchId { get; set; }

        [DataMember]
        public DateTimeInterval Interval { get; set; }

        /// <summary>
        /// There is no default here, so Filters stays null until assigned.
        /// </summary>
        [DataMember]
        public List<DataLoadFilter> Filters { get; set; }

        [DataMember]
        public int TimeShift { get; set; }

        [DataMember]
        public Guid RowId { get; set; }

        [DataMember]
        public bool TestingEnabled { get; set; }

        [DataMember]
        public ConnectionInformation Connection { get; set; }

        [DataMember]
        public Object ConnectionId { get; set; }

        [DataMember]
        public Guid RecordId { get; set; }

        [DataMember]
        public ETypeKind IdType { get; set; }

        [DataMember]
        public bool CreateNewConnection { get; set; }

        /// <summary>
        /// The default is built with a null argument, so it is non-null before any assignment.
        /// </summary>
        [DataMember]
        public OnDemandTables OnDemandTables { get; set; } = new OnDemandTables(null);

        [DataMember]
        public bool UseOneConnection { get; set; }

        [DataMember]
        public List<ColumnDescription> Columns { get; set; }

        [DataMember]
        public string TableName { get; set; }
    }
}
