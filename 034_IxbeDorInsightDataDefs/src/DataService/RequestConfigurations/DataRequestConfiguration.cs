using System;
using IxbeDor.Insight.DataDefs.Components;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.ClusterAnalysis;

namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    [DataContract]
    [Serializable]
    public class DataRequestConfiguration : IDataProcessingRequest
    {
        public DataRequestConfiguration()
        {
            SeriesFilters = new List<SeriesFilter>();
            CommonFilters = new DimensionFilter();
            DrillDownIds = new List<string>();
            PeriodItems = new List<PeriodItem>();
        }

        /// <summary>
        /// Definition of the component the data is asked for (its series, drill-downs, time
        /// settings).
        /// </summary>
        [DataMember]
        public BaseDataDefinition ComponentDefinition { get; set; }

        /// <summary>
        /// The answer carries the calculation log.
        /// </summary>
        [DataMember]
        public bool ReturnCalculationLog { get; set; }

        /// <summary>
        /// Totals are calculated with the data.
        /// </summary>
        [DataMember]
        public bool CalculateTotals { get; set; }

        /// <summary>
        /// Values beyond the shown ones are summed up as "others".
        /// </summary>
        [DataMember]
        public bool ShowOthers { get; set; }

        /// <summary>
        /// The series asked for, each with its own dimension filter.
        /// </summary>
        [DataMember]
        public List<SeriesFilter> SeriesFilters { get; set; }

        /// <summary>
        /// The filter applied to every series (driver selections, time, parameters).
        /// </summary>
        [DataMember]
        public DimensionFilter CommonFilters { get; set; }

        /// <summary>
        /// Ids of the drill-downs (levels) asked for, in order.
        /// </summary>
        [DataMember]
        public List<string> DrillDownIds { get; set; }

        /// <summary>
        /// First row of the page asked for; null: all rows.
        /// </summary>
        [DataMember]
        public int? StartResultIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// Rows of the records are asked for, not aggregated values.
        /// </summary>
        [DataMember]
        public bool DisplayRecords { get; set; }

        [DataMember]
        public bool CalculateSubTotals { get; set; }

        [DataMember]
        public bool ApplyTimeFilter { get; set; }

        [DataMember]
        public bool ApplyDrilldownFilter { get; set; }

        [DataMember]
        public bool ApplyGridFilter { get; set; }

        /// <summary>
        /// One flat table, without the row limit of dashboards.
        /// </summary>
        [DataMember]
        public bool FlatTable { get; set; }

        [DataMember]
        public bool IsAnimation { get; set; }

        [DataMember]
        public int MaxNumberOfRows { get; set; }

        [DataMember]
        public bool CalculateRegression { get; set; }

        /// <summary>
        /// Longest lag the regression searches between the input series and the output.
        /// </summary>
        [DataMember]
        public IxbeDor.Insight.Common.TypeUtils.ETimeInterval MaxLag { get; set; }

        /// <summary>
        /// The period driver's items (a period driver component's request).
        /// </summary>
        [DataMember]
        public List<PeriodItem> PeriodItems { get; set; }

        /// <summary>
        /// Definition of the metric component a record component drills down from; null otherwise.
        /// </summary>
        [DataMember]
        public BaseDataDefinition ParentMetricComponentDefinition { get; set; }

        /// <summary>
        /// How a scatter component's points are clustered; null for no clustering.
        /// </summary>
        [DataMember]
        public ClusterConfiguration ClusterConfiguration { get; set; }

        /// <summary>
        /// The (first used) metric series of the metric component a record component drills down
        /// from; null without one.
        /// </summary>
        public MetricSeries FindParentMetricSeries()
        {
            return ParentMetricComponentDefinition?.Series.OfType<MetricSeries>().FirstOrDefault(series => series.InUse && series.Metric != null);
        }

        [DataMember]
        public EDataRequestSource RequestSource { get; set; }

        [DataMember]
        public string RequestTitle { get; set; }

        [DataMember]
        public Guid? ViewId { get; set; }

        [DataMember]
        public Guid? ComponentId { get; set; }

        [DataMember]
        public EComponentType? ComponentType { get; set; }

        public DataRequestConfiguration DeepClone()
        {
            return CloneUtils.DeepClone(this);
        }

        /// <summary>
        /// Takes the component's data definition as the definition the data is asked for.
        /// </summary>
        public void FillPropertiesFromComponent(Components.Component component)
        {
            ComponentDefinition = component.DataDefinition;
        }
    }
}
