using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// A series showing a metric, filtered by its own dimension values and by the driver groups
    /// it follows.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(DocumentReference<Metric>))]
    [KnownType(typeof(DocumentReference<MetricGroup.MetricGroupDocument>))]
    [KnownType(typeof(AutoMetricReference))]
    [XmlInclude(typeof(DocumentReference<Metric>))]
    [XmlInclude(typeof(DocumentReference<MetricGroup.MetricGroupDocument>))]
    [XmlInclude(typeof(AutoMetricReference))]
    public class MetricSeries : BaseSeries
    {
        private List<string> _affectedDriverGroups = new List<string>();

        /// <summary>
        /// The metric shown: a metric, a metric group or an auto metric of a record field.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public DocumentReferenceBase Metric { get; set; }

        /// <summary>
        /// Names of the driver groups whose filters the series follows.
        /// </summary>
        [DataMember]
        public List<string> AffectedDriverGroups
        {
            get { return _affectedDriverGroups; }
            set { _affectedDriverGroups = value ?? new List<string>(); }
        }

        /// <summary>
        /// The total is not shown in the series' row.
        /// </summary>
        [DataMember]
        public bool HideTotalInRow { get; set; }

        /// <summary>
        /// A grid shows a total column for the series.
        /// </summary>
        [DataMember]
        public bool ShowTotalColumn { get; set; }

        /// <summary>
        /// Values of the driver groups that filter the series, as seen from the parent (a local
        /// group's value is distinct per parent).
        /// </summary>
        public List<string> GetAffectedDriverGroups(Guid parentId, IEnumerable<IDriverGroup> driverGroups)
        {
            return _affectedDriverGroups.Select(group => FilterGroupHelper.GetFilterGroup(group, parentId, driverGroups).GroupValue).ToList();
        }
    }
}
