/*
 * Settings for distributing reports and alerts, saved as an XML document in the
 * DistributionOptions category. The two project id lists start empty, and their setters replace a
 * null assignment with a new empty list, so after construction or any set the getters return a
 * list that can be enumerated without a null check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// How reports and alerts are distributed: how often (milliseconds), how many reports at
    /// once, where reports go, and which projects take part.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DistributionOptions")]
    public class DistributionOptions : InsightObject
    {
        private List<Guid> _reportsDistributionProjects = new List<Guid>();
        private List<Guid> _alertsDistributionProjects = new List<Guid>();

        public DistributionOptions()
        {
        }

        /// <summary>
        /// Sets only the two intervals; MaxConcurrentReports stays 0, ReportTargetDirectory null
        /// and both project lists empty.
        /// </summary>
        public DistributionOptions(long reportsDistributionInterval, long alertsDistributionInterval)
        {
            ReportsDistributionInterval = reportsDistributionInterval;
            AlertsDistributionInterval = alertsDistributionInterval;
        }

        [DataMember]
        public long ReportsDistributionInterval { get; set; }

        [DataMember]
        public long AlertsDistributionInterval { get; set; }

        [DataMember]
        public int MaxConcurrentReports { get; set; }

        [DataMember]
        public string ReportTargetDirectory { get; set; }

        [DataMember]
        public List<Guid> ReportsDistributionProjects
        {
            get { return _reportsDistributionProjects; }
            // Assigning null swaps in a fresh empty list; a non-null list is stored by reference,
            // so the caller and this object then share the same list.
            set { _reportsDistributionProjects = value ?? new List<Guid>(); }
        }

        [DataMember]
        public List<Guid> AlertsDistributionProjects
        {
            get { return _alertsDistributionProjects; }
            set { _alertsDistributionProjects = value ?? new List<Guid>(); }
        }
    }
}
