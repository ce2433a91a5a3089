namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public class SwimlaneChartAppearance : BaseProcessAppearance {
        
        private string altPathStyleNameField;
        
        private string averageTimeStatisticsStyleField;
        
        private int columnIndentField;
        
        private bool columnIndentFieldSpecified;
        
        private string correctTransitionStyleNameField;
        
        private string countFormatNameField;
        
        private bool displayMetricValuesField;
        
        private bool displayMetricValuesFieldSpecified;
        
        private bool hideAsyncStepsField;
        
        private bool hideAsyncStepsFieldSpecified;
        
        private ELaneCaptionType laneCaptionField;
        
        private bool laneCaptionFieldSpecified;
        
        private int minLinesDistanceField;
        
        private bool minLinesDistanceFieldSpecified;
        
        private string partialTransitionStyleNameField;
        
        private string pathInstancesCountStyleField;
        
        private string pathInstancesPercentStyleField;
        
        private string pathStyleNameField;
        
        private ProcessAction[] processActionsField;
        
        private string selectedPathStyleNameField;
        
        private string selectedStepLabelStyleField;
        
        private bool showAvgTimePerTransitionField;
        
        private bool showAvgTimePerTransitionFieldSpecified;
        
        private bool showLegendField;
        
        private bool showLegendFieldSpecified;
        
        private string stepInstancesCountStyleField;
        
        private string stepLabelStyleField;
        
        private SwimlaneConfiguration swimlaneConfigurationField;
        
        private string wrongTransitionStyleNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string AltPathStyleName {
            get {
                return this.altPathStyleNameField;
            }
            set {
                this.altPathStyleNameField = value;
                this.RaisePropertyChanged("AltPathStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string AverageTimeStatisticsStyle {
            get {
                return this.averageTimeStatisticsStyleField;
            }
            set {
                this.averageTimeStatisticsStyleField = value;
                this.RaisePropertyChanged("AverageTimeStatisticsStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int ColumnIndent {
            get {
                return this.columnIndentField;
            }
            set {
                this.columnIndentField = value;
                this.RaisePropertyChanged("ColumnIndent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnIndentSpecified {
            get {
                return this.columnIndentFieldSpecified;
            }
            set {
                this.columnIndentFieldSpecified = value;
                this.RaisePropertyChanged("ColumnIndentSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string CorrectTransitionStyleName {
            get {
                return this.correctTransitionStyleNameField;
            }
            set {
                this.correctTransitionStyleNameField = value;
                this.RaisePropertyChanged("CorrectTransitionStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string CountFormatName {
            get {
                return this.countFormatNameField;
            }
            set {
                this.countFormatNameField = value;
                this.RaisePropertyChanged("CountFormatName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool DisplayMetricValues {
            get {
                return this.displayMetricValuesField;
            }
            set {
                this.displayMetricValuesField = value;
                this.RaisePropertyChanged("DisplayMetricValues");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayMetricValuesSpecified {
            get {
                return this.displayMetricValuesFieldSpecified;
            }
            set {
                this.displayMetricValuesFieldSpecified = value;
                this.RaisePropertyChanged("DisplayMetricValuesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool HideAsyncSteps {
            get {
                return this.hideAsyncStepsField;
            }
            set {
                this.hideAsyncStepsField = value;
                this.RaisePropertyChanged("HideAsyncSteps");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideAsyncStepsSpecified {
            get {
                return this.hideAsyncStepsFieldSpecified;
            }
            set {
                this.hideAsyncStepsFieldSpecified = value;
                this.RaisePropertyChanged("HideAsyncStepsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public ELaneCaptionType LaneCaption {
            get {
                return this.laneCaptionField;
            }
            set {
                this.laneCaptionField = value;
                this.RaisePropertyChanged("LaneCaption");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LaneCaptionSpecified {
            get {
                return this.laneCaptionFieldSpecified;
            }
            set {
                this.laneCaptionFieldSpecified = value;
                this.RaisePropertyChanged("LaneCaptionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int MinLinesDistance {
            get {
                return this.minLinesDistanceField;
            }
            set {
                this.minLinesDistanceField = value;
                this.RaisePropertyChanged("MinLinesDistance");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinLinesDistanceSpecified {
            get {
                return this.minLinesDistanceFieldSpecified;
            }
            set {
                this.minLinesDistanceFieldSpecified = value;
                this.RaisePropertyChanged("MinLinesDistanceSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string PartialTransitionStyleName {
            get {
                return this.partialTransitionStyleNameField;
            }
            set {
                this.partialTransitionStyleNameField = value;
                this.RaisePropertyChanged("PartialTransitionStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string PathInstancesCountStyle {
            get {
                return this.pathInstancesCountStyleField;
            }
            set {
                this.pathInstancesCountStyleField = value;
                this.RaisePropertyChanged("PathInstancesCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string PathInstancesPercentStyle {
            get {
                return this.pathInstancesPercentStyleField;
            }
            set {
                this.pathInstancesPercentStyleField = value;
                this.RaisePropertyChanged("PathInstancesPercentStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string PathStyleName {
            get {
                return this.pathStyleNameField;
            }
            set {
                this.pathStyleNameField = value;
                this.RaisePropertyChanged("PathStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=13)]
        public ProcessAction[] ProcessActions {
            get {
                return this.processActionsField;
            }
            set {
                this.processActionsField = value;
                this.RaisePropertyChanged("ProcessActions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string SelectedPathStyleName {
            get {
                return this.selectedPathStyleNameField;
            }
            set {
                this.selectedPathStyleNameField = value;
                this.RaisePropertyChanged("SelectedPathStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string SelectedStepLabelStyle {
            get {
                return this.selectedStepLabelStyleField;
            }
            set {
                this.selectedStepLabelStyleField = value;
                this.RaisePropertyChanged("SelectedStepLabelStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool ShowAvgTimePerTransition {
            get {
                return this.showAvgTimePerTransitionField;
            }
            set {
                this.showAvgTimePerTransitionField = value;
                this.RaisePropertyChanged("ShowAvgTimePerTransition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAvgTimePerTransitionSpecified {
            get {
                return this.showAvgTimePerTransitionFieldSpecified;
            }
            set {
                this.showAvgTimePerTransitionFieldSpecified = value;
                this.RaisePropertyChanged("ShowAvgTimePerTransitionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool ShowLegend {
            get {
                return this.showLegendField;
            }
            set {
                this.showLegendField = value;
                this.RaisePropertyChanged("ShowLegend");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowLegendSpecified {
            get {
                return this.showLegendFieldSpecified;
            }
            set {
                this.showLegendFieldSpecified = value;
                this.RaisePropertyChanged("ShowLegendSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string StepInstancesCountStyle {
            get {
                return this.stepInstancesCountStyleField;
            }
            set {
                this.stepInstancesCountStyleField = value;
                this.RaisePropertyChanged("StepInstancesCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string StepLabelStyle {
            get {
                return this.stepLabelStyleField;
            }
            set {
                this.stepLabelStyleField = value;
                this.RaisePropertyChanged("StepLabelStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public SwimlaneConfiguration SwimlaneConfiguration {
            get {
                return this.swimlaneConfigurationField;
            }
            set {
                this.swimlaneConfigurationField = value;
                this.RaisePropertyChanged("SwimlaneConfiguration");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string WrongTransitionStyleName {
            get {
                return this.wrongTransitionStyleNameField;
            }
            set {
                this.wrongTransitionStyleNameField = value;
                this.RaisePropertyChanged("WrongTransitionStyleName");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessTrellisChart))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class TrellisChart : BaseComponent {
        
        private Component childComponentField;
        
        private string drillDownIdField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public Component ChildComponent {
            get {
                return this.childComponentField;
            }
            set {
                this.childComponentField = value;
                this.RaisePropertyChanged("ChildComponent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DrillDownId {
            get {
                return this.drillDownIdField;
            }
            set {
                this.drillDownIdField = value;
                this.RaisePropertyChanged("DrillDownId");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AggregationDriver))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessControlComponent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PeriodDriverComponent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchPanel))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessComponent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MapPinComponent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MapComponent))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class Component : BaseComponent {
        
        private BaseDataDefinition dataDefinitionField;
        
        private Component drilledFromComponentField;
        
        private DimensionFilterValues[] filtersForRecordDrillDownField;
        
        private int levelField;
        
        private bool levelFieldSpecified;
        
        private Component parentMetricComponentField;
        
        private Component recordComponentField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public BaseDataDefinition DataDefinition {
            get {
                return this.dataDefinitionField;
            }
            set {
                this.dataDefinitionField = value;
                this.RaisePropertyChanged("DataDefinition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public Component DrilledFromComponent {
            get {
                return this.drilledFromComponentField;
            }
            set {
                this.drilledFromComponentField = value;
                this.RaisePropertyChanged("DrilledFromComponent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DataService")]
        public DimensionFilterValues[] FiltersForRecordDrillDown {
            get {
                return this.filtersForRecordDrillDownField;
            }
            set {
                this.filtersForRecordDrillDownField = value;
                this.RaisePropertyChanged("FiltersForRecordDrillDown");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
                this.RaisePropertyChanged("Level");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LevelSpecified {
            get {
                return this.levelFieldSpecified;
            }
            set {
                this.levelFieldSpecified = value;
                this.RaisePropertyChanged("LevelSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public Component ParentMetricComponent {
            get {
                return this.parentMetricComponentField;
            }
            set {
                this.parentMetricComponentField = value;
                this.RaisePropertyChanged("ParentMetricComponent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public Component RecordComponent {
            get {
                return this.recordComponentField;
            }
            set {
                this.recordComponentField = value;
                this.RaisePropertyChanged("RecordComponent");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class AggregationDriver : Component {
        
        private AggregationType[] aggregationTypesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common", IsNullable=false)]
        public AggregationType[] AggregationTypes {
            get {
                return this.aggregationTypesField;
            }
            set {
                this.aggregationTypesField = value;
                this.RaisePropertyChanged("AggregationTypes");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class ProcessControlComponent : Component {
        
        private ChangePoint[] changePointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public ChangePoint[] changePoints {
            get {
                return this.changePointsField;
            }
            set {
                this.changePointsField = value;
                this.RaisePropertyChanged("changePoints");
            }
        }
    }
}
