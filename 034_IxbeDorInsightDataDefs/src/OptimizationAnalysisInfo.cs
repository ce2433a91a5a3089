/*
 * Data contracts that report the state and results of an optimization analysis: whether it is
 * running, for which user, its progress and error, suggested optimizations keyed by string, and
 * per-document row counts. Each ObjectPlanOptimization adds row counts of nested tables and the
 * date range seen per dimension.
 */
using IxbeDor.Insight.DataDefs.Components;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class OptimizationAnalysisInfo
    {
        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int ProgressPercent { get; set; }
        
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Starts with empty collections rather than nulls. DataContractSerializer does not run
        /// constructors, so members missing from the input stay null after deserialization.
        /// </summary>
        public OptimizationAnalysisInfo()
        {
            ResultOptimizations = new Dictionary<string, SuggestedOptimizationObject>();
            ObjectPlans = new ObjectPlanOptimization[0];
        }

        [DataMember]
        public IDictionary<string, SuggestedOptimizationObject> ResultOptimizations
        {
            get; set;
        }

        [DataMember]
        public ObjectPlanOptimization[] ObjectPlans
        {
            get; set;
        }
    }

    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{DocumentReference != null ? DocumentReference.DebuggerDisplay : \"\", nq}, RowCount = {RowsCount}")]
    public class ObjectPlanOptimization
    {
        [DataMember]
        public ProjectDocumentReference DocumentReference { get; set; }

        [DataMember]
        public Int32 RowsCount { get; set; }

        [DataMember]
        public NestedRowCount[] NestedRowCounts { get; set; }

        [DataMember]
        public DimensionDateRange[] DateRanges { get; set; }
    }

    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{TableName}, RowCount = {RowCount}")]
    [Serializable]
    public class NestedRowCount
    {
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public Int32 RowCount { get; set; }
    }

    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{DimensionId}, {MinDate} - {MaxDate}")]
    public class DimensionDateRange
    {
        /// <summary>
        /// Dimension ids are kept as strings.
        /// </summary>
        [DataMember]
        public string DimensionId { get; set; }

        [DataMember]
        public DateTime MinDate { get; set; }

        [DataMember]
        public DateTime MaxDate
        {
            get;
            set;
        }
    }
}
