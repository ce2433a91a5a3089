using System;
using IxbeDor.Insight.DataDefs.Components;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    [DataContract]
    [Serializable]
    public class ProcessConfiguration : IDataProcessingRequest
    {
        public ProcessConfiguration()
        {
            SeriesIds = new List<Guid>();
            DrillDownIds = new List<string>();
            Filter = new DimensionFilter();
            FilterOptions = new DataDefs.Process.ProcessFilterOptions();
        }

        /// <summary>
        /// The process the data is asked for.
        /// </summary>
        [DataMember]
        public DocumentReference<DataDefs.Process.Process> Process { get; set; }

        /// <summary>
        /// Ids of the process attribute series asked for (process grid, step grid).
        /// </summary>
        [DataMember]
        public List<Guid> SeriesIds { get; set; }

        [DataMember]
        public List<string> DrillDownIds { get; set; }

        /// <summary>
        /// The drill-down a trellis chart is split by; null or empty for none.
        /// </summary>
        [DataMember]
        public string TrellisDrillDownId { get; set; }

        /// <summary>
        /// The dimension filter of the request (driver selections, time).
        /// </summary>
        [DataMember]
        public DimensionFilter Filter { get; set; }

        /// <summary>
        /// The instance filter (finished/ongoing, violations, steps, swimlane groups …).
        /// </summary>
        [DataMember]
        public DataDefs.Process.ProcessFilterOptions FilterOptions { get; set; }

        /// <summary>
        /// Null: the process grid; true: step series; false: non-step series.
        /// </summary>
        [DataMember]
        public bool? StepGrid { get; set; }

        /// <summary>
        /// Which instances are selected (sectors, steps ...).
        /// </summary>
        [DataMember]
        public Components.Process.ProcessSelectionOptions SelectionOptions { get; set; }

        [DataMember]
        public int? StartResultIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public bool CalculateTotals { get; set; }

        [DataMember]
        public bool CollapsePaths { get; set; }

        /// <summary>
        /// The step an aging chart is asked for; null otherwise.
        /// </summary>
        [DataMember]
        public int? AgingStepIndex { get; set; }

        [DataMember]
        public bool IsSimulation { get; set; }

        [DataMember]
        public SwimlaneTransitionColoring SwimlaneTransitionColoring { get; set; }

        /// <summary>
        /// Steps left out of the paths (the swimlane's StepsFilter); null: none.
        /// </summary>
        [DataMember]
        public List<int> StepsFilter { get; set; }

        /// <summary>
        /// Step sequence the paths must contain (the swimlane's StepsPatternFilter); null: none.
        /// </summary>
        [DataMember]
        public List<int> StepsPatternFilter { get; set; }

        /// <summary>
        /// Step colouring of the process chart (the appearance's bottleneck options); null: none.
        /// </summary>
        [DataMember]
        public List<Components.Process.BottleneckOption> BottleneckOptions { get; set; }

        /// <summary>
        /// Metric shown per step of the process chart; null: none.
        /// </summary>
        [DataMember]
        public DocumentReference<DocumentModels.Metric> Metric { get; set; }

        /// <summary>
        /// Time statistics asked for the transitions; null: none.
        /// </summary>
        [DataMember]
        public List<Components.Process.ETransitionTimeData> TransitionTimeStatistics { get; set; }

        /// <summary>
        /// Time statistics asked for the swimlanes (the lane captions); null: none.
        /// </summary>
        [DataMember]
        public List<Components.Process.ELaneCaptionType> LaneTimeStatistics { get; set; }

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

        public ProcessConfiguration DeepClone()
        {
            return CloneUtils.DeepClone(this);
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
        /// Takes the component's data definition as the definition the data is asked for.
        /// </summary>
        public void FillPropertiesFromComponent(ProcessComponent component)
        {
            ComponentDefinition = component.DataDefinition;
        }
    }
}
